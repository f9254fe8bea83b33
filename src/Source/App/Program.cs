using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Net;
using System.Windows;
using Solredex.CC.AppStaticHelper;
using Solredex.CC.CarteHelper;
using Solredex.CC.ChatService;
using Solredex.CC.ChatWindow;
using Solredex.CC.MainModel;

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
            CarteOperatingHelper.CarteList.Add(friend);

            //网络服务
            AppStaticData.NetWorkServer = new NetWorkServer(int.Parse(settings["LocalPort"]));
            AppStaticData.NetWorkServer.Start();

            var window = new ChatToolWindow {m_FriedCarte = friend};
            friend.ChatWindow = window;
            app.Run(window);
        }
    }
}
