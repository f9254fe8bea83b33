using System.Windows;

namespace Solredex.CC.PromptAppWindow
{
    /// <summary>
    ///     ConfirmWindow.xaml 的交互逻辑：确定为 true，取消为 false
    /// </summary>
    public partial class ConfirmWindow
    {
        /// <summary>
        ///     构造函数
        /// </summary>
        public ConfirmWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     设置提示文字
        /// </summary>
        /// <param name="text"></param>
        public void SetWarningText(string text)
        {
            txt_Warning.Text = text;
        }

        /// <summary>
        ///     确定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bnt_Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
