/*
 * Captures the primary screen into a GDI+ Bitmap and converts such bitmaps into WPF images; the
 * result is a BitmapImage, which is a BitmapSource as ScreenshotWindow's cropping expects.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Solredex.CC.WindowHelper
{
    /// <summary>
    ///     截图
    /// </summary>
    public static class ScreenshotHelper
    {
        /// <summary>
        ///     截取主屏幕
        /// </summary>
        /// <returns></returns>
        public static Bitmap CopyFromScreen()
        {
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            // The bitmap is not disposed here; the caller owns it.
            var bitmap = new Bitmap(bounds.Width, bounds.Height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(bounds.Location, System.Drawing.Point.Empty, bounds.Size);
            }
            return bitmap;
        }

        /// <summary>
        ///     Bitmap 转为 WPF 图片
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static ImageSource BitMapToImageSource(Bitmap bitmap)
        {
            using (var ms = new MemoryStream())
            {
                // PNG keeps pixels lossless; OnLoad makes EndInit read the whole stream, so the
                // image stays valid after the using block disposes it.
                bitmap.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                return image;
            }
        }
    }
}
