using System.Net;

namespace Solredex.CC.MainModel
{
    /// <summary>
    ///     好友名片
    /// </summary>
    public class FriedCarte
    {
        /// <summary>
        ///     好友帐号
        /// </summary>
        public string UserAccount { get; set; }

        /// <summary>
        ///     好友姓名
        /// </summary>
        public string RealName { get; set; }

        /// <summary>
        ///     好友的网络地址
        /// </summary>
        public IPEndPoint RemotePoint { get; set; }

        /// <summary>
        ///     登录状态，见 ActiveStatus，-1 为未知
        /// </summary>
        public int Login_state { get; set; }

        /// <summary>
        ///     打开的聊天窗口，未打开为 null
        /// </summary>
        public object ChatWindow { get; set; }
    }
}
