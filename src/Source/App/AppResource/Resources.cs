/*
 * Supplies the program icon by reading the embedded resource AppResource.Logo.ico from this
 * assembly, building a new Icon on every read.
 */
using System.Drawing;

namespace AppResource.Properties
{
    /// <summary>
    ///     程序资源
    /// </summary>
    public static class Resources
    {
        /// <summary>
        ///     程序图标（图片缺失，空白占位）
        /// </summary>
        public static Icon Logo
        {
            get { return new Icon(typeof (Resources).Assembly.GetManifestResourceStream("AppResource.Logo.ico")); }
        }
    }
}
