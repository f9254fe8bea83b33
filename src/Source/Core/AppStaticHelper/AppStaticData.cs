/*
 * Global state: the current user, the shared network server and a process-wide sequence counter.
 */
using System.Threading;
using Solredex.CC.ChatService;
using Solredex.CC.MainModel;

namespace Solredex.CC.AppStaticHelper
{
    /// <summary>
    ///     程序的全局数据
    /// </summary>
    public static class AppStaticData
    {
        private static int m_Sequence;

        /// <summary>
        ///     当前登录用户
        /// </summary>
        public static UserInfo CurrentUserInfo { get; set; }

        /// <summary>
        ///     网络服务
        /// </summary>
        public static NetWorkServer NetWorkServer { get; set; }

        /// <summary>
        ///     序列号，每次读取得到下一个
        /// </summary>
        public static uint Sequence
        {
            // Thread-safe; the first read gives 1. Past int.MaxValue the counter wraps negative,
            // which the cast reads as 2147483648, so uint values keep rising.
            get { return (uint) Interlocked.Increment(ref m_Sequence); }
        }
    }
}
