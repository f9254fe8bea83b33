/*
 * Builds chat requests for a friend and reads file offers back out of received requests. Text
 * requests and file requests are both turned into Unicode bytes and passed to Send. Send wraps the
 * bytes in an IMRequest that carries the current user's identity, the shared sequence value and
 * the current time. It then serializes the request into memory and hands the bytes to the shared
 * network server, addressed to the friend's endpoint. File details travel as one "|"-joined
 * string, and ReadFileInfo splits that string back in the same field order.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Solredex.CC.AppStaticHelper;
using Solredex.CC.MainModel;
using Solredex.CC.Protocol;
using Solredex.CC.Protocols;

namespace Solredex.CC.TransferHelper
{
    /// <summary>
    ///     发送请求
    /// </summary>
    public static class SendTransfer
    {
        /// <summary>
        ///     发送文字请求（如窗口抖动）
        /// </summary>
        /// <param name="command">命令</param>
        /// <param name="fried">好友</param>
        /// <param name="text">文字</param>
        public static void SendiMRequestInfo(byte command, FriedCarte fried, string text)
        {
            Send(command, fried.UserAccount, fried.RemotePoint, Encoding.Unicode.GetBytes(text));
        }

        /// <summary>
        ///     发送文件请求（0x39 发送、0x40 取消、0x41 同意）
        /// </summary>
        /// <param name="command">命令</param>
        /// <param name="fried">好友</param>
        /// <param name="model">文件</param>
        public static void SendiMRequestInfo(byte command, FriedCarte fried, FileTransferModel model)
        {
            // The four fields go out in the order ReadFileInfo reads them. For example, ID "a1",
            // name "report", suffix ".txt" and size 2048 give "a1|report|.txt|2048". No field may
            // contain "|", because the reader splits on every one.
            string text = string.Join("|", model.ID, model.FileName, model.FileSuffix, model.FileSize);
            Send(command, fried.UserAccount, fried.RemotePoint, Encoding.Unicode.GetBytes(text));
        }

        /// <summary>
        ///     从文件请求还原文件信息，RemotePoint 为发送者
        /// </summary>
        /// <param name="request"></param>
        /// <param name="remotePoint">发送者</param>
        /// <returns></returns>
        public static FileTransferModel ReadFileInfo(IMRequest request, IPEndPoint remotePoint)
        {
            // This decodes with the request's own Encode value. A message with fewer than four
            // parts throws IndexOutOfRangeException, and a size that is not a number makes
            // long.Parse throw FormatException.
            string[] parts = request.Encode.GetString(request.Message).Split('|');
            return new FileTransferModel
                {
                    ID = parts[0],
                    FileName = parts[1],
                    FileSuffix = parts[2],
                    FileSize = long.Parse(parts[3]),
                    RemotePoint = remotePoint
                };
        }

        /// <summary>
        ///     当前用户发给对方的请求
        /// </summary>
        /// <param name="command">命令</param>
        /// <param name="receiveUser">对方帐号</param>
        /// <param name="remotePoint">对方地址</param>
        /// <param name="message">消息字节数据</param>
        internal static void Send(byte command, string receiveUser, IPEndPoint remotePoint, byte[] message)
        {
            // Encode is set to Unicode to match the Encoding.Unicode bytes that both
            // SendiMRequestInfo overloads produce. The receiver decodes Message with this value.
            var ireq = new IMRequest(ProtocolVersion.Version_0001, AppStaticData.Sequence, command)
                {
                    SendUserIdentity = AppStaticData.CurrentUserInfo.USER_IDENTITY,
                    ReceiveUserIdentity = receiveUser,
                    SendClientVersion = 0xBB,
                    SendDateTime = DateTime.Now,
                    Encode = Encoding.Unicode,
                    Message = message
                };
            using (var ms = new MemoryStream())
            {
                ireq.Serialize(ms, 0);
                // ToArray copies everything Serialize wrote, whatever the stream's position is.
                // The stream is disposed after the bytes are handed off.
                AppStaticData.NetWorkServer.Send(ms.ToArray(), remotePoint);
            }
        }
    }
}
