/*
 * Wraps one UDP socket bound to a local port: Send transmits from it, and Start runs a background
 * thread that blocks on Receive and passes each datagram with its sender to Received. The callback
 * runs on that thread, so UI work must be marshalled by the caller.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Solredex.CC.ChatService
{
    /// <summary>
    ///     UDP网络服务
    /// </summary>
    public class NetWorkServer
    {
        #region Variable member

        /// <summary>
        ///     本地UDP套接字
        /// </summary>
        private readonly UdpClient m_UdpClient;

        #endregion

        #region Property

        /// <summary>
        ///     收到数据报的处理（数据，发送者），由启动程序设置
        /// </summary>
        public Action<byte[], IPEndPoint> Received { get; set; }

        #endregion

        #region Method

        /// <summary>
        ///     构造函数，在本地端口上打开套接字
        /// </summary>
        /// <param name="port">本地端口</param>
        public NetWorkServer(int port)
        {
            m_UdpClient = new UdpClient(port);
        }

        /// <summary>
        ///     启动后台接收线程
        /// </summary>
        public void Start()
        {
            // A background thread does not keep the process alive; the loop has no exit.
            new Thread(ReceiveLoop) {IsBackground = true}.Start();
        }

        /// <summary>
        ///     发送数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="remotePoint"></param>
        public void Send(byte[] data, IPEndPoint remotePoint)
        {
            m_UdpClient.Send(data, data.Length, remotePoint);
        }

        /// <summary>
        ///     接收循环
        /// </summary>
        private void ReceiveLoop()
        {
            while (true)
            {
                // Socket errors and exceptions from the callback are both swallowed; that datagram
                // is lost and receiving continues.
                try
                {
                    var remotePoint = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = m_UdpClient.Receive(ref remotePoint);
                    // Copied to a local so a reset between the null check and the call cannot
                    // throw.
                    Action<byte[], IPEndPoint> received = Received;
                    if (received != null)
                    {
                        received(data, remotePoint);
                    }
                }
                catch (Exception)
                {
                    //对方端口未打开等错误，继续接收
                }
            }
        }

        #endregion
    }
}
