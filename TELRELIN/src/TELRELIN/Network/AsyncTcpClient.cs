/*
 * Maintains one client-side TCP connection that sends and receives protocol frames, with small
 * event-argument and end-point types describing its outcomes. Connect drops any earlier
 * connection. A background task then connects with a timeout, reports the outcome through
 * Connected and, on success, runs the read loop that turns incoming bytes into protocol objects
 * for Received. The shared fields m_Client and m_Stream are read and changed only under m_Lock.
 * Each background step checks that its TcpClient is still the stored one, so a stale attempt or
 * loop exits without raising Connected or Disconnected.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;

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
    
    //服务器连接结果
    public enum ConnectedResult
    {
        Success,
        /// <summary>
        /// Refused is reported for any exception from the connect attempt, not only a refused
        /// connection.
        /// </summary>
        Refused,
        TimedOut,
    }

    //服务器地址
    public class TcpEndPoint
    {
        public string Address;
        public int Port;

        public TcpEndPoint(string address, int port)
        {
            Address = address;
            Port = port;
        }

        public override string ToString() { return Address + ":" + Port; }
    }

    /// <summary>
    /// One TCP connection carrying frames. Its events come from a background thread: the connect
    /// result, each whole frame received, and the connection's end (by the peer, an error or Close).
    /// </summary>
    public class AsyncTcpClient
    {
        public event EventHandler<ConnectedEventArgs> Connected;
        public event EventHandler<DisconnectedEventArgs> Disconnected;
        public event Action<ProtocolBase> Received;

        private TcpClient m_Client;
        private NetworkStream m_Stream;
        private TcpEndPoint m_EndPoint;
        private readonly object m_Lock = new object();

        /// <summary>
        /// True only between a successful connect and the end of that connection; a pending attempt
        /// still reads false.
        /// </summary>
        public bool IsConnected { get { lock (m_Lock) return m_Stream != null; } }

        /// <summary>The end point of the latest Connect; its events carry this same object.</summary>
        public TcpEndPoint RemoteEndPoint { get { lock (m_Lock) return m_EndPoint; } }

        public void Connect(string address, int port, float timeoutSeconds)
        {
            // Closing first clears the earlier client, so its pending task or read loop finds
            // itself replaced and stays silent.
            Close();
            TcpClient client = new TcpClient();
            TcpEndPoint endPoint = new TcpEndPoint(address, port);
            lock (m_Lock) { m_Client = client; m_EndPoint = endPoint; }
            Task.Run(async () =>
            {
                ConnectedResult result;
                try
                {
                    Task connect = client.ConnectAsync(address, port);
                    // Races the connect against a timer; with timeoutSeconds 5 the attempt is
                    // given up after five seconds and the client is closed.
                    if (await Task.WhenAny(connect, Task.Delay(TimeSpan.FromSeconds(timeoutSeconds))) != connect)
                    {
                        result = ConnectedResult.TimedOut;
                        client.Close();
                    }
                    else
                    {
                        // Awaiting the finished task rethrows its failure, which the catch turns
                        // into Refused.
                        await connect;
                        result = ConnectedResult.Success;
                    }
                }
                catch (Exception)
                {
                    result = ConnectedResult.Refused;
                }
                NetworkStream stream = null;
                lock (m_Lock)
                {
                    // A later Connect or Close has replaced this client, so the result is dropped
                    // and no Connected event is raised.
                    if (m_Client != client) { client.Close(); return; }
                    if (result == ConnectedResult.Success) m_Stream = stream = client.GetStream();
                    else m_Client = null;
                }
                // Raised outside the lock, on the background thread, before reading starts.
                if (Connected != null) Connected(this, new ConnectedEventArgs(result, endPoint));
                if (stream != null) await ReadLoop(client, stream, endPoint);
            });
        }

        private async Task ReadLoop(TcpClient client, NetworkStream stream, TcpEndPoint endPoint)
        {
            // One reader serves the whole connection, so the bytes of a frame split across several
            // reads all reach the same reader.
            FrameReader reader = new FrameReader();
            byte[] buffer = new byte[8192];
            try
            {
                while (true)
                {
                    int n = await stream.ReadAsync(buffer, 0, buffer.Length);
                    // A read of zero bytes means the peer closed the stream.
                    if (n <= 0) break;
                    foreach (ProtocolBase p in reader.Feed(buffer, n))
                        if (Received != null) Received(p);
                }
            }
            catch (Exception) { }
            // Read errors, including the one caused by Close, end the loop just as a peer close
            // does. Only a loop whose client is still current clears the shared state and raises
            // Disconnected.
            bool current;
            lock (m_Lock)
            {
                current = m_Client == client;
                if (current) { m_Client = null; m_Stream = null; }
            }
            client.Close();
            if (current && Disconnected != null) Disconnected(this, new DisconnectedEventArgs(endPoint));
        }

        public bool Send(ProtocolBase protocol)
        {
            NetworkStream stream;
            // The stream is copied under m_Lock and then locked itself, so writes from several
            // threads never interleave within a frame.
            lock (m_Lock) stream = m_Stream;
            if (stream == null) return false;
            try
            {
                byte[] frame = protocol.ToFrame();
                lock (stream) stream.Write(frame, 0, frame.Length);
                return true;
            }
            catch (Exception)
            {
                // A failed write returns false but does not close or clear the connection.
                return false;
            }
        }

        /// <summary>Ends the connection on this side; only a connection lost otherwise raises Disconnected.</summary>
        public void Close()
        {
            TcpClient client;
            // Clearing the fields before closing makes the pending task or read loop see that its
            // client is no longer current.
            lock (m_Lock) { client = m_Client; m_Client = null; m_Stream = null; }
            if (client != null) client.Close();
        }
    }
}
