/*
 * Runs the login flow from the title screen up to entry into the main game, as a task driven by
 * LateUpdate and by network messages. The field m_lateUpdateHandler holds the current step, and
 * each step polls the NetworkTask's ConnectStatus every frame. HandleMessage unpacks server
 * replies and moves the flow on. The account server is connected and logged in first, through
 * C2A_Login and, for some CH/CHT channels, a C2A_BSGameLogin step before it. An entry reply then
 * points to a map server, which gets C2M_MapLogin; success hands over to a new MainTask. Login
 * data lives in static fields so the static reconnect helpers can replay the whole sequence.
 */
using UnityEngine;
using System.Collections;
using TELRELIN.Network;
using TELRELIN.Network.Protocols;
using TELRELIN.Network.Protocols.GameClient.GameServer;
using NetworkTasks = FY.NetworkTasks;

namespace Oblefen.Tasks
{
    /// <summary>
    /// A task of type TitleTask. A new instance sets the static m_TitleTask to itself when added,
    /// so the static helpers act on the latest instance added.
    /// </summary>
    public class TitleTask : FY.Tasks.Base.Task
    {
        /// <summary>
        /// Message ID used two ways in this class: HandleMessage treats an incoming message with
        /// this ID as a received packet, and C2A_RequestConnect posts it to the NetworkTask
        /// together with a connect request.
        /// </summary>
        public const int Message_Protocol = 20000;

        public const byte MAX_RECONNECT_CNT = 1;

        /// <summary>
        /// Normal entry: not in reconnect mode, so OnAddTask shows the background and waits for it
        /// before opening the title window.
        /// </summary>
        public TitleTask(int priority) : base(FY.Tasks.Base.TaskType.TitleTask, priority)
        {
            is_reconnect = false;
            reconnectcnt = 0;
        }
        /// <summary>
        /// With be_reconnect true, OnAddTask skips the background and the title window. Connection
        /// failures are then only logged instead of returning to the login page, and C2A_Login
        /// sends bReconnect as true.
        /// </summary>
        public TitleTask(int priority,bool be_reconnect) : base(FY.Tasks.Base.TaskType.TitleTask, priority)
        {
            is_reconnect = be_reconnect;
            reconnectcnt = 0;
        }


        /// <summary>
        /// Static so the window survives across TitleTask instances; ShowTitleWnd reuses it when
        /// set, and DestroyTitleWnd clears it.
        /// </summary>
        public static TitleWnd m_TitleWnd;
        /// <summary>
        /// Background object loaded by ShowBG; WaitForBGInit and CheckArgeement read its m_bInit
        /// flag before going on.
        /// </summary>
        private BG m_BG;
        /// <summary>
        /// The login fields below are static so that ResendProtocol, which is static, can call
        /// C2A_RequestConnect again with the same values after a disconnect. C2A_RequestConnect and
        /// C2M_RequestConnect fill them, and M2C_ResponseMapLogin overwrites m_cSubSet with the
        /// server's value.
        /// </summary>
        public static uint m_uSid = 0;                      //帳號ID
        public static byte m_cSubSet = 0;                   //渠道號
        public static ushort m_wPort = 0;                   //連接端口
        public static string m_pAccount = string.Empty;     //ＦＢ帳號
        public static string m_pTime = string.Empty;        //時間
        public static string m_pTicket = string.Empty;      //驗證碼
        /// <summary>
        /// When nonzero, A2C_MergePlayerSelect picks this character at once instead of showing the
        /// selection list.
        /// </summary>
        public static long m_lLoginID = 0;                  //選擇的角色ID
        public static string m_pMobileAccount = string.Empty;    //手機帳號
        public static string m_pIP = string.Empty;          //連線IP
        /// <summary>
        /// Set by C2M_RequestConnect from the entry reply, then sent in C2A_Login,
        /// SelectMergePlayer and C2M_MapLogin.
        /// </summary>
        public static string m_pVerify = string.Empty;      //連線驗證碼
        /// <summary>
        /// The current step of the login state machine, run once per LateUpdate. Each step polls
        /// the connection status or waits for a flag, and either moves the flow on by assigning the
        /// next step or ends it by setting null. While it is null, only HandleMessage moves the
        /// flow.
        /// </summary>
        private delegateMethod m_lateUpdateHandler = null;

        /// <summary>
        /// Chooses the reconnect behaviour in every failure branch: when true, failures log and
        /// stop, or call DisConnectAct, rather than showing the title window's page 1.
        /// </summary>
        public bool is_reconnect;
        /// <summary>
        /// Set to zero by the constructors and by ResendProtocol before each reconnect attempt;
        /// D_ConnectingIDLE logs it on failure.
        /// </summary>
        public byte reconnectcnt;
        public static TitleTask m_TitleTask;
        /// <summary>
        /// Window created by ShowAgreement; it is given this task and the server ID and account to
        /// connect with.
        /// </summary>
        protected AgreementWnd m_AgreementWnd;

        /// <summary>
        /// Resets the step and records this task as the static m_TitleTask. In normal mode it loads
        /// the background and then waits for it to initialize (WaitForBGInit) before showing the
        /// login page. In reconnect mode the handler stays null until the caller starts a
        /// connection.
        /// </summary>
        public override void OnAddTask()
        {
            m_lateUpdateHandler = null;

            m_TitleTask = this;

            if (!is_reconnect)
            {
                ShowBG();
                m_lateUpdateHandler = WaitForBGInit;
            }
        }

        /// <summary>
        /// Tears down everything this task created: the title window, the connecting indicator and
        /// the background. It also stops the state machine so no step runs after release.
        /// </summary>
        public override void OnRelease()
        {
            DestroyTitleWnd();
            NetworkTasks.NetworkTask.DestroyConnectingObject();
            DestroyBG();
            m_lateUpdateHandler = null;
        }

        /// <summary>
        /// Drives the state machine: the current step runs once per frame and may replace itself by
        /// assigning another handler.
        /// </summary>
        public override void LateUpdate()
        {
            if (m_lateUpdateHandler != null)
                m_lateUpdateHandler();
        }

        /// <summary>
        /// Only messages with ID Message_Protocol are handled. Their Param is a raw ProtocolBase,
        /// whose ID chooses the concrete type to unpack from its Data before the matching handler
        /// runs. Unknown protocol IDs and other message IDs fall through, and every path returns
        /// null.
        /// </summary>
        public override object HandleMessage(FY.Tasks.Base.Message msg)
        {
            switch (msg.ID)
            {
                case Message_Protocol:      //收到socket的勞包
                {
                    TELRELIN.Network.ProtocolBase protocol = (TELRELIN.Network.ProtocolBase)msg.Param;

                    switch (protocol.ID)
                    {
                        case M2C_MapLogin.Protocol_ID:
                            {
                                M2C_MapLogin new_protocol = new M2C_MapLogin();
                                new_protocol.Unpack(protocol.Data);
                                M2C_ResponseMapLogin(new_protocol);
                                return null;
                            }
                        case TELRELIN.Network.Protocols.GameClient.GameServer.A2C_MergePlayerSelect.Protocol_ID:
                            {
                                A2C_MergePlayerSelect new_protocol = new A2C_MergePlayerSelect();
                                new_protocol.Unpack(protocol.Data);
                                A2C_MergePlayerSelect(new_protocol);
                                return null;
                            }
                        case TELRELIN.Network.Protocols.GameClient.GameServer.A2C_EntryWorld.Protocol_ID:
                            {
                                A2C_EntryWorld new_protocol = new A2C_EntryWorld();
                                new_protocol.Unpack(protocol.Data);
                                A2C_EntryWorld(new_protocol);
                                return null;
                            }
                        case TELRELIN.Network.Protocols.GameClient.GameServer.A2C_Login.Protocol_ID:
                            {
                                A2C_Login new_protocol = new A2C_Login();
                                new_protocol.Unpack(protocol.Data);
                                A2C_Login(new_protocol);
                                return null;
                            }
                        case TELRELIN.Network.Protocols.GameClient.GameServer.A2C_BSGameLogin.Protocol_ID:
                            {
                                A2C_BSGameLogin new_protocol = new A2C_BSGameLogin();
                                new_protocol.Unpack(protocol.Data);
                                A2C_BSGameLogin(new_protocol);
                                return null;
                            }
                        case TELRELIN.Network.Protocols.GameClient.GameServer.A2C_InputContinueCode.Protocol_ID:
                            {
                                A2C_InputContinueCode new_protocol = new A2C_InputContinueCode();
                                new_protocol.Unpack(protocol.Data);
                                // This handler yields while it waits for a reconnect, so it runs
                                // as a coroutine on the main game object rather than as a direct
                                // call.
                                GData.gameMainObject.StartCoroutine(A2C_InputContinueCode(new_protocol));
                                return null;
                            }
                        case A2C_ServerError.Protocol_ID:
                            {
                                // A server error shows an alert whose confirm callback sends
                                // C2A_Login again on the current connection.
                                AlertWnd.Create(GData.m_MainPanel.transform, new Vector3(0, 0, -1550), FY.GameData._STRINGDATA_.GetString(7416), C2A_Login);
                                return null;
                            }
                        default:
                            break;
                    }
                    break;
                }
            }
            return null;
        }

        /// <summary>
        /// Asks GData to release this task and also clears the handler, so no step runs even if
        /// LateUpdate is called once more.
        /// </summary>
        public void ReleaseTask()
        {
            GData.ReleaseTask(this);
            m_lateUpdateHandler = null;
        }


        #region 網線錯誤處理
        /// <summary>
        /// 掉線後的處理動作
        /// </summary>
        public static void DisConnectAct()
        {
            //返回登入畫面
            if (MainScreen.self != null && m_TitleTask != null)
                m_TitleTask.ReleaseTask();

            // Message 20002 is posted to the NetworkTask before the alert. The same post comes
            // before each reconnect (ResendProtocol, C2A_RequestConnect) and after each login
            // failure.
            GData.PostMessage(FY.Tasks.Base.TaskType.NetworkTask, 20002, null);

            // The LJ channel gets a single-button alert that only retries. Every other channel
            // gets a two-button dialog that can also open a web page (GotoWebSite) instead of
            // retrying.
            if (GData.GetChannels() == GameMainObject.Channels.LJ)
                AlertWnd.Create(GData.m_MainPanel.transform, new Vector3(0, 0, -1550), FY.GameData._STRINGDATA_.GetString(25), ResendProtocol);
            else
                AlertYesNo.Create(GData.m_MainPanel.transform, new Vector3(0, 0, -1550), FY.GameData._STRINGDATA_.GetString(25), GotoWebSite, ResendProtocol, FY.GameData._STRINGDATA_.GetString(5538), FY.GameData._STRINGDATA_.GetString(12));
        }

        /// <summary>
        /// 連到網站
        /// </summary>
        public static void GotoWebSite()
        {
            // Picks a page URL from the string table by country and channel. Countries outside the
            // listed cases return without opening anything. CH-group countries pick one entry per
            // listed channel and fall back to entry 32 for any other channel.
            string url = string.Empty;
            switch (GData.GetCountry())
            {
                case GameMainObject.Country.FY:
                case GameMainObject.Country.TW:
                case GameMainObject.Country.TWT:
                case GameMainObject.Country.JP:
                case GameMainObject.Country.JPT:
                    url = FY.GameData._STRINGDATA_.GetString(32);
                    break;
                case GameMainObject.Country.CH:
                case GameMainObject.Country.CHT:
                case GameMainObject.Country.CHL:
                    {
                        if (GData.GetChannels() == GameMainObject.Channels.UC)
                            url = FY.GameData._STRINGDATA_.GetString(321);
                        else if (GData.GetChannels() == GameMainObject.Channels.BAIDU)
                            url = FY.GameData._STRINGDATA_.GetString(322);
                        else if (GData.GetChannels() == GameMainObject.Channels.CH178)
                            url = FY.GameData._STRINGDATA_.GetString(325);
                        else if (GData.GetChannels() == GameMainObject.Channels.CH766)
                            url = FY.GameData._STRINGDATA_.GetString(330);
                        else if (GData.GetChannels() == GameMainObject.Channels.PTBUS)
                            url = FY.GameData._STRINGDATA_.GetString(332);
                        else if (GData.GetChannels() == GameMainObject.Channels.CH360)
                            url = FY.GameData._STRINGDATA_.GetString(323);
                        else if (GData.GetChannels() == GameMainObject.Channels.MI)
                            url = FY.GameData._STRINGDATA_.GetString(324);
                        else if (GData.GetChannels() == GameMainObject.Channels.SINA)
                            url = FY.GameData._STRINGDATA_.GetString(326);
                        else if (GData.GetChannels() == GameMainObject.Channels.SHAREJOY)
                            url = FY.GameData._STRINGDATA_.GetString(320);
                        else if (GData.GetChannels() == GameMainObject.Channels.LJ)
                            url = FY.GameData._STRINGDATA_.GetString(328);
                        else if (GData.GetChannels() == GameMainObject.Channels.WDJ)
                            url = FY.GameData._STRINGDATA_.GetString(334);
                        else
                            url = FY.GameData._STRINGDATA_.GetString(32);
                        break;
                    }
                default:
                    return;
            }
            Application.OpenURL(url);
        }

        /// <summary>
        /// 重送沒有回應的封包
        /// </summary>
        public static void ResendProtocol()
        {
            // Rebuilds the outgoing queue for the map server. C2M_LoadMainWndData goes first, then
            // every backed-up request in its stored order, and the backup list is emptied so each
            // one is queued only once.
            NetworkTasks.NetworkTask.m_C2M_Queue.Enqueue(new C2M_LoadMainWndData());

            foreach (var protocol in NetworkTasks.NetworkTask.m_C2M_BackupList)
            {
                NetworkTasks.NetworkTask.m_C2M_Queue.Enqueue(protocol);
            }
            NetworkTasks.NetworkTask.m_C2M_BackupList.Clear();

            // Drops the running main game task so the flow can restart from the account login.
            if (MainTask.m_MainTask != null)
                MainTask.m_MainTask.ReleaseTask();
            // Reuses the TitleTask that is already registered if there is one. If not, a new one
            // is created in reconnect mode with priority 50, so OnAddTask skips the background and
            // title window.
            TitleTask task = (TitleTask)GData.GetTask(FY.Tasks.Base.TaskType.TitleTask);
            if (task == null)
            {
                GData.PostMessage(FY.Tasks.Base.TaskType.NetworkTask, 20002, null);
                task = new TitleTask(50, true);
                GData.AddTask(task);
            }
            // Resets the retry count, then reconnects with the account, time, ticket, subset and
            // mobile account kept in the static fields from the last successful request.
            task.reconnectcnt = 0;
            task.C2A_RequestConnect(m_uSid, m_pAccount, m_pTime, m_pTicket, m_cSubSet, m_pMobileAccount);
        }

        /// <summary>
        /// 取消重送沒有回應的封包
        /// </summary>
        public static void CancelResendProtocol()
        {
            // Discards both the backed-up requests and anything still queued, so nothing pending
            // is sent on a later connection.
            NetworkTasks.NetworkTask.m_C2M_BackupList.Clear();
            NetworkTasks.NetworkTask.m_C2M_Queue.Clear();
        }
        #endregion

        #region 連線
        /// <summary>
        /// 連線狀態
        /// </summary>
        private void D_ConnectingIDLE()
        {
            // First step after C2A_RequestConnect posts the connect request. It waits while the
            // status is IDLE or Connecting, and acts on the first Connected, FailedConnect or
            // DisConnected it sees.
            NetworkTasks.NetworkTask task = (NetworkTasks.NetworkTask)GData.GetTask(FY.Tasks.Base.TaskType.NetworkTask);
            switch (task.ConnectStatus)
            {
                case NetworkTasks.ConnectStatus.IDLE:
                case NetworkTasks.ConnectStatus.Connecting:
                    break;
                case NetworkTasks.ConnectStatus.Connected:
                    {
                        // 國際化
                        if (GData.GetCountry() == GameMainObject.Country.CH || GData.GetCountry() == GameMainObject.Country.CHT)
                        {
                            TELRELIN.Network.Protocols.GameClient.GameServer.C2A_BSGameLogin protocol = new TELRELIN.Network.Protocols.GameClient.GameServer.C2A_BSGameLogin();

                            switch (GData.GetChannels())
                            {
                                case GameMainObject.Channels.BILIBILI:
                                {
                                    // These IDs are converted from player parameters with
                                    // Convert.ToInt32, which throws if a value is not a valid
                                    // integer.
                                    protocol.game_id = System.Convert.ToInt32(GData.PlayerParams.m_AppId);
                                    protocol.merchant_id = System.Convert.ToInt32(GData.PlayerParams.m_MerchantId);
                                    protocol.version = "1";
                                    protocol.server_id = System.Convert.ToInt32(GData.PlayerParams.m_ServerId);
                                    protocol.app_key = GData.PlayerParams.m_AppKey;
                                    protocol.access_token = GData.PlayerParams.m_AccessToken;
                                    GData.PostMessage(FY.Tasks.Base.TaskType.NetworkTask, 1, protocol);
                                    // The reply arrives as A2C_BSGameLogin in HandleMessage. Until
                                    // then the flow waits in D_C2A_ConnectedIDLE, which only
                                    // reacts to a lost connection.
                                    m_lateUpdateHandler = D_C2A_ConnectedIDLE;
                                    break;
                                }
                                case GameMainObject.Channels.SHAREJOY:
                                {
                                    protocol.game_id = System.Convert.ToInt32(GData.PlayerParams.m_AppId);
                                    protocol.merchant_id = System.Convert.ToInt32(GData.PlayerParams.m_MerchantId);
                                    protocol.version = "1";
                                    protocol.server_id = System.Convert.ToInt32(GData.PlayerParams.m_ServerId);
                                    protocol.app_key = GData.PlayerParams.m_AppKey;
                                    protocol.access_token = GData.PlayerParams.m_AccessToken;
                                    GData.PostMessage(FY.Tasks.Base.TaskType.NetworkTask, 1, protocol);
                                    m_lateUpdateHandler = D_C2A_ConnectedIDLE;
                                    break;
                                }
                                case GameMainObject.Channels.UC:
                                case GameMainObject.Channels.BAIDU:
                                case GameMainObject.Channels.CH360:
                                case GameMainObject.Channels.MI:
                                case GameMainObject.Channels.SINA:
                                case GameMainObject.Channels.CH178:
                                case GameMainObject.Channels.CH766:
                                case GameMainObject.Channels.PTBUS:
                                case GameMainObject.Channels.LJ:
                                case GameMainObject.Channels.WDJ:
                                {
                                    protocol.game_id = System.Convert.ToInt32(GData.PlayerParams.m_AppId);
                                    protocol.merchant_id = System.Convert.ToInt32(GData.PlayerParams.m_MerchantId);
                                    // Unlike the two cases above, this group sets no server_id and
                                    // uses the saved account rather than an app key from the
                                    // player parameters.
                                    protocol.version = "channels";
                                    protocol.app_key = m_pAccount;
                                    protocol.access_token = GData.PlayerParams.m_AccessToken;
                                    GData.PostMessage(FY.Tasks.Base.TaskType.NetworkTask, 1, protocol);
                                    m_lateUpdateHandler = D_C2A_ConnectedIDLE;
                                    break;
                                }
                                // A Chinese country with an unlisted channel logs in at once.
                                default:
                                    C2A_Login();
                                    break;
                            }
                            break;
                        }
                        // Reached for any country other than CH and CHT.
                        C2A_Login();
                        break;
                    }
                case NetworkTasks.ConnectStatus.FailedConnect:
                case NetworkTasks.ConnectStatus.DisConnected:
                    // A failed or lost connection in reconnect mode just stops the state machine
                    // and logs. In normal mode the connecting indicator is removed and the title
                    // window returns to its page 1.
                    if (is_reconnect)
                    {
                        m_lateUpdateHandler = null;
                        Debug.Log("RetryConnectAcc, reconnectcnt = " + reconnectcnt);
                    }
                    else
                    {
                        Debug.Log("DisconnectAcc");

                        NetworkTasks.NetworkTask.DestroyConnectingObject();
                        m_lateUpdateHandler = null;
                        ShowTitleWnd(1);
                    }
                    break;
            } 
        }

        /// <summary>
        /// 等連線回應帳號連線
        /// </summary>
        private void D_C2A_ConnectedIDLE()
        {
            // Waits for the account server's reply after a login request; the reply itself comes
            // through HandleMessage. This step reacts only when the connection fails or drops,
            // with the same split between reconnect and normal mode as in D_ConnectingIDLE.
            NetworkTasks.NetworkTask task = (NetworkTasks.NetworkTask)GData.GetTask(FY.Tasks.Base.TaskType.NetworkTask);
            switch (task.ConnectStatus)
            {
                case NetworkTasks.ConnectStatus.IDLE:
                case NetworkTasks.ConnectStatus.Connecting:
                case NetworkTasks.ConnectStatus.Connected:
                    break;
                case NetworkTasks.ConnectStatus.FailedConnect:
                case NetworkTasks.ConnectStatus.DisConnected:
                    if (is_reconnect)
                    {
                        Debug.Log("RertyConnectAcc");
                        m_lateUpdateHandler = null;
                    }
                    else
                    {
                        Debug.Log("DisconnectAcc");
                        
                        NetworkTasks.NetworkTask.DestroyConnectingObject();
                        m_lateUpdateHandler = null;
                        ShowTitleWnd(1);
                    }
                    break;
            }
        }

        /// <summary>
        /// 連線狀態
        /// </summary>
        private void D_ConnectingMapIDLE()
        {
            // Same polling as D_ConnectingIDLE, but for the map server connection opened by
            // C2M_RequestConnect. Once it is Connected, C2M_RequestMapLogin sends the login and
            // installs the next step.
            NetworkTasks.NetworkTask task = (NetworkTasks.NetworkTask)GData.GetTask(FY.Tasks.Base.TaskType.NetworkTask);
            switch (task.ConnectStatus)
            {
                case NetworkTasks.ConnectStatus.IDLE:
                case NetworkTasks.ConnectStatus.Connecting:
                    break;
                case NetworkTasks.ConnectStatus.Connected:
                    C2M_RequestMapLogin();
                    break;
                case NetworkTasks.ConnectStatus.FailedConnect:
                case NetworkTasks.ConnectStatus.DisConnected:
                    if (is_reconnect)
                    {
                        Debug.Log("RertyConnectAcc");
                        m_lateUpdateHandler = null;
                    }
                    else
                    {
                        m_lateUpdateHandler = null;
                        ShowTitleWnd(1);
                    }
                    break;
            }
        }

        /// <summary>
        /// 等連線回應帳號連線
        /// </summary>
        private void D_C2M_ConnectedIDLE()
        {
            //連線狀態
            NetworkTasks.NetworkTask task = (NetworkTasks.NetworkTask)GData.GetTask(FY.Tasks.Base.TaskType.NetworkTask);
            // Waits for the M2C_MapLogin reply, which arrives through HandleMessage. Only a failed
            // or dropped connection is handled here.
            switch (task.ConnectStatus)
            {
                case NetworkTasks.ConnectStatus.IDLE:
                case NetworkTasks.ConnectStatus.Connecting:
                case NetworkTasks.ConnectStatus.Connected:
                    break;
                case NetworkTasks.ConnectStatus.FailedConnect:
                case NetworkTasks.ConnectStatus.DisConnected:
                    if (is_reconnect)
                    {
                        m_lateUpdateHandler = null;
                        Debug.Log("RertyConnectAcc");
                    }
                    else
                    {
                        m_lateUpdateHandler = null;
                        ShowTitleWnd(1);
                    }
                    break;
            }
        }
        #endregion

        #region 連FY
        /// <summary>
        /// 連FY
        /// </summary>
        private void C2A_Login()
        {
            // Builds the account login request. uVersion starts from the platform's version code:
            // platform 0 or 1 takes the Android code and 2 the iOS code, while any other value
            // leaves it at its default.
            C2A_Login protocol = new C2A_Login();
            
            // 平台更新驗證
            switch (GData.g_NotifyToken.platform)
            {
                case 0:
                case 1:
                    protocol.uVersion = ALL_DEFINE.VERSION_CODE_ANDROID;
                    break;
                case 2:
                    protocol.uVersion = ALL_DEFINE.VERSION_CODE_IOS;
                    break;
            }

            // 國際化
            if (GData.GetCountry() == GameMainObject.Country.CH || GData.GetCountry() == GameMainObject.Country.CHT || GData.GetCountry() == GameMainObject.Country.CHL)
            {
                switch (GData.GetChannels())
                {
                    case GameMainObject.Channels.BILIBILI:
                        protocol.uVersion += ALL_DEFINE.VERSION_CODE_CH_BILIBILI;
                        break;
                    case GameMainObject.Channels.SHAREJOY:
                        protocol.uVersion += ALL_DEFINE.VERSION_CODE_CH_SHAREJOY;
                        break;
                    case GameMainObject.Channels.UC:
                        protocol.uVersion += ALL_DEFINE.VERSION_CODE_CH_UC;
                        break;
                    case GameMainObject.Channels.BAIDU:
                        protocol.uVersion += ALL_DEFINE.VERSION_CODE_CH_BAIDU;
                        break;
                    case GameMainObject.Channels.MI:
                        protocol.uVersion += ALL_DEFINE.VERSION_CODE_CH_MI;
                        break;
                    case GameMainObject.Channels.CH360:
                        protocol.uVersion += ALL_DEFINE.VERSION_CODE_CH_CH360;
                        break;
                    case GameMainObject.Channels.CH766:
                        protocol.uVersion += ALL_DEFINE.VERSION_CODE_CH_CH766;
                        break;
                    case GameMainObject.Channels.PTBUS:
                        protocol.uVersion += ALL_DEFINE.VERSION_CODE_CH_PTBUS;
                        break;
                    case GameMainObject.Channels.CH178:
                        protocol.uVersion += ALL_DEFINE.VERSION_CODE_CH_CH178;
                        break;
                    case GameMainObject.Channels.SINA:
                        protocol.uVersion += ALL_DEFINE.VERSION_CODE_CH_SINA;
                        break;
                    case GameMainObject.Channels.LJ:
                        protocol.uVersion += ALL_DEFINE.VERSION_CODE_CH_LJ;
                        break;
                    case GameMainObject.Channels.WDJ:
                        protocol.uVersion += ALL_DEFINE.VERSION_CODE_CH_WDJ;
                        break;
                    default:
                        // 一般驗證不用調整版號
                        break;
                }
            }

            // 登入
            protocol.pAccount = m_pAccount;
            protocol.pTime = m_pTime;
            protocol.pTicket = m_pTicket;
            protocol.cSubSet = m_cSubSet;
            protocol.login_id = m_lLoginID;
            protocol.pVerify = m_pVerify;
            protocol.bReconnect = is_reconnect;
            // Carries the saved login data, including m_lLoginID and m_pVerify from an earlier
            // entry reply. In reconnect mode bReconnect is set to true.
            protocol.pMobileAccount = m_pMobileAccount;

            //送出連線
            GData.PostMessage(FY.Tasks.Base.TaskType.NetworkTask, 1, protocol);

            // From here the flow waits in D_C2A_ConnectedIDLE for A2C_Login, A2C_MergePlayerSelect
            // or A2C_EntryWorld.
            m_lateUpdateHandler = D_C2A_ConnectedIDLE;
        }

        /// <summary>
        /// 選角色
        /// </summary>
        public void SelectMergePlayer(long login_id)
        {
            // The choice is stored in the static field, so a later A2C_MergePlayerSelect, for
            // instance after a reconnect, sends this ID again without asking.
            m_lLoginID = login_id;

            C2A_ChooseMergePlayer protocol = new C2A_ChooseMergePlayer();
            protocol.login_id = login_id;
            protocol.pVerify = m_pVerify;

            //送出連線
            GData.PostMessage(FY.Tasks.Base.TaskType.NetworkTask, 1, protocol);

            m_lateUpdateHandler = D_C2A_ConnectedIDLE;
        }

        /// <summary>
        /// 連FB
        /// </summary>
        public void C2A_RequestConnect(uint cServerID, string pAccount, string pTime, string pTicket, byte cSubSet = 0, string pMobileAccount = "")
        {
            // Posts message 20002 and removes any connecting indicator before the new connection
            // is set up.
            GData.PostMessage(FY.Tasks.Base.TaskType.NetworkTask, 20002, null);
            
            // Looks up the connection settings for the server ID. A missing entry ends the login:
            // this task and any MainTask are released, the main screen is destroyed, and an alert
            // is shown.
            FY.GameData._CONNECTION_ GameData_FYdata = FY.GameData._GAMEDATA_<uint, FY.GameData._CONNECTION_>.GetData(cServerID);
            NetworkTasks.NetworkTask.DestroyConnectingObject();

            //是否有這個遊戲伺服器
            if (GameData_FYdata == null)
            {
                NetworkTasks.NetworkTask.m_C2M_Queue.Clear();
                m_lateUpdateHandler = null;
                GData.ReleaseTask(this);

                MainTask task = (MainTask)GData.GetTask(FY.Tasks.Base.TaskType.MainTask);
                if (task != null)
                    GData.ReleaseTask(task);
                if (MainScreen.self != null)
                    GameObject.Destroy(MainScreen.self.gameObject);

                AlertWnd.Create(GData.m_MainPanel.transform, new Vector3(0, 0, -1500), FY.GameData._STRINGDATA_.GetString(6), null);
            }
            else
            {
                NetworkTasks.NetworkTask.ShowConnectingObject();
                // Remembers the chosen server under the key "ESTSServerIndex". A2C_EntryWorld and
                // A2C_InputContinueCode use it to build the per-server token key.
                PlayerPrefs.SetInt("ESTSServerIndex", (int)cServerID);
                TitleTask.m_pAccount = pAccount;
                TitleTask.m_uSid = cServerID;
                TitleTask.m_pTime = pTime;           // 時間
                TitleTask.m_pTicket = pTicket;       // 驗證碼
                TitleTask.m_cSubSet = cSubSet;
                TitleTask.m_pMobileAccount = pMobileAccount;
                string pIP = GameData_FYdata.pIP;
                ushort wPort = GameData_FYdata.wPort;

                Debug.Log("Connecting to " + pIP);
                // Connects to the account server with a 10 second timeout value. D_ConnectingIDLE
                // then watches the result.
                GData.PostMessage(FY.Tasks.Base.TaskType.NetworkTask, Message_Protocol, new NetworkTasks.MessageObject_ConnectServer(pIP, wPort, 10f));
                
                if (!is_reconnect)
                    ShowTitleWnd(0);
                m_lateUpdateHandler = D_ConnectingIDLE;
            }
        }

        /// <summary>
        /// Stores the target address in the static fields first, because the coroutine and the
        /// later A2C_InputContinueCode handler both connect to m_pIP and m_wPort.
        /// </summary>
        public void C2A_InputContinueCode(string pPWD, string pIP, ushort wPort)
        {
            TitleTask.m_pIP = pIP;
            TitleTask.m_wPort = wPort;

            GData.gameMainObject.StartCoroutine(C2A_InputContinueCodeCo(pPWD));
        }

        /// <summary>
        /// Shows the connecting indicator and posts message 20001 with a 3 second timeout value. It
        /// then yields one frame at a time until the status is Connected, FailedConnect or
        /// DisConnected. After the loop it removes the indicator and posts C2A_InputContinueCode
        /// with the entered password.
        /// </summary>
        IEnumerator C2A_InputContinueCodeCo(string ContinueCodePassword)
        {
            NetworkTasks.NetworkTask.ShowConnectingObject();

            var fStartTime = Time.realtimeSinceStartup;
            GData.PostMessage(FY.Tasks.Base.TaskType.NetworkTask, 20001, new NetworkTasks.MessageObject_ConnectServer(TitleTask.m_pIP, TitleTask.m_wPort, 3f));
            NetworkTasks.NetworkTask task = (NetworkTasks.NetworkTask)GData.GetTask(FY.Tasks.Base.TaskType.NetworkTask);
            while (task.ConnectStatus != NetworkTasks.ConnectStatus.Connected && task.ConnectStatus != NetworkTasks.ConnectStatus.FailedConnect && task.ConnectStatus != NetworkTasks.ConnectStatus.DisConnected)
            {
                yield return null;
            }

            NetworkTasks.NetworkTask.DestroyConnectingObject();

            TELRELIN.Network.Protocols.GameClient.GameServer.C2A_InputContinueCode send = new TELRELIN.Network.Protocols.GameClient.GameServer.C2A_InputContinueCode();
            send.pPassword = ContinueCodePassword;
            GData.PostMessage(FY.Tasks.Base.TaskType.NetworkTask, 1, send);
        }

        #region FB行為
        /// <summary>
        /// On cResult 0 with an account, it adopts the account and saves the server index read from
        /// the first four characters of the returned password. For example, a password starting
        /// "0012" gives index 12 and token key "ESTSAccountToken12". It then reconnects, waits as
        /// the send coroutine does, and posts C2A_CheckContinueCode. cResult 1 and 2 show different
        /// alerts, and any other value does nothing.
        /// </summary>
        private IEnumerator A2C_InputContinueCode(A2C_InputContinueCode protocol)
        {
            if (protocol.cResult == 0 && !string.IsNullOrEmpty(protocol.Account))
            {
                m_pAccount = protocol.Account;
                PlayerPrefs.SetInt("ESTSServerIndex", System.Convert.ToInt32(protocol.pPassword.Substring(0, 4)));
                PlayerPrefs.SetString("ESTSAccountToken" + PlayerPrefs.GetInt("ESTSServerIndex").ToString(), protocol.Account);
                GData.PostMessage(FY.Tasks.Base.TaskType.NetworkTask, 20001, new NetworkTasks.MessageObject_ConnectServer(TitleTask.m_pIP, TitleTask.m_wPort, 3f));
                NetworkTasks.NetworkTask task = (NetworkTasks.NetworkTask)GData.GetTask(FY.Tasks.Base.TaskType.NetworkTask);
                while (task.ConnectStatus != NetworkTasks.ConnectStatus.Connected && task.ConnectStatus != NetworkTasks.ConnectStatus.FailedConnect && task.ConnectStatus != NetworkTasks.ConnectStatus.DisConnected)
                {
                    yield return null;
                }
                        
                TELRELIN.Network.Protocols.GameClient.GameServer.C2A_CheckContinueCode send = new TELRELIN.Network.Protocols.GameClient.GameServer.C2A_CheckContinueCode();
                send.Account = protocol.Account;
                send.lContinueID = protocol.lContinueID;

                GData.PostMessage(FY.Tasks.Base.TaskType.NetworkTask, 1, send);
            }
            else if (protocol.cResult == 1)
            {
                AlertWnd.Create(GData.m_MainPanel.transform, new Vector3(0, 0, -1550), FY.GameData._STRINGDATA_.GetString(7404), null);
            }
            else if (protocol.cResult == 2)
            {
                AlertWnd.Create(GData.m_MainPanel.transform, new Vector3(0, 0, -1550), FY.GameData._STRINGDATA_.GetString(7405), null);
            }
        }

        /// <summary>
        /// If a character was already chosen (m_lLoginID nonzero), that choice is sent again.
        /// Otherwise the list from the reply is shown in the title window, if one exists. The
        /// user's pick then comes back through SelectMergePlayer.
        /// </summary>
        private void A2C_MergePlayerSelect(A2C_MergePlayerSelect protocol)
        {
            if (m_lLoginID != 0)
            {
                SelectMergePlayer(m_lLoginID);
            }
            else
            {
                if (m_TitleWnd != null)
                {
                    m_TitleWnd.ShowSelectMergePlayer(protocol.cMergePlayers);
                }
            }
        }

        /// <summary>
        /// A nonzero wPort means entry was granted: marquees are queued and the per-server account
        /// token is made sure to exist. Then the account connection is closed with CMD_Disconnect
        /// and the map server named in the reply is connected. A zero port counts as a failure.
        /// </summary>
        private void A2C_EntryWorld(A2C_EntryWorld protocol)
        {
            Debug.Log("A2C_EntryWorld");
            if (protocol.wPort != 0)
            {
                MarqueeWnd.AddMarquee(protocol.m_Marquees);

                string TokenID = PlayerPrefs.GetString("ESTSAccountToken" + PlayerPrefs.GetInt("ESTSServerIndex").ToString());

                // A token is created only when none is stored and the reply's id is positive: the
                // MD5 hash of the id's decimal text. For example, id 42 hashes "42", and the
                // result is saved under "ESTSAccountToken" plus the current server index.
                if (TokenID == string.Empty && protocol.id > 0)
                {
                    TokenID = FY.Utility.GetMD5Hash(protocol.id.ToString());
                    PlayerPrefs.SetString("ESTSAccountToken" + PlayerPrefs.GetInt("ESTSServerIndex").ToString(), TokenID);
                    PlayerPrefs.Save();
                }

                GData.PostMessage(FY.Tasks.Base.TaskType.NetworkTask, 1, new CMD_Disconnect());

                C2M_RequestConnect(protocol.login_id, protocol.pIP, protocol.wPort, protocol.pVerify);
            }
            else
            {
                if (is_reconnect)
                {
                    Debug.Log("RertyConnectAcc");
                    DisConnectAct();
                }
                else
                {
                    GData.PostMessage(FY.Tasks.Base.TaskType.NetworkTask, 20002, null);
                    m_lateUpdateHandler = null;
                    ShowTitleWnd(1);
                }
            }
        }

        /// <summary>
        /// 取回認證結果
        /// </summary>
        private void A2C_Login(A2C_Login protocol)
        {
            // The reply's uAct is read as a C2A_Login.TYPE value. Every case shows an alert, and
            // afterwards the flow always returns to page 1 with the connection closed. NEWTYPE's
            // confirm opens an update page and MAINTAIN's opens a page URL, while NEWVERSION and
            // any other value only close the alert.
            switch ((TELRELIN.Network.Protocols.GameClient.GameServer.C2A_Login.TYPE)protocol.uAct)
            {
                case TELRELIN.Network.Protocols.GameClient.GameServer.C2A_Login.TYPE.NEWTYPE:
                    AlertWnd.Create(GData.m_MainPanel.transform, new Vector3(0, 0, -1550), FY.GameData._STRINGDATA_.GetString(28), UpdateApp);
                    break;
                case TELRELIN.Network.Protocols.GameClient.GameServer.C2A_Login.TYPE.MAINTAIN:
                    AlertWnd.Create(GData.m_MainPanel.transform, new Vector3(0, 0, -1550), FY.GameData._STRINGDATA_.GetString(31), OpenMaintanURL);
                    break;
                case TELRELIN.Network.Protocols.GameClient.GameServer.C2A_Login.TYPE.NEWVERSION:
                    AlertWnd.Create(GData.m_MainPanel.transform, new Vector3(0, 0, -1550), FY.GameData._STRINGDATA_.GetString(58), null);
                    break;
                default:
                    AlertWnd.Create(GData.m_MainPanel.transform, new Vector3(0, 0, -1550), FY.GameData._STRINGDATA_.GetString(30), null);    
                    break;
            }
            
            NetworkTasks.NetworkTask.DestroyConnectingObject();
            GData.PostMessage(FY.Tasks.Base.TaskType.NetworkTask, 20002, null);
            m_lateUpdateHandler = null;
            ShowTitleWnd(1);
        }

        /// <summary>
        /// 到網址更新app
        /// </summary>
        private void UpdateApp()
        {
            // Picks the update page by channel for CH, CHT and CHL. All other countries, and
            // channels with no case, use string entry 170.
            if (GData.GetCountry() == GameMainObject.Country.CH || GData.GetCountry() == GameMainObject.Country.CHT || GData.GetCountry() == GameMainObject.Country.CHL)
            {
                switch (GData.GetChannels())
                {
                    case GameMainObject.Channels.BILIBILI:
                        Application.OpenURL(FY.GameData._STRINGDATA_.GetString(312));
                        break;
                    case GameMainObject.Channels.SHAREJOY:
                        Application.OpenURL(FY.GameData._STRINGDATA_.GetString(313));
                        break;
                    case GameMainObject.Channels.UC:
                        Application.OpenURL(FY.GameData._STRINGDATA_.GetString(314));
                        break;
                    case GameMainObject.Channels.BAIDU:
                        Application.OpenURL(FY.GameData._STRINGDATA_.GetString(315));
                        break;
                    case GameMainObject.Channels.CH360:
                        Application.OpenURL(FY.GameData._STRINGDATA_.GetString(316));
                        break;
                    case GameMainObject.Channels.MI:
                        Application.OpenURL(FY.GameData._STRINGDATA_.GetString(317));
                        break;
                    case GameMainObject.Channels.CH178:
                        Application.OpenURL(FY.GameData._STRINGDATA_.GetString(318));
                        break;
                    case GameMainObject.Channels.CH766:
                        Application.OpenURL(FY.GameData._STRINGDATA_.GetString(329));
                        break;
                    case GameMainObject.Channels.PTBUS:
                        Application.OpenURL(FY.GameData._STRINGDATA_.GetString(331));
                        break;
                    case GameMainObject.Channels.SINA:
                        Application.OpenURL(FY.GameData._STRINGDATA_.GetString(319));
                        break;
                    case GameMainObject.Channels.LJ:
                        Application.OpenURL(FY.GameData._STRINGDATA_.GetString(327));
                        break;
                    case GameMainObject.Channels.WDJ:
                        Application.OpenURL(FY.GameData._STRINGDATA_.GetString(333));
                        break;
                    default:
                        Application.OpenURL(FY.GameData._STRINGDATA_.GetString(170));
                        break;
                }
            }
            else
            {
                Application.OpenURL(FY.GameData._STRINGDATA_.GetString(170));
            }
        }

        /// <summary>
        /// BS登入
        /// </summary>
        private void A2C_BSGameLogin(A2C_BSGameLogin protocol)
        {
            // A msg of exactly "0" continues with C2A_Login on the same connection. Any other text
            // is shown in the alert and the title window returns to page 1.
            if (protocol.msg == "0")
            {
                C2A_Login();
            }
            else
            {
                AlertWnd.Create(GData.m_MainPanel.transform, new Vector3(0, 0, -1500), "Login account failed code: " + protocol.msg, null);
                ShowTitleWnd(1);
            }
        }

        /// <summary>
        /// Works like GotoWebSite but with fewer channel cases; channels not listed fall back to
        /// entry 32, and countries outside the listed cases open nothing.
        /// </summary>
        private void OpenMaintanURL()
        {
            string url = string.Empty;
            switch (GData.GetCountry())
            {
                case GameMainObject.Country.FY:
                case GameMainObject.Country.TW:
                case GameMainObject.Country.TWT:
                case GameMainObject.Country.JP:
                case GameMainObject.Country.JPT:
                    url = FY.GameData._STRINGDATA_.GetString(32);
                    break;
                case GameMainObject.Country.CH:
                case GameMainObject.Country.CHT:
                case GameMainObject.Country.CHL:
                    {
                        if (GData.GetChannels() == GameMainObject.Channels.UC)
                            url = FY.GameData._STRINGDATA_.GetString(321);
                        else if (GData.GetChannels() == GameMainObject.Channels.BAIDU)
                            url = FY.GameData._STRINGDATA_.GetString(322);
                        else if (GData.GetChannels() == GameMainObject.Channels.CH178)
                            url = FY.GameData._STRINGDATA_.GetString(325);
                        else if (GData.GetChannels() == GameMainObject.Channels.CH360)
                            url = FY.GameData._STRINGDATA_.GetString(323);
                        else if (GData.GetChannels() == GameMainObject.Channels.MI)
                            url = FY.GameData._STRINGDATA_.GetString(324);
                        else if (GData.GetChannels() == GameMainObject.Channels.SINA)
                            url = FY.GameData._STRINGDATA_.GetString(326);
                        else if (GData.GetChannels() == GameMainObject.Channels.SHAREJOY)
                            url = FY.GameData._STRINGDATA_.GetString(320);
                        else if (GData.GetChannels() == GameMainObject.Channels.LJ)
                            url = FY.GameData._STRINGDATA_.GetString(328);
                        else
                            url = FY.GameData._STRINGDATA_.GetString(32);
                        break;
                    }
                default:
                    return;
            }

            Application.OpenURL(url);
        }

        /// <summary>
        /// 取回遊戲Server IP
        /// </summary>
        public void C2M_RequestConnect(long login_id, string pIP, ushort wPort, string pVerify)
        {
            // Saves the map server login data into the static fields that C2M_RequestMapLogin and
            // a later reconnect read. It then posts message 20001 with a 10 second timeout value
            // and switches to D_ConnectingMapIDLE.
            NetworkTasks.NetworkTask.ShowConnectingObject();

            m_lLoginID = login_id;
            m_pIP = pIP;
            m_wPort = wPort;
            m_pVerify = pVerify;

            //與認證確來連線
            GData.PostMessage(FY.Tasks.Base.TaskType.NetworkTask, 20001, new NetworkTasks.MessageObject_ConnectServer(pIP, wPort, 10f));
            
            if (!is_reconnect)
                ShowTitleWnd(0);
            m_lateUpdateHandler = D_ConnectingMapIDLE;
        }

        /// <summary>
        /// 連通行證
        /// </summary>
        private void C2M_RequestMapLogin()
        {
            // Sends the character ID and verify string from the entry reply, plus the device's
            // notify token, then waits in D_C2M_ConnectedIDLE for M2C_MapLogin.
            C2M_MapLogin protocol = new C2M_MapLogin();
            protocol.login_id = m_lLoginID;
            protocol.pVerify = m_pVerify;
            protocol.notify_token = GData.g_NotifyToken;

            GData.PostMessage(FY.Tasks.Base.TaskType.NetworkTask, 1, protocol);

            m_lateUpdateHandler = D_C2M_ConnectedIDLE;
        }

        /// <summary>
        /// On success the player data, gift flags, subset, charge gifts and system switches are
        /// loaded before a MainTask is added, with this task's reconnect flag, and this task is
        /// released. On failure, reconnect mode goes to DisConnectAct, while normal mode posts
        /// message 20002 and offers a retry through ResendProtocol.
        /// </summary>
        private void M2C_ResponseMapLogin(M2C_MapLogin protocol)
        {
            NetworkTasks.NetworkTask.DestroyConnectingObject();

            if (protocol.is_succeeded)
            {
                GData.PlayerParams.pAnnounce = protocol.pAnnounce;
                GData.PlayerParams.LoadSelfData(protocol.SelfData);
                MainWnd.m_bShowDailyGiftWnd = protocol.is_daily_first;
                MainWnd.m_bShowWeeklyGiftWnd = protocol.is_weekly_first;
                TitleTask.m_cSubSet = protocol.cSubSet;
                AccChargeWnd.LoadAccChargeGift(protocol.accChargeGifts);
                GData.PlayerParams.m_lSystemSwitch = protocol.lSystemSwitch;

                GData.AddTask(new MainTask(50, is_reconnect));
                GData.ReleaseTask(this);
                m_lateUpdateHandler = null;
            }
            else if (is_reconnect)
            {
                Debug.Log("RertyConnectAcc");
                DisConnectAct();
            
            }
            else
            {
                Debug.Log("Map login failed");
                GData.PostMessage(FY.Tasks.Base.TaskType.NetworkTask, 20002, null);
                m_lateUpdateHandler = null;

                if (GData.GetChannels() == GameMainObject.Channels.LJ)
                    AlertWnd.Create(GData.m_MainPanel.transform, new Vector3(0, 0, -1550), FY.GameData._STRINGDATA_.GetString(25), ResendProtocol);
                else
                    AlertYesNo.Create(GData.m_MainPanel.transform, new Vector3(0, 0, -1550), FY.GameData._STRINGDATA_.GetString(25), GotoWebSite, ResendProtocol, FY.GameData._STRINGDATA_.GetString(5538), FY.GameData._STRINGDATA_.GetString(12));
            }
        }
        #endregion
        #endregion
        #region 通用物件
        /// <summary>
        /// 產生TitleWnd
        /// </summary>
        /// <param name="cPage">
        /// 0:居中
        /// 1:LOGO
        /// 2:登入按鈕
        /// </param>
        public void ShowTitleWnd(byte cPage)
        {
            if (m_TitleWnd == null)
            {
                GameObject obj = GData.dataLoadManager.LoadObject("TitleWnd", "ResGUI/TitleWnd/");
                if (GData.m_MainPanel != null && obj != null)
                {
                    obj.transform.parent = GData.m_MainPanel.transform;
                    NGUITools.SetActive(obj, true);
                    m_TitleWnd = obj.GetComponent<TitleWnd>();
                    m_TitleWnd.m_TitleTask = this;

                    if (FY.GameData._GAMEDATA_<uint, FY.GameData._CONNECTION_>.GetDataList().Count < 2)
                    {
                        m_TitleWnd.m_SerSelect_IDPW.gameObject.SetActive(false);

                        TitleWnd.m_CurrentConnection = FY.GameData._GAMEDATA_<uint, FY.GameData._CONNECTION_>.GetData(FY.GameData._CONNECTION_.GetNewsetConnection().id);
                    }

                    //國際化
                    if (GData.GetCountry() == GameMainObject.Country.CH || GData.GetCountry() == GameMainObject.Country.CHT || GData.GetCountry() == GameMainObject.Country.CHL)
                    {
                        m_TitleWnd.m_BtnFBAcc.SetActive(false);
                        m_TitleWnd.m_BtnFBLogout.SetActive(false);
                        m_TitleWnd.m_OneTouchLabel.SetActive(false);
                        m_TitleWnd.m_OneTouchLabelCN.SetActive(true);
                    }
                }
            }
            if (m_TitleWnd != null)
            {
                // cPage 0 shows window page 0. cPage 1 shows page 1 for CHL and page 3 for every
                // other country, so the mapping in the summary above does not hold for 1. Any
                // other value only makes sure the window exists.
                switch (cPage)
                {
                    case 0:
                        m_TitleWnd.ShowPage(0);
                        break;
                    case 1:
                        {
                            if (GData.GetCountry() == GameMainObject.Country.CHL)
                                m_TitleWnd.ShowPage(1);
                            else
                                m_TitleWnd.ShowPage(3);
                            break;
                        }
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 關閉標題畫面
        /// </summary>
        public void DestroyTitleWnd()
        {
            // Destroys the GameObject and clears the static reference, so the next ShowTitleWnd
            // loads a fresh window.
            if (m_TitleWnd != null)
            {
                GameObject.Destroy(m_TitleWnd.gameObject);
                m_TitleWnd = null;
            }
        }

        /// <summary>
        /// 是否有背景畫面
        /// </summary>
        public bool HaveBG()
        {
            return m_BG == null ? false : true;
        }

        /// <summary>
        /// 產生背景畫面
        /// </summary>
        public void ShowBG()
        {
            // GetComponent is called on the loaded object before any null check, so the load must
            // return an object. Parenting and activation only happen while the main panel exists.
            if (m_BG == null)
            {
                m_BG = GData.dataLoadManager.LoadObject("BG", "ResGUI/TitleWnd/").GetComponent<BG>();
                if (GData.m_MainPanel != null && m_BG != null)
                {
                    m_BG.transform.parent = GData.m_MainPanel.transform;
                    NGUITools.SetActive(m_BG.gameObject, true);
                }
            }
        }

        /// <summary>
        /// 關閉背景畫面
        /// </summary>
        public void DestroyBG()
        {
            if (m_BG != null)
            {
                GameObject.Destroy(m_BG.gameObject);
                m_BG = null;
            }
        }

        /// <summary>
        /// Builds the agreement window and hands it this task and the server and account to connect
        /// with. Time, ticket, subset and mobile account are not passed, so a connection started
        /// from it carries none of them.
        /// </summary>
        protected void ShowAgreement(string agreement_text, uint cServerID, string pAccount)
        {
            m_AgreementWnd = GData.dataLoadManager.LoadObject("AgreementWnd", "ResGUI/TitleWnd/").GetComponent<AgreementWnd>();
            m_AgreementWnd.m_TitleTask = this;
            m_AgreementWnd.transform.parent = GData.m_MainPanel.transform;
            m_AgreementWnd.SetData(agreement_text);
            m_AgreementWnd.cServerID = cServerID;
            m_AgreementWnd.pAccount = pAccount;
            m_AgreementWnd.gameObject.SetActive(true);
        }

        /// <summary>
        /// First step in normal mode: it waits each frame until the background reports m_bInit,
        /// then stops polling and opens the login page.
        /// </summary>
        void WaitForBGInit()
        {
            if (m_BG.m_bInit)
            {
                m_lateUpdateHandler = null;

                ShowTitleWnd(1);
            }
        }

        /// <summary>
        /// Shows page 0 and returns without connecting while the agreement download is still
        /// running or the background is not initialized; nothing in this method retries, so it has
        /// to be called again. After that it compares the MD5 of the agreement text, or of an empty
        /// text if none was loaded, with the hash saved under "ESTSAgreement". Only JP and JPT show
        /// the agreement on a mismatch; every other country connects directly with an empty time
        /// and ticket.
        /// </summary>
        public void CheckArgeement(uint cServerID, string pAccount, string pTime, string pTicket, byte cSubSet = 0, string pMobileAccount = "")
        {            
            ShowTitleWnd(0);

            // Wait for agreement to be donwloaded
            if (WWWResLoader.m_Agreement != null && !WWWResLoader.m_Agreement.isDone)
                return;

            // BG init not done.
            if (!m_BG.m_bInit)
                return;

            m_lateUpdateHandler = null;

            string agreement_hash = FY.Utility.GetMD5Hash(WWWResLoader.m_Agreement == null ? string.Empty : WWWResLoader.m_Agreement.text);
            switch (GData.GetCountry())
            {
                case GameMainObject.Country.JP:
                case GameMainObject.Country.JPT:
                    if (agreement_hash == PlayerPrefs.GetString("ESTSAgreement"))
                    {
                        C2A_RequestConnect(cServerID, pAccount, string.Empty, string.Empty, 0, string.Empty);
                    }
                    else
                    {
                        ShowAgreement(WWWResLoader.m_Agreement == null ? string.Empty : WWWResLoader.m_Agreement.text, cServerID, pAccount);
                    }
                    break;
                default:
                    C2A_RequestConnect(cServerID, pAccount, string.Empty, string.Empty, 0, string.Empty);
                    break;
            }
        }
    }
    #endregion
}
