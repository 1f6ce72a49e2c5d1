using System;
using System.Net.Sockets;

namespace TELRELIN.Network
{
    //服务器连接结果信息
    public class ConnectedEventArgs : EventArgs
    {
        public ConnectedResult result;
        public TcpEndPoint remoteEndPoint;

        /// <summary>
        /// Both values are stored as given, with no null check.
        /// </summary>
        public ConnectedEventArgs(ConnectedResult result, TcpEndPoint remoteEndPoint)
        {

            this.result = result;
            this.remoteEndPoint = remoteEndPoint;
        }
    }

    //服务器断开信息
    public class DisconnectedEventArgs : EventArgs
    {
        public TcpEndPoint remoteEndPoint;
        public DisconnectedEventArgs(TcpEndPoint remoteEndPoint)
        {
            this.remoteEndPoint = remoteEndPoint;
        }
    }
    
}
