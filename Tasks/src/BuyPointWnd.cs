/*
 * Builds and runs the in-game point purchase window. The first call to Init sets up
 * region-specific help, law and ad buttons, and creates one button per point-type store entry.
 * Every call to Init asks the native layer for product inventory. OnBuyPoint routes a purchase by
 * country: one country returns at once; two others post a server billing packet, and
 * TalkToBSGameSDK and UCBillingCallback run the payment SDK; all others either ask the native
 * store to buy or resend the pending receipts. Those receipts live in the static m_Iabs list,
 * which UpdatePurchaseState also reads to refresh each button.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Text;
using Oblefen.Tasks;
using TELRELIN.Network.Protocols.GameClient.GameServer;
using FY.NetworkTasks;
using FY.GameData;
using LitJson;
using FY;
using UnityEngine;

public class BuyPointWnd : GeneralWnd<BuyPointWnd>
{
    /// <summary>
    /// One store purchase record: pJson and pSignature go to the server, and pProduct is compared
    /// against store SKUs to find the pending purchase for a button.
    /// </summary>
    public class InAppBilling
    {
        public string pJson;                            // 送出
        public string pSignature;                       // 簽名

        public string pProduct;                         // 得到
        public string pToken;                           // token
    }
    /// <summary>
    /// Static, so pending receipts outlive any one window instance; nothing in this class adds to
    /// it, and it is only read by SKU lookups and GetSendInAppBilling.
    /// </summary>
    public static List<InAppBilling> m_Iabs = new List<InAppBilling>();

    // 物品詳細拖拉視窗
    public UIDraggablePanel m_DragPanel;
    public UIGrid m_DragPanelGrid;
    public List<BuyPointBtn> m_DragMenuBtns = new List<BuyPointBtn>();

    // 玩家頭像
    public GameObject m_MyCard;
    public GameObject m_VIPHelpBtn;
    public GameObject m_NoahBtn;
    public GameObject m_BuyPointLawBtn;
    public UILabel m_VIPHelpBtnTitle;

    /// <summary>
    /// Makes the button build and handler wiring run once, so reopening the window neither
    /// duplicates buttons nor adds click handlers twice.
    /// </summary>
    bool m_bInit = false;

    void Init()
    {
        if ( !m_bInit )
        {
            // Each region branch decides which of the help, law and ad buttons show and which
            // window the help button opens.
            if ( GData.GetCountry() == GameMainObject.Country.CH ||
                 GData.GetCountry() == GameMainObject.Country.CHT ||
                 GData.GetCountry() == GameMainObject.Country.CHL )
            {
                UIEventListener.Get(m_VIPHelpBtn).onClick += OpenVIPHelpWnd;
                m_VIPHelpBtn.gameObject.SetActive(true);
                m_BuyPointLawBtn.gameObject.SetActive(false);
                m_NoahBtn.gameObject.SetActive( false );
                m_VIPHelpBtnTitle.text = _STRINGDATA_.GetString( 3012u );
            }
            else if ( ( GData.GetCountry( ) == GameMainObject.Country.TW || GData.GetCountry( ) == GameMainObject.Country.TWT ) && GData.PlayerParams.CheckSystemSwitchFlag( TELRELIN.Network.Protocols.GameClient.GameServer.A2M_SNSwitch.SYSTEM_SWITCH_FLAG.SSF_VIP ) )
            {
                UIEventListener.Get( m_VIPHelpBtn).onClick += OpenVIPHelpWnd;
                m_VIPHelpBtn.gameObject.SetActive( true );
                m_NoahBtn.gameObject.SetActive( false );
                m_BuyPointLawBtn.gameObject.SetActive(false);
            }
            else if ( GData.GetCountry() == GameMainObject.Country.JP ||
                GData.GetCountry() == GameMainObject.Country.JPT )
            {
                UIEventListener.Get(m_BuyPointLawBtn).onClick += OpenBuyPointLawWnd;
                UIEventListener.Get(m_VIPHelpBtn).onClick += OpenPointCheckWnd;
                UIEventListener.Get( m_NoahBtn ).onClick += OpenPheckNoahWnd;
                m_BuyPointLawBtn.gameObject.SetActive(true);
                m_VIPHelpBtn.gameObject.SetActive(true);
                // The ad button appears only while the server's advertisement switch flag is set.
                if ( GData.PlayerParams.CheckSystemSwitchFlag(TELRELIN.Network.Protocols.GameClient.GameServer.A2M_SNSwitch.SYSTEM_SWITCH_FLAG.SSF_ADVERTISEMENT) )
                {
                    m_NoahBtn.gameObject.SetActive( true );
                }
                else
                {
                    m_NoahBtn.gameObject.SetActive( false );
                }
                m_VIPHelpBtnTitle.text = _STRINGDATA_.GetString( 1288 );
            }
            else
            {
                m_VIPHelpBtn.gameObject.SetActive( false );
                m_BuyPointLawBtn.gameObject.SetActive( false );
            }

            // The loaded prefab is a template: each button is a clone of it, and the template is
            // destroyed once the loop ends.
            GameObject go = null;
            if (GData.GetCountry() == GameMainObject.Country.JP ||
                GData.GetCountry() == GameMainObject.Country.JPT)
            {
                go = GData.dataLoadManager.LoadObject("BuyPointBtn_JP", "ResGUI/BuyPointWnd/");
            }
            else
            {
                go = GData.dataLoadManager.LoadObject("BuyPointBtn", "ResGUI/BuyPointWnd/");
            }

            // The loop has no bound; it walks the store table by index until GetByIndex returns
            // null, and skips every entry whose type is not _POINT_.
            for (int i = 0; ; ++i)
            {
                _IAB_ iabData = _GAMEDATA_<string, _IAB_>.GetByIndex(i);
                if (iabData == null)
                    break;

                if (iabData.type != _IAB_.Type._POINT_)
                    continue;

                BuyPointBtn pBtn = ((GameObject)GameObject.Instantiate(go.gameObject)).GetComponent<BuyPointBtn>();
                pBtn.gameObject.SetActive(true);
                pBtn.UpdateData(iabData);
                pBtn.transform.parent = m_DragPanelGrid.transform;
                pBtn.transform.localPosition = Vector3.zero;
                pBtn.m_DragPanelContent.draggablePanel = m_DragPanel;
                pBtn.m_BuyPointWnd = this;
                // A higher price gives a smaller name, e.g. price 100 gives 4294967195 and price
                // 500 gives 4294966795.
                pBtn.name = (uint.MaxValue - iabData.nPrice).ToString();

                m_DragMenuBtns.Add(pBtn);
            }

            // Lays out the grid once, after all buttons are parented, rather than once per added
            // button.
            m_DragPanelGrid.Reposition();

            // Removes the template right away; the clones already made are separate objects and
            // stay.
            GameObject.DestroyImmediate(go.gameObject);

            m_bInit = true;
        }

        // Outside the one-time block, so inventory is queried on every show; the reply goes to
        // onQueryInventoryFinished on GameMainObject.
        Native.RequestProduct("GameMainObject", "onQueryInventoryFinished");
    }

    public void OnBuyPoint(_IAB_ iabData)
    {
        if (iabData == null)
            return;

        if (GData.GetCountry() == GameMainObject.Country.CHL)
        {
            return;
        }

        if (GData.GetCountry() == GameMainObject.Country.CH ||
            GData.GetCountry() == GameMainObject.Country.CHT)
        {
            // Returns without billing whenever CanClickBtn(5) is false.
            if (!GData.PlayerParams.CanClickBtn(5))
                return;

            BSGameBilling(iabData.pSku);
            return;
        }

        // If a receipt for this SKU is already pending, the pending receipts are resent rather
        // than the item being bought again; otherwise the native store is asked to buy it.
        InAppBilling pToSend = m_Iabs.Find(x => x.pProduct == iabData.pSku);
        if (pToSend == null)
        {
            Native.AskToBuy(iabData.pSku, "GameMainObject", "onQueryInventoryFinished");
        }
        else
        {
            // Sends every pending receipt, not just this SKU's, and OnTimeout refreshes the
            // buttons when the post reports false.
            NetworkTask.PostPacket(GetSendInAppBilling(), OnTimeout);
        }
        // Reached only on the native-store paths, since the CHL, CH and CHT cases have already
        // returned.
        PlayerPrefs.SetString("CheckToUpdatePoint", "true");
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Copies m_Iabs into two parallel arrays, so index i of pJson matches index i of pSignature;
    /// an empty list gives empty arrays.
    /// </summary>
    public static C2M_InAppBilling GetSendInAppBilling()
    {
        C2M_InAppBilling pPacket = new C2M_InAppBilling();
        pPacket.pJson = new string[m_Iabs.Count];
        pPacket.pSignature = new string[m_Iabs.Count];
        for (int i = 0; i < m_Iabs.Count; ++i)
        {
            pPacket.pJson[i] = m_Iabs[i].pJson;
            pPacket.pSignature[i] = m_Iabs[i].pSignature;
        }
        return pPacket;
    }

    public void BSGameBilling(string iabSku)
    {
        NetworkTask.PostPacket(new C2M_BSGameBilling()
        {
            iabSku = iabSku
        });
    }

    /// <summary>
    /// Finds the store entry for the SKU and starts the payment SDK that matches the channel;
    /// channels not listed do nothing, and an unknown SKU shows alert 1284.
    /// </summary>
    public void TalkToBSGameSDK(string iabSku, string out_trade_no)
    {
        _IAB_ iab = _GAMEDATA_<string, _IAB_>.GetData(iabSku);
        if (iab != null)
        {
            switch (GData.GetChannels())
            {
                case GameMainObject.Channels.BILIBILI:
                case GameMainObject.Channels.SHAREJOY:
                    BSGameSdk.pay(Convert.ToInt32(TitleTask.m_pAccount), GData.PlayerParams.m_BSGameName, GData.PlayerParams.m_SelfData.pName, GData.PlayerParams.m_ServerId, iab.nPrice, iab.nPoint, out_trade_no, iab.pName, iab.pSku, TitleTask.m_uSid.ToString());
                    break;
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
                    // Passes this object's name with "UCBillingCallback" so the result comes back
                    // to that method; the last argument joins sid, SKU and channel name with
                    // commas, e.g. "123,sku01,UC".
                    Native.UCBilling(name, "UCBillingCallback", iab.nPrice.ToString(), _STRINGDATA_.GetString(184), iab.nPoint.ToString(), out_trade_no, iab.pName, TitleTask.m_uSid + "," + iab.pSku + "," + GData.GetChannels());
                    break;
            }
        }
        else
        {
            AlertWnd.Create(GData.m_MainPanel.transform, new Vector3(0f, 0f, -1500f), _STRINGDATA_.GetString(1284), null, false);
        }
    }

    /// <summary>
    /// The literal "failed" counts as failure and any other value as success; each alert shows only
    /// when its text is non-empty.
    /// </summary>
    public void UCBillingCallback(string tradeNo)
    {
        if (tradeNo == "failed")
        {
            if (_STRINGDATA_.GetString(1284) != string.Empty)
            {
                AlertWnd.Create(GData.m_MainPanel.transform, new Vector3(0f, 0f, -1500f), _STRINGDATA_.GetString(1284), null, false);
            }
        }
        else
        {
            if (_STRINGDATA_.GetString(1285) != string.Empty)
            {
                // Posted only when string 1285 is non-empty, since the check wraps both the packet
                // and the alert.
                NetworkTask.PostPacket(new C2M_BSGameCheckConnect());
                AlertWnd.Create(GData.m_MainPanel.transform, new Vector3(0f, 0f, -1500f), _STRINGDATA_.GetString(1285), null, false);
            }
        }
    }

    void OnTimeout(bool bState, object param)
    {
        if (bState)
        {
        }
        else
        {
            // A false state makes the buttons re-read m_Iabs.
            UpdatePurchaseState();
        }
    }

    public void UpdatePurchaseState()
    {
        // Skips destroyed buttons; each remaining button gets true when no receipt for its SKU is
        // pending.
        foreach (BuyPointBtn btn in m_DragMenuBtns)
        {
            if (btn == null)
                continue;

            InAppBilling pToSend = m_Iabs.Find(x => x.pProduct == btn.m_IabData.pSku);
            btn.UpdateBtnPurchaseState(pToSend == null);
        }
    }

    public void ObjShow(bool bShow, bool bChangeTitle = true)
    {
        if (bShow)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            // Runs on every show, so inventory is queried again even after the one-time build.
            Init();

            if (bChangeTitle)
            {
                MainScreen.self.ChangeTitleAndBg(7104u, "mainscreen_title_tan");
            }
        }
        else if (gameObject.activeSelf)
        {
            // Hiding only deactivates the object; the built buttons and m_bInit are kept.
            gameObject.SetActive(false);
        }
    }

    void OpenVIPHelpWnd(GameObject go)
    {
        // Creates the singleton help window, parents it to the main panel at z -1500, then shows
        // and fills it before playing the open animation.
        GeneralWnd<VIPHelpWnd>.Create("VIPHelpWnd", "ResGUI/BuyPointWnd/");
        GeneralWnd<VIPHelpWnd>.m_Self.transform.parent = GData.m_MainPanel.transform;
        GeneralWnd<VIPHelpWnd>.m_Self.transform.localPosition = new Vector3(0f, 0f, -1500f);
        GeneralWnd<VIPHelpWnd>.m_Self.gameObject.SetActive(true);
        GeneralWnd<VIPHelpWnd>.m_Self.Init();
        GeneralWnd<VIPHelpWnd>.m_Self.UpdatePage();
        GeneralWnd<VIPHelpWnd>.m_Self.PlayAnim(true);
    }

    void OpenPointCheckWnd(GameObject go)
    {
        // Reuses the rule popup, parented to this window, and fills its text from format string
        // 1289 with paid and free point counts.
        GeneralWnd<GuildMoneyTreeRuleObj>.Create("RuleObj", "ResGUI/CommonWnd/");
        GeneralWnd<GuildMoneyTreeRuleObj>.m_Self.transform.parent = transform;
        GeneralWnd<GuildMoneyTreeRuleObj>.m_Self.transform.localPosition = new Vector3(0f, 0f, -100f);
        GeneralWnd<GuildMoneyTreeRuleObj>.m_Self.gameObject.SetActive(true);
        GeneralWnd<GuildMoneyTreeRuleObj>.m_Self.m_Title.text = _STRINGDATA_.GetString(1288);
        GeneralWnd<GuildMoneyTreeRuleObj>.m_Self.m_Content.text = string.Format( _STRINGDATA_.GetString( 1289 ),
            GData.PlayerParams.m_SelfData.nPoints, GData.PlayerParams.m_SelfData.nFreePoints);
        GeneralWnd<GuildMoneyTreeRuleObj>.m_Self.PlayAnim(true);
    }

    void OpenBuyPointLawWnd(GameObject go)
    {
        GeneralWnd<BuyPointLawWnd>.Create("BuyPointLawWnd", "ResGUI/BuyPointWnd/");
        GeneralWnd<BuyPointLawWnd>.m_Self.transform.parent = GData.m_MainPanel.transform;
        GeneralWnd<BuyPointLawWnd>.m_Self.transform.localPosition = new Vector3(0f, 0f, -1500f);
        GeneralWnd<BuyPointLawWnd>.m_Self.gameObject.SetActive(true);
        // The law window is given a URL built from the front-start base plus buypointlaws.txt
        // before Init runs.
        GeneralWnd<BuyPointLawWnd>.m_Self.m_Url = WWWResLoader.WWW_FRONTSTART_URL + "buypointlaws.txt";
        GeneralWnd<BuyPointLawWnd>.m_Self.Init();
        GeneralWnd<BuyPointLawWnd>.m_Self.PlayAnim(true);
    }

    void OpenPheckNoahWnd( GameObject go )
    {
        // Asks for confirmation, with OpenBannerWall passed as the callback.
        AlertYesNo.Create(MainScreen.self.transform, new Vector3(0f, 0f, -1500f), _STRINGDATA_.GetString(2015), null, OpenBannerWall, _STRINGDATA_.GetString( 2017 ), _STRINGDATA_.GetString( 2016 ), false );
    }

    public void OpenBannerWall()
    {
    }
}
