/*
 * Sets a WPF window icon from an image stream.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Solredex.CC.WindowHelper
{
    /// <summary>
    ///     图片转换
    /// </summary>
    public static class ImageConvert
    {
        /// <summary>
        ///     用图标流设置窗口图标
        /// </summary>
        /// <param name="window"></param>
        /// <param name="stream">图标流，可在任意位置</param>
        public static void SetWindowIcon(Window window, Stream stream)
        {
            // Rewinds first; OnLoad decodes the whole image now, so the caller may close the
            // stream afterwards. The stream must be seekable.
            stream.Position = 0;
            window.Icon = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        }
    }
}
