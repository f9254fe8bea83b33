namespace Solredex.CC.ChatExpressionWindow
{
    /// <summary>
    ///     ChatExpression.xaml 的交互逻辑：表情窗口（表情图片缺失，空白占位）
    /// </summary>
    public partial class ChatExpression
    {
        /// <summary>
        ///     构造函数
        /// </summary>
        public ChatExpression()
        {
            InitializeComponent();
        }
    }
}
