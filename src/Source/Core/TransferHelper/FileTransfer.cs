/*
 * Sends files in 8192-byte parts, one part in flight per file. Consent (0x41) adds the file to
 * m_TransferInfoList and starts a background thread that sends the part at the last acknowledged
 * offset (0x42), repeating it after a second without reply. The receiver writes a part only if its
 * offset matches the end of its stream and always answers with its stream position (0x43), which
 * becomes the sender's next offset. Both sides report byte counts through Progress and Completed.
 * m_TransferInfoList is shared with the thread under a lock on itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Solredex.CC.Protocol;

namespace Solredex.CC.TransferHelper
{
    /// <summary>
    ///     发送中的文件
    /// </summary>
    public class TransferInfo
    {
        /// <summary>
        ///     文件
        /// </summary>
        public FileTransferModel Transfer { get; set; }

        /// <summary>
        ///     对方帐号
        /// </summary>
        internal string m_Receiver;

        /// <summary>
        ///     对方已收到的字节数
        /// </summary>
        internal long m_Received;

        /// <summary>
        ///     最后发出的片段的位置，-1 为未发送
        /// </summary>
        internal long m_SentOffset = -1;

        /// <summary>
        ///     最后发出片段的时间
        /// </summary>
        internal DateTime m_SentTime;
    }

    /// <summary>
    ///     文件传输：同意(0x41)后分片发送(0x42)，对方回复已收到的字节数(0x43)
    /// </summary>
    public static class FileTransfer
    {
        #region Variable member

        /// <summary>
        ///     每个片段的大小
        /// </summary>
        private const int PartSize = 8192;

        /// <summary>
        ///     片段没有回复时重发的时间
        /// </summary>
        private static readonly TimeSpan ResendTime = TimeSpan.FromSeconds(1);

        /// <summary>
        ///     传输线程
        /// </summary>
        private static Thread m_Thread;

        /// <summary>
        ///     传输线程是否继续
        /// </summary>
        private static volatile bool m_Running;

        /// <summary>
        ///     发送和接收中的文件
        /// </summary>
        public static readonly List<FileTransferModel> LileTransferList = new List<FileTransferModel>();

        /// <summary>
        ///     接收文件的写入流，按文件标识
        /// </summary>
        public static readonly List<KeyValuePair<string, FileStream>> FileFileStream =
            new List<KeyValuePair<string, FileStream>>();

        /// <summary>
        ///     对方已同意、正在发送的文件
        /// </summary>
        public static readonly List<TransferInfo> m_TransferInfoList = new List<TransferInfo>();

        #endregion

        #region Property

        /// <summary>
        ///     进度（文件标识，字节数），由启动程序设置
        /// </summary>
        public static Action<string, long> Progress { get; set; }

        /// <summary>
        ///     传输完成（文件标识，字节数），由启动程序设置
        /// </summary>
        public static Action<string, long> Completed { get; set; }

        #endregion

        #region Method

        /// <summary>
        ///     启动传输线程
        /// </summary>
        public static void Start()
        {
            m_Running = true;
            // Repeated consents reuse a thread that is still alive.
            if (m_Thread == null || !m_Thread.IsAlive)
            {
                m_Thread = new Thread(Run) {IsBackground = true};
                m_Thread.Start();
            }
        }

        /// <summary>
        ///     没有要发送的文件时结束传输线程
        /// </summary>
        public static void Stop()
        {
            lock (m_TransferInfoList)
            {
                // Stops only when nothing is being sent; the thread exits after its current pass.
                if (m_TransferInfoList.Count == 0)
                {
                    m_Running = false;
                }
            }
        }

        /// <summary>
        ///     处理对方的文件传输请求 0x41、0x42、0x43
        /// </summary>
        /// <param name="request"></param>
        public static void Receive(IMRequest request)
        {
            // File messages use length-prefixed UTF-16 strings, as PartMessage writes them.
            using (var reader = new BinaryReader(new MemoryStream(request.Message), Encoding.Unicode))
            {
                // A consent carries the file info, read through SendTransfer; parts and
                // acknowledgements begin with the ID string.
                string id = request.Command == 0x41
                                ? SendTransfer.ReadFileInfo(request, null).ID
                                : reader.ReadString();
                FileTransferModel model = LileTransferList.Find(m => m.ID == id);
                if (model == null)
                {
                    return;
                }
                switch (request.Command)
                {
                    case 0x41:
                        lock (m_TransferInfoList)
                        {
                            // A repeated consent adds no second sender entry.
                            if (!m_TransferInfoList.Exists(m => m.Transfer.ID == id))
                            {
                                m_TransferInfoList.Add(new TransferInfo
                                    {
                                        Transfer = model,
                                        m_Receiver = request.SendUserIdentity
                                    });
                            }
                        }
                        Start();
                        break;
                    case 0x42:
                        // Find returns a default pair with a null stream when the ID is absent, so
                        // such a part is dropped without reply.
                        FileStream stream = FileFileStream.Find(m => m.Key == id).Value;
                        if (stream == null)
                        {
                            return;
                        }
                        // Duplicate parts are not written, but the reply still gives the true
                        // position so the sender resumes there: if the reply to the part at 8192
                        // is lost, the resent part finds the stream at 16384, is skipped, and
                        // 16384 is sent back.
                        if (reader.ReadInt64() == stream.Position)
                        {
                            // Reads the rest of the message, at most one part; the last part is
                            // shorter.
                            byte[] data = reader.ReadBytes(PartSize);
                            stream.Write(data, 0, data.Length);
                        }
                        SendTransfer.Send(0x43, request.SendUserIdentity, model.RemotePoint,
                                          PartMessage(id, stream.Position, new byte[0]));
                        // A zero-byte file completes here on its first, empty part.
                        Report(id, stream.Position, model.FileSize);
                        break;
                    case 0x43:
                        long received = reader.ReadInt64();
                        lock (m_TransferInfoList)
                        {
                            TransferInfo info = m_TransferInfoList.Find(m => m.Transfer.ID == id);
                            // A late reply with a smaller count cannot move the sender backwards;
                            // replies after removal are ignored.
                            if (info == null || received < info.m_Received)
                            {
                                return;
                            }
                            info.m_Received = received;
                            if (received >= model.FileSize)
                            {
                                m_TransferInfoList.Remove(info);
                            }
                        }
                        Report(id, received, model.FileSize);
                        break;
                }
            }
        }

        /// <summary>
        ///     报告进度，传完则报告完成
        /// </summary>
        private static void Report(string id, long bytes, long fileSize)
        {
            Action<string, long> progress = Progress;
            if (progress != null)
            {
                progress(id, bytes);
            }
            Action<string, long> completed = Completed;
            // Progress is reported first, then Completed once the count reaches the file size.
            if (bytes >= fileSize && completed != null)
            {
                completed(id, bytes);
            }
        }

        /// <summary>
        ///     传输线程：对方收到上一片段后发送下一片段，超时未回复则重发
        /// </summary>
        private static void Run()
        {
            while (m_Running)
            {
                TransferInfo[] infos;
                lock (m_TransferInfoList)
                {
                    // A snapshot keeps the lock from being held while reading files and sending.
                    infos = m_TransferInfoList.ToArray();
                }
                foreach (TransferInfo info in infos)
                {
                    try
                    {
                        // A new entry has m_SentOffset -1 and m_Received 0, so offset 0 goes out
                        // at once; afterwards each advanced acknowledgement or a one-second wait
                        // sends again. A 20000-byte file goes as parts at 0, 8192 and 16384, the
                        // last 3616 bytes long.
                        if (info.m_SentOffset != info.m_Received || DateTime.Now - info.m_SentTime > ResendTime)
                        {
                            // Set before reading and sending, so if either throws the same part is
                            // retried after ResendTime.
                            info.m_SentOffset = info.m_Received;
                            info.m_SentTime = DateTime.Now;
                            SendTransfer.Send(0x42, info.m_Receiver, info.Transfer.RemotePoint,
                                              PartMessage(info.Transfer.ID, info.m_SentOffset,
                                                          ReadPart(info.Transfer.FilePath, info.m_SentOffset)));
                        }
                    }
                    catch (Exception)
                    {
                        //文件无法读取或发送失败，稍后重试
                    }
                }
                Thread.Sleep(1);
            }
        }

        /// <summary>
        ///     读取文件从 offset 开始的一个片段
        /// </summary>
        private static byte[] ReadPart(string path, long offset)
        {
            // The file is opened per part and not held between parts.
            using (FileStream stream = File.OpenRead(path))
            {
                stream.Position = offset;
                var buffer = new byte[PartSize];
                int count = stream.Read(buffer, 0, PartSize);
                // Shrinks the buffer to the bytes read; at or past end of file it is empty.
                Array.Resize(ref buffer, count);
                return buffer;
            }
        }

        /// <summary>
        ///     片段消息：文件标识、位置、数据
        /// </summary>
        private static byte[] PartMessage(string id, long offset, byte[] data)
        {
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms, Encoding.Unicode))
                {
                    // ID, 8-byte offset, then raw data with no length prefix, so the data runs to
                    // the end of the message; replies use empty data.
                    writer.Write(id);
                    writer.Write(offset);
                    writer.Write(data);
                }
                return ms.ToArray();
            }
        }

        #endregion
    }
}
