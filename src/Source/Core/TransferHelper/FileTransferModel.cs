using System.Net;

namespace Solredex.CC.TransferHelper
{
    /// <summary>
    ///     传输的文件
    /// </summary>
    public class FileTransferModel
    {
        /// <summary>
        ///     文件传输标识
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        ///     本地文件路径
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        ///     文件名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        ///     文件后缀，带点
        /// </summary>
        public string FileSuffix { get; set; }

        /// <summary>
        ///     文件大小（字节）
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        ///     对方的网络地址
        /// </summary>
        public IPEndPoint RemotePoint { get; set; }
    }
}
