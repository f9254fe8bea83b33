/*
 * Runs sender and receiver in one process through a NetWorkServer on a loopback port, with the
 * friend's card pointing back at the same listener. Listen replaces the static current user and
 * server in AppStaticData, so the tests share that state, and each uses its own port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Solredex.CC.AppStaticHelper;
using Solredex.CC.ChatService;
using Solredex.CC.MainModel;
using Solredex.CC.Protocol;
using Solredex.CC.TransferHelper;
using Xunit;

namespace Solredex.CC.Tests
{
    /// <summary>
    ///     一个进程里自己和自己通过 127.0.0.1 聊天
    /// </summary>
    public class TransferTests
    {
        /// <summary>
        /// Each datagram the server receives is decoded as an IMRequest and passed to the test's
        /// handler; the returned friend has account me, so sender and receiver identities match.
        /// </summary>
        private static FriedCarte Listen(int port, Action<IMRequest> received)
        {
            AppStaticData.CurrentUserInfo = new UserInfo {USER_IDENTITY = "me", REAL_NAME = "我"};
            AppStaticData.NetWorkServer = new NetWorkServer(port)
                {
                    Received = (data, from) =>
                        {
                            var request = new IMRequest(0, 0, 0);
                            request.Deserialize(new MemoryStream(data), 0);
                            received(request);
                        }
                };
            AppStaticData.NetWorkServer.Start();
            return new FriedCarte {UserAccount = "me", RemotePoint = new IPEndPoint(IPAddress.Loopback, port)};
        }

        [Fact]
        public void ShakeReachesTheFriend()
        {
            IMRequest got = null;
            var arrived = new ManualResetEventSlim();
            FriedCarte friend = Listen(47321, r =>
                {
                    got = r;
                    arrived.Set();
                });

            SendTransfer.SendiMRequestInfo(0x38, friend, "我给您发送了抖动窗口");

            // The handler sets the event when the packet arrives; the wait caps the test at five
            // seconds.
            Assert.True(arrived.Wait(5000));
            Assert.Equal(new object[] {(byte) 0x38, "me", "me"},
                         new object[] {got.Command, got.SendUserIdentity, got.ReceiveUserIdentity});
            Assert.Equal("我给您发送了抖动窗口", got.Encode.GetString(got.Message));
        }

        [Fact]
        public void FileArrivesWholeWhenAnAnswerIsLost()
        {
            string source = Path.GetTempFileName(), target = Path.GetTempFileName();
            var bytes = new byte[20000];
            new Random(1).NextBytes(bytes);
            File.WriteAllBytes(source, bytes);
            int answers = 0, ends = 0;
            var done = new ManualResetEventSlim();
            // The test counts Completed calls and treats the second one as the end of the
            // transfer.
            FileTransfer.Completed = (id, size) =>
                {
                    if (Interlocked.Increment(ref ends) == 2)
                    {
                        done.Set();
                    }
                };
            // Declared before Listen because the handler reads friend.RemotePoint; it is assigned
            // once Listen returns, before anything is sent.
            FriedCarte friend = null;
            friend = Listen(47322, r =>
                {
                    // On the 0x39 offer, the receiving side reads the file info, registers a
                    // FileStream for the target under the offered ID, and answers with 0x41.
                    if (r.Command == 0x39)
                    {
                        //对方另存为
                        FileTransferModel offered = SendTransfer.ReadFileInfo(r, friend.RemotePoint);
                        FileTransfer.FileFileStream.Add(new KeyValuePair<string, FileStream>(
                                                            offered.ID, new FileStream(target, FileMode.Create)));
                        SendTransfer.SendiMRequestInfo(0x41, friend, offered);
                    }
                    else if (r.Command != 0x43 || Interlocked.Increment(ref answers) != 1)
                    {
                        FileTransfer.Receive(r);
                    }
                });
            var model = new FileTransferModel
                {
                    ID = Guid.NewGuid().ToString(),
                    FilePath = source,
                    FileName = "a.bin",
                    FileSuffix = ".bin",
                    FileSize = bytes.Length,
                    RemotePoint = friend.RemotePoint
                };
            FileTransfer.LileTransferList.Add(model);

            SendTransfer.SendiMRequestInfo(0x39, friend, model);
            FileTransfer.Start();

            Assert.True(done.Wait(10000));
            // Exactly one stream must be registered; closing it flushes the written bytes before
            // the file is compared.
            FileTransfer.FileFileStream.Single().Value.Close();
            Assert.Equal(bytes, File.ReadAllBytes(target));
            // More than one 0x43 means another one arrived after the dropped reply.
            Assert.True(answers > 1);
            FileTransfer.Stop();
        }
    }
}
