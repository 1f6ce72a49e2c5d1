/*
 * Keeps the game's single TCP connection and the map-server requests that go over it. The client's
 * events are queued under a lock and run in Update. Update first applies those events, then sends
 * the queued requests once the task is connected and the main task exists, then fails any request
 * left unanswered for too long. A reply named M2C_X is posted to every other task and then settles
 * the oldest sent request named C2M_X, with its callback. The request queue, backup list,
 * callbacks and send times are static, so every instance and caller shares them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TELRELIN.Network;
using FY.Tasks.Base;

namespace FY.NetworkTasks
{
    public enum ConnectStatus
    {
        IDLE,
        Connecting,
        Connected,
        FailedConnect,
        DisConnected,
    }

    /// <summary>
    /// 連線參數
    /// </summary>
    public class MessageObject_ConnectServer
    {
        public string pIP;
        public ushort wPort;
        public float fTimeout;

        public MessageObject_ConnectServer(string ip, ushort port, float timeout)
        {
            pIP = ip;
            wPort = port;
            fTimeout = timeout;
        }
    }

    /// <summary>
    /// 網路任務: owns the one connection. Message 1 sends a protocol, 20000 and 20001 connect,
    /// 20002 closes. Every packet received goes to the other tasks as message 20000.
    /// </summary>
    public class NetworkTask : Task
    {
        public delegate void PacketCallBack(bool bState, object param);

        /// <summary>
        /// 地圖伺服器請求: waiting to be sent, and sent but not answered.
        /// </summary>
        public static Queue<ProtocolBase> m_C2M_Queue = new Queue<ProtocolBase>();
        /// <summary>
        /// Sent requests in send order. OnReceived takes the first matching entry, so the oldest
        /// unanswered request of a kind is settled first.
        /// </summary>
        public static List<ProtocolBase> m_C2M_BackupList = new List<ProtocolBase>();
        /// <summary>
        /// Keyed by the packet object given to PostPacket. Posting the same object again with a
        /// callback replaces the earlier callback.
        /// </summary>
        private static Dictionary<ProtocolBase, PacketCallBack> m_CallBacks = new Dictionary<ProtocolBase, PacketCallBack>();
        /// <summary>
        /// Filled only when Update actually sends a packet, so a request still waiting in
        /// m_C2M_Queue cannot time out.
        /// </summary>
        private static Dictionary<ProtocolBase, float> m_SendTimes = new Dictionary<ProtocolBase, float>();
        /// <summary>Seconds a sent request waits for its answer.</summary>
        public static float m_fPacketTimeout = 10f;

        private static GameObject m_ConnectingObject;

        private AsyncTcpClient m_Client = new AsyncTcpClient();
        private TcpEndPoint m_EndPoint;             // events of an older connection are dropped
        /// <summary>
        /// Post fills this queue and Update drains it. The lock lets Post be called from whatever
        /// thread raises the client's events.
        /// </summary>
        private readonly Queue<Action> m_Events = new Queue<Action>();
        /// <summary>
        /// A connect message sets Connecting, and the client's event then sets Connected or
        /// FailedConnect. Queued requests are sent only while this is Connected.
        /// </summary>
        public ConnectStatus ConnectStatus = ConnectStatus.IDLE;

        public NetworkTask(int priority) : base(TaskType.NetworkTask, priority)
        {
            // The handlers only post work. The endpoint check runs later in Update, against
            // whatever m_EndPoint holds by then, so a result for a connection that has since been
            // replaced or closed is ignored.
            m_Client.Connected += (s, e) => Post(() =>
            {
                if (e.remoteEndPoint != m_EndPoint)
                    return;
                ConnectStatus = e.result == ConnectedResult.Success ? ConnectStatus.Connected : ConnectStatus.FailedConnect;
                Debug.Log("Connect " + e.remoteEndPoint + ": " + e.result);
            });
            m_Client.Disconnected += (s, e) => Post(() =>
            {
                if (e.remoteEndPoint == m_EndPoint)
                    OnDisconnected();
            });
            m_Client.Received += p => Post(() => OnReceived(p));
        }

        private void Post(Action a)
        {
            lock (m_Events) m_Events.Enqueue(a);
        }

        public static void PostPacket(ProtocolBase packet)
        {
            PostPacket(packet, null);
        }

        /// <summary>
        /// Queues a map-server request; the callback gets true and the answer, or false on time-out
        /// or a lost connection.
        /// </summary>
        public static void PostPacket(ProtocolBase packet, PacketCallBack callback)
        {
            // Without a callback nothing is stored. The request can still be matched or time out,
            // but no code is told.
            if (callback != null)
                m_CallBacks[packet] = callback;
            m_C2M_Queue.Enqueue(packet);
        }

        /// <summary>
        /// Always returns null. Message 1 sends at once and skips the request queue, the backup
        /// list and the time-out.
        /// </summary>
        public override object HandleMessage(Message msg)
        {
            switch (msg.ID)
            {
                case 1:
                    m_Client.Send((ProtocolBase)msg.Param);
                    break;
                case 20000:
                case 20001:
                    {
                        MessageObject_ConnectServer server = (MessageObject_ConnectServer)msg.Param;
                        // Set before Connect so that Update sends no queued request until this
                        // attempt's event reports Connected.
                        ConnectStatus = ConnectStatus.Connecting;
                        m_Client.Connect(server.pIP, server.wPort, server.fTimeout);
                        // Read right after Connect, so events for this attempt match and events
                        // from an older connection do not.
                        m_EndPoint = m_Client.RemoteEndPoint;
                        break;
                    }
                case 20002:
                    m_Client.Close();
                    // With the endpoint cleared, later events from the closed connection fail the
                    // match in the handlers.
                    m_EndPoint = null;
                    ConnectStatus = ConnectStatus.IDLE;
                    break;
            }
            return null;
        }

        public override void Update()
        {
            // Events are drained before anything is sent, so a connect or disconnect that arrived
            // since the last frame decides whether requests go out this frame.
            while (true)
            {
                Action a;
                lock (m_Events)
                {
                    if (m_Events.Count == 0)
                        break;
                    a = m_Events.Dequeue();
                }
                // Runs outside the lock, so a posting thread waits only for the dequeue. Events
                // posted while this runs are handled in the same loop.
                a();
            }

            // Requests go out once the map login is done.
            if (ConnectStatus == ConnectStatus.Connected && Oblefen.Tasks.MainTask.m_MainTask != null)
            {
                // Until both conditions hold, requests pile up in order. Once they hold, the whole
                // queue is sent in one frame.
                while (m_C2M_Queue.Count > 0)
                {
                    ProtocolBase packet = m_C2M_Queue.Dequeue();
                    m_Client.Send(packet);
                    m_C2M_BackupList.Add(packet);
                    m_SendTimes[packet] = Time.realtimeSinceStartup;
                }
            }

            // Loops over a copy because timed-out entries are removed inside the loop. Example: a
            // request sent at 100.0 with the 10-second limit fails at 110.1, since 10.1 > 10. At
            // exactly 110.0 it still waits.
            foreach (ProtocolBase packet in m_C2M_BackupList.ToArray())
            {
                float sent;
                if (m_SendTimes.TryGetValue(packet, out sent) && Time.realtimeSinceStartup - sent > m_fPacketTimeout)
                {
                    m_C2M_BackupList.Remove(packet);
                    m_SendTimes.Remove(packet);
                    CallBack(packet, false, null);
                }
            }
        }

        public override void OnRelease()
        {
            m_Client.Close();
        }

        private void OnDisconnected()
        {
            // The status changes first. Then each unanswered request's callback gets false and is
            // removed, so a later reply or time-out for that request calls nothing.
            ConnectStatus = ConnectStatus.DisConnected;
            // Unanswered requests stay in the backup list for ResendProtocol.
            foreach (ProtocolBase packet in m_C2M_BackupList.ToArray())
                CallBack(packet, false, null);
            // The title task's disconnect handling runs only once the main task exists.
            if (Oblefen.Tasks.MainTask.m_MainTask != null)
                Oblefen.Tasks.TitleTask.DisConnectAct();
        }

        private void OnReceived(ProtocolBase protocol)
        {
            // The oldest request that this packet answers (C2M_X is answered by M2C_X).
            string name = Enum.GetName(typeof(ProtocolID), protocol.ID);
            // Example: a reply whose ID name is M2C_X looks for the first sent request named
            // C2M_X. An ID outside the enum gives a null name, and a name without the M2C_ prefix
            // matches nothing.
            ProtocolBase request = name == null || !name.StartsWith("M2C_") ? null :
                m_C2M_BackupList.Find(x => Enum.GetName(typeof(ProtocolID), x.ID) == "C2M_" + name.Substring(4));
            if (request != null)
            {
                // Removed from both collections, so the time-out check in Update can no longer
                // fail this request.
                m_C2M_BackupList.Remove(request);
                m_SendTimes.Remove(request);
            }

            // Every task type except this one gets the packet as message 20000. This happens
            // before the request's callback runs.
            foreach (TaskType type in Enum.GetValues(typeof(TaskType)))
                if (type != TaskType.NetworkTask)
                    GData.PostMessage(type, 20000, protocol);

            if (request != null)
                CallBack(request, true, protocol);
        }

        private static void CallBack(ProtocolBase packet, bool bState, object param)
        {
            PacketCallBack callback;
            if (!m_CallBacks.TryGetValue(packet, out callback))
                return;
            // Removed before the call, so each callback runs at most once. A callback that posts
            // the same packet again keeps its new registration.
            m_CallBacks.Remove(packet);
            callback(bState, param);
        }

        /// <summary>
        /// 連線中畫面
        /// </summary>
        public static void ShowConnectingObject()
        {
            // Shows at most one connecting screen, and none until the main panel exists.
            if (m_ConnectingObject != null || GData.m_MainPanel == null)
                return;
            m_ConnectingObject = GData.dataLoadManager.LoadObject("ConnectingObject", "ResGUI/CommonWnd/");
            m_ConnectingObject.transform.parent = GData.m_MainPanel.transform;
            m_ConnectingObject.transform.localPosition = new Vector3(0, 0, -2000);
        }

        public static void DestroyConnectingObject()
        {
            if (m_ConnectingObject != null)
                GameObject.Destroy(m_ConnectingObject);
            // Cleared in every case, so the next ShowConnectingObject loads a fresh object.
            m_ConnectingObject = null;
        }
    }
}
