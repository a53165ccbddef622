/*
 * Holds a single process-wide TCP connection in static fields and exchanges UTF-8 text over it.
 * Connect closes any earlier socket before it opens a new one. Send and Receive then use the
 * stored socket and endpoint, and DisConnect releases the socket. SendAndReceive pairs one send
 * with one read.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BelreVan.ScriptExcute.Component
{
    public static class TcpClientService
    {
        /// <summary>
        /// The endpoint is kept so that SendTo and ReceiveFrom can address the connected peer.
        /// </summary>
        private static IPEndPoint ip;
        private static Socket service;

        /// <summary>
        /// 连接指定IP
        /// </summary>
        public static void Connect(string ipAdr, int port)
        {
            DisConnect();
            ip = new IPEndPoint(IPAddress.Parse(ipAdr), port);
            service = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            service.Connect(ip);
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        public static void Send(string msg)
        {
            // The 1024-byte buffer is replaced by the encoded bytes, so its size does not limit
            // the message length.
            byte[] bytes = new byte[1024];
            bytes = Encoding.UTF8.GetBytes(msg);

            // Before Connect, or after DisConnect, nothing is sent and no error is raised.
            if (service != null)
            {
                service.SendTo(bytes, bytes.Length, SocketFlags.None, ip);
            }
        }

        /// <summary>
        /// 接收消息
        /// </summary>
        public static string Receive()
        {
            try
            {
                // A single call reads at most 1024 bytes. A longer reply is cut off, and the rest
                // stays in the socket for the next read.
                byte[] bytes = new byte[1024];
                EndPoint err = ip;
                int len = service.ReceiveFrom(bytes, bytes.Length, SocketFlags.None, ref err);
                // The whole buffer is decoded rather than only len bytes. Trailing NUL characters
                // left by the unused space are then trimmed off.
                return Encoding.UTF8.GetString(bytes).TrimEnd('\0');
            }
            catch
            {
                // Any failure, including a missing connection, yields an empty string instead of
                // an exception.
                return String.Empty;
            }
        }

        public static string SendAndReceive(string msg)
        {
            Send(msg);
            return Receive();
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        public static void DisConnect()
        {
            if (service != null)
            {
                service.Close();
                service = null;
            }
        }
    }
}
