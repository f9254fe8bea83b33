using System;

namespace Solredex.CC.ChatModel
{
    /// <summary>
    ///     聊天记录
    /// </summary>
    public class ChatMessageModel
    {
        /// <summary>
        ///     对方的帐号
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        ///     发送时间
        /// </summary>
        public DateTime SendTime { get; set; }

        /// <summary>
        ///     序列化后的聊天请求
        /// </summary>
        public byte[] Message { get; set; }

        /// <summary>
        ///     该帐号的聊天记录总数
        /// </summary>
        public int SunCount { get; set; }
    }
}
