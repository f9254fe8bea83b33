/*
 * Provides a window with no system frame that can be resized only by its grip. Pressing the left
 * mouse button on any part that does not handle the press itself drags the window.
 */
using System.Windows;
using System.Windows.Input;

namespace Solredex.CC.WindowContorl
{
    /// <summary>
    ///     没有系统边框、可用鼠标拖动的窗口
    /// </summary>
    public class BaseWindow : Window
    {
        /// <summary>
        ///     构造函数
        /// </summary>
        public BaseWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.CanResizeWithGrip;
            MouseLeftButtonDown += BaseWindow_MouseLeftButtonDown;
        }

        /// <summary>
        ///     按住鼠标左键拖动窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaseWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the check keeps it from being
            // called otherwise.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
