/*
 * Starts the chat program with the user, one friend and the local port read from App.config, then
 * runs one chat window as the main window. Datagrams arrive on the network thread in Received,
 * which parses them, looks up the sender among registered friends and queues the work on the UI
 * thread, where the command byte selects storing and showing a message, shaking the window, a file
 * offer, a cancel, or FileTransfer.Receive. File progress and completion go to the same window.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Net;
using System.Windows;
using Solredex.CC.AppStaticHelper;
using Solredex.CC.CarteHelper;
using Solredex.CC.ChatModel;
using Solredex.CC.ChatService;
using Solredex.CC.ChatWindow;
using Solredex.CC.MainModel;
using Solredex.CC.Protocol;
using Solredex.CC.TransferHelper;

namespace Solredex.CC
{
    /// <summary>
    ///     程序入口：App.config 代替尚缺的登录和好友列表服务器，打开与好友的聊天窗口
    /// </summary>
    public static class Program
    {
        /// <summary>
        ///     启动
        /// </summary>
        [STAThread]
        public static void Main()
        {
            NameValueCollection settings = ConfigurationManager.AppSettings;
            //关闭聊天窗口即退出程序
            var app = new Application {ShutdownMode = ShutdownMode.OnMainWindowClose};
            // DataPath is relative to the program folder; CreateDirectory does nothing if it
            // exists. Received later builds the message database path from this property.
            string dataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings["DataPath"]);
            Directory.CreateDirectory(dataPath);
            app.Properties["DataBasePath"] = dataPath;

            //当前用户
            AppStaticData.CurrentUserInfo = new UserInfo
                {
                    USER_IDENTITY = settings["UserAccount"],
                    REAL_NAME = settings["RealName"]
                };
            //好友
            var friend = new FriedCarte
                {
                    UserAccount = settings["FriendAccount"],
                    RealName = settings["FriendName"],
                    RemotePoint = new IPEndPoint(IPAddress.Parse(settings["FriendAddress"]),
                                                 int.Parse(settings["FriendPort"])),
                    Login_state = int.Parse(settings["FriendState"])
                };
            // IPAddress.Parse and int.Parse throw on a missing or malformed setting, stopping
            // startup. Registering the friend is what lets Received find it by account.
            CarteOperatingHelper.CarteList.Add(friend);

            //网络服务
            AppStaticData.NetWorkServer = new NetWorkServer(int.Parse(settings["LocalPort"])) {Received = Received};
            // Received is assigned before Start, so no datagram arrives before there is a handler.
            AppStaticData.NetWorkServer.Start();

            var window = new ChatToolWindow {m_FriedCarte = friend};
            // Without this link Received drops the friend's datagrams.
            friend.ChatWindow = window;
            //文件传输的进度和结束显示在聊天窗口
            FileTransfer.Progress = window.SetProgressBar;
            // One callback serves both sides: an ID with a receive stream in FileFileStream is a
            // received file, otherwise a sent one.
            FileTransfer.Completed = (id, bytes) => window.CloseFileList(
                id, FileTransfer.FileFileStream.Exists(f => f.Key == id) ? "接收完成" : "发送完成");
            app.Run(window);
        }

        /// <summary>
        ///     收到数据报：在界面线程交给发送者的聊天窗口
        /// </summary>
        /// <param name="data"></param>
        /// <param name="remotePoint">发送者</param>
        private static void Received(byte[] data, IPEndPoint remotePoint)
        {
            // Runs on the network thread; a parse failure is swallowed by NetWorkServer's receive
            // loop and the datagram is lost.
            var request = new IMRequest(0, 0, 0);
            request.Deserialize(new MemoryStream(data), 0);
            FriedCarte friend = CarteOperatingHelper.SearchCarte(request.SendUserIdentity);
            if (friend == null)
            {
                return;
            }
            // Window and database work must run on the UI thread; BeginInvoke queues it without
            // blocking the receive loop.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var window = friend.ChatWindow as ChatToolWindow;
                    if (window == null)
                    {
                        return;
                    }
                    switch (request.Command)
                    {
                        // The whole raw datagram is stored under the sender's account.
                        case 0xAA:
                            //保存到本地聊天记录，帐号为对方
                            new ChatMessagesDAL(Application.Current.Properties["DataBasePath"] + "\\msg.db").Add(
                                new ChatMessageModel
                                    {
                                        Account = request.SendUserIdentity,
                                        SendTime = request.SendDateTime,
                                        Message = data
                                    });
                            window.ShowMessage = request;
                            break;
                        case 0x38:
                            window.WindowShake(request);
                            break;
                        case 0x39:
                            window.ReceiverFileInfo(SendTransfer.ReadFileInfo(request, remotePoint));
                            break;
                        case 0x40:
                            window.CloseFileList(SendTransfer.ReadFileInfo(request, remotePoint).ID, "对方取消了文件传输");
                            break;
                        default:
                            //0x41 同意、0x42 文件片段、0x43 对方已收到
                            FileTransfer.Receive(request);
                            break;
                    }
                }));
        }
    }
}
