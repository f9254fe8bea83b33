/*
 * Lets the user drag a rectangle over a full-screen screenshot and inserts that part as an image
 * at the caret of a chat window's input box. Mouse down records the start point and captures the
 * mouse, moves redraw the box through SetCutRect, and mouse up clips, converts to pixels and
 * crops. m_ChatToolWindow must be set before the first mouse-up.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Solredex.CC.ChatWindow
{
    /// <summary>
    ///     ScreenshotWindow.xaml 的交互逻辑：在全屏截图上拖出矩形，截取的部分放入聊天窗口的输入框
    /// </summary>
    public partial class ScreenshotWindow
    {
        /// <summary>
        ///     截图放入的聊天窗口
        /// </summary>
        public ChatToolWindow m_ChatToolWindow;

        /// <summary>
        ///     拖动的起点
        /// </summary>
        private Point m_StartPoint;

        /// <summary>
        ///     构造函数
        /// </summary>
        /// <param name="source">全屏截图</param>
        public ScreenshotWindow(ImageSource source)
        {
            InitializeComponent();
            img_Screen.Source = source;
        }

        /// <summary>
        ///     开始拖动
        /// </summary>
        private void Screen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing keeps move and up events coming even when the pointer leaves the element.
            m_StartPoint = e.GetPosition(img_Screen);
            ((UIElement) sender).CaptureMouse();
            // Resets the box to zero size at the press point before it is shown.
            SetCutRect(m_StartPoint);
            rect_Cut.Visibility = Visibility.Visible;
        }

        /// <summary>
        ///     拖动中
        /// </summary>
        private void Screen_MouseMove(object sender, MouseEventArgs e)
        {
            if (((UIElement) sender).IsMouseCaptured)
            {
                SetCutRect(e.GetPosition(img_Screen));
            }
        }

        /// <summary>
        ///     结束拖动，截取选中的部分
        /// </summary>
        private void Screen_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((UIElement) sender).ReleaseMouseCapture();
            // Clips the drag to the displayed image; with no overlap Rect.Intersect returns
            // Rect.Empty, whose negative-infinity width fails the check below.
            Rect cut = Rect.Intersect(new Rect(m_StartPoint, e.GetPosition(img_Screen)),
                                      new Rect(img_Screen.RenderSize));
            if (cut.Width < 1 || cut.Height < 1)
            {
                rect_Cut.Visibility = Visibility.Collapsed;
                return;
            }
            //界面尺寸换算为截图的像素
            var source = (BitmapSource) img_Screen.Source;
            // Display size may differ from pixel size: a 1920-pixel shot shown 1280 units wide
            // gives scaleX 1.5, so a cut at X 100 starts at pixel 150. Casts truncate.
            double scaleX = source.PixelWidth / img_Screen.ActualWidth;
            double scaleY = source.PixelHeight / img_Screen.ActualHeight;
            var pixels = new Int32Rect((int) (cut.X * scaleX), (int) (cut.Y * scaleY),
                                       (int) (cut.Width * scaleX), (int) (cut.Height * scaleY));
            var img = new Image
                {
                    Source = new CroppedBitmap(source, pixels),
                    Stretch = Stretch.Uniform,
                    StretchDirection = StretchDirection.DownOnly
                };
            // Constructing InlineUIContainer with a TextPointer inserts the image at that
            // position.
            new InlineUIContainer(img, m_ChatToolWindow.rtf_EditText.Selection.Start);
            Close();
            m_ChatToolWindow.Activate();
        }

        /// <summary>
        ///     Esc 关闭
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        /// <summary>
        ///     显示起点到 point 的选框
        /// </summary>
        private void SetCutRect(Point point)
        {
            // A Rect built from two points is normalized, so dragging up or left still gives a
            // positive width and height.
            var rect = new Rect(m_StartPoint, point);
            Canvas.SetLeft(rect_Cut, rect.X);
            Canvas.SetTop(rect_Cut, rect.Y);
            rect_Cut.Width = rect.Width;
            rect_Cut.Height = rect.Height;
        }
    }
}
