/*
 * Shows a panel for restoring AP with three AP items, indexed 0 to 2 in the same order across
 * m_ApItemXID, m_ShopDatas, m_ClickDo, m_BuyBtns and m_ApIcons. Create loads the prefab, parents
 * it, records it in m_Self and calls Init, which fills the shop data, icons, counts and button
 * handlers. A buy button stores its index in m_nIndex and opens a confirm dialog, which calls
 * BuyShopItem. BuyShopItem posts a purchase packet for one unit, and a successful reply refreshes
 * the owned counts.
 */
using UnityEngine;


//恢复AP面板
public class RecoverApWnd : MonoBehaviour 
{
	/// <summary>
	/// Holds the panel from the most recent Create call, so it can be reached statically.
	/// </summary>
	public static RecoverApWnd m_Self;

    public TweenPosition    m_Tween;                //布局动画
    public UISprite[]       m_ApIcons;              //AP道具图标
    /* ==================================说明===================================
     * 索引说明: 1: 和风面包(10AP)   2: 黄金面包(50AP)   3: 回忆面包(全回)
    /--------------------------------------------------------------------------------*/ 
    public uint[]           m_ApItemXID = new uint[3]{ 101, 102 ,103};                 //AP道具ID
    public GameObject[]     m_BuyBtns;             //购买按钮

    /// <summary>
    /// Filled in Init from the shop table, using the item IDs above as the lookup keys.
    /// </summary>
    public FY.GameData._SHOPDATA_[] m_ShopDatas;       //商品数据
    public UIEventListener.VoidDelegate[] m_ClickDo;  
    public UILabel  m_Ap10Num;            //1级AP道具数量文本
    public UILabel  m_Ap50Num;            //2级AP道具数量文本
    public UILabel  m_Ap999Num;           //3级AP道具数量文本
    public GameObject m_BackClick;        //遮罩
    public GameObject m_FriendBtn;        //好友按钮
    /// <summary>
    /// Set only by the three Recover handlers to 0, 1 or 2, and read by both the confirm step and
    /// the purchase step.
    /// </summary>
    private int     m_nIndex;             //当前选择的AP道具索引

    //=========================================================================//
    void Start()
    {
        //好友按钮
        UIEventListener.Get(m_FriendBtn.gameObject).onClick += OpenFriendWnd;
    }
    //-------------------------------------------------------------------------//
    public static RecoverApWnd Create(Transform Parent, Vector3 Pos)
    {
        // Loads the panel prefab from the shop GUI folder and takes its RecoverApWnd component.
        RecoverApWnd ApWnd = GData.dataLoadManager.LoadObject("RecoverApWnd", "ResGUI/ShopWnd/").GetComponent<RecoverApWnd>();
        //类赋值
        ApWnd.transform.parent      = Parent;
        ApWnd.transform.localPosition = Pos;
        NGUITools.SetActive(ApWnd.gameObject, true);
        // Set before Init runs, so any code reached during Init can already use m_Self.
        m_Self          = ApWnd;
        //方法调用
        ApWnd.Init();

        return ApWnd;
    }
    //-------------------------------------------------------------------------//
    //回调函数
    void UpdateApItemNum(bool bState, object param)
    {
        // Network reply handler for the purchase, which refreshes the displayed counts only when
        // bState is true.
        if (bState)
        {
            UpdateApItemNum();
        }
    }
    //-------------------------------------------------------------------------//
    //刷新AP道具数量
    void UpdateApItemNum()
    {
        // Each label shows the owned count with an "X" prefix, so an owned count of 3 displays as
        // "X3".
        m_Ap10Num.text = "X" + GData.PlayerParams.GetItemNum(m_ApItemXID[0]);
        m_Ap50Num.text = "X" + GData.PlayerParams.GetItemNum(m_ApItemXID[1]);
        m_Ap999Num.text = "X" + GData.PlayerParams.GetItemNum(m_ApItemXID[2]);
    }
    //-------------------------------------------------------------------------//
    //初始化
    public void Init()
    {
        // The delegate order matches m_ApItemXID, so button 0 buys the 10-AP item, button 1 the
        // 50-AP item and button 2 the full-restore item.
        m_ClickDo = new UIEventListener.VoidDelegate[3]{Recover10AP, Recover50AP, Recover999AP};

        m_ShopDatas = new FY.GameData._SHOPDATA_[3];

        for (int i = 0; i < 3; ++i)
        {
            // Uses the item ID as the shop-data key, so each AP item must have a shop entry under
            // the same ID.
            FY.GameData._SHOPDATA_ _ShopData = FY.GameData._GAMEDATA_<uint, FY.GameData._SHOPDATA_>.GetData(m_ApItemXID[i]);
            m_ShopDatas[i] = _ShopData;
            m_ApIcons[i].LoadAndSetIconEx(_ShopData.pIcon, "item_icon", "ResDATA/ICON/");
            //购买按钮响应
            UIEventListener.Get(m_BuyBtns[i]).onClick  = m_ClickDo[i];
        }
        UpdateApItemNum();

        // The friend button is shown only when the player has at least one friend they can push
        // to.
        if ( GData.PlayerParams.GetFriendCanPushCount() > 0 )
        {
            m_FriendBtn.SetActive(true);
        }
        else
        {
            m_FriendBtn.SetActive(false);
        }
    }
    //-------------------------------------------------------------------------//
    //恢复10AP
    public void Recover10AP(GameObject Obj)
    {
        // Each Recover handler only records its index and then shares the single confirm path
        // below.
        m_nIndex = 0;
        IsBuyShopItem();
    }
    //-------------------------------------------------------------------------//
    //恢复50AP
    public void Recover50AP(GameObject Obj)
    {
        m_nIndex = 1;
        IsBuyShopItem();
    }
    //-------------------------------------------------------------------------//
    //恢复999AP
    public void Recover999AP(GameObject Obj)
    {
        m_nIndex = 2;
        IsBuyShopItem();
    }
    //-------------------------------------------------------------------------//
    //购买检测
    void IsBuyShopItem()
    {
        // Guards the array reads below, because m_nIndex is used to index three-element arrays.
        if (m_nIndex > 2 || m_nIndex < 0)
        {
            return;
        }

        string strInfo = string.Empty;
        // If the player already owns the item, the prompt is built from the item name alone. If
        // not, it is built from the price and a quantity of 1.
        if (GData.PlayerParams.GetItemNum(m_ApItemXID[m_nIndex]) > 0)
        {
            strInfo = string.Format(FY.GameData._GAMEDATA_<uint, FY.GameData._STRINGDATA_>.GetData(1225).pString, m_ShopDatas[m_nIndex].pName);
        }
        else
        {
            // JP and JPT players see the currency text before the price and the item name before
            // the quantity. Other countries see the reverse order.
            if ((GData.GetCountry() == GameMainObject.Country.JP) || (GData.GetCountry() == GameMainObject.Country.JPT))
            {
                strInfo = string.Format(FY.GameData._STRINGDATA_.GetString(4923),
                                          FY.GameData._STRINGDATA_.GetString(102) + m_ShopDatas[m_nIndex].uPrice.ToString(),
                                          m_ShopDatas[m_nIndex].pName + "1" + FY.GameData._STRINGDATA_.GetString(4905));
            }
            else
            {
                strInfo = string.Format(FY.GameData._STRINGDATA_.GetString(4923),
                                          m_ShopDatas[m_nIndex].uPrice.ToString() + FY.GameData._STRINGDATA_.GetString(102),
                                          "1" + FY.GameData._STRINGDATA_.GetString(4905) + m_ShopDatas[m_nIndex].pName);
            }
           
        }
        // Either prompt confirms into BuyShopItem and passes no handler for cancel.
        AlertYesNo.Create( GData.m_MainPanel.transform, new Vector3(0,0,-1500),
                           strInfo, BuyShopItem, null, FY.GameData._GAMEDATA_<uint, FY.GameData._STRINGDATA_>.GetData(46).pString, FY.GameData._GAMEDATA_<uint, FY.GameData._STRINGDATA_>.GetData(47).pString, true );
    }
    //-------------------------------------------------------------------------//
    //入口
    void BuyShopItem()
    {
        if (m_nIndex > 2 || m_nIndex < 0 )
        {
            return;
        }

        TELRELIN.Network.Protocols.GameClient.GameServer.C2M_BuyShopItem   _BuyItem    = new TELRELIN.Network.Protocols.GameClient.GameServer.C2M_BuyShopItem();
        _BuyItem.cCurrency  = 1;    // 1为银币
        _BuyItem.uCount     = 1;    // 购买道具数量
        _BuyItem.uShopID    = m_ApItemXID[m_nIndex]; // 购买道具ID

        // Posts the request with UpdateApItemNum as its reply handler, so the counts shown on the
        // labels change only after the server answers.
        FY.NetworkTasks.NetworkTask.PostPacket(_BuyItem, UpdateApItemNum);
    }

    private void OpenFriendWnd(GameObject go)
    {
        // Hides this panel and registers the AP-to-friend step with the back-key stack, so that
        // Back returns here, then opens the friend menu.
        m_Tween.Play(false);
        MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.RECOVER_AP_WND, BackKeys.BackBtnType.FRIEND_WND);
        MainScreen.self.OpenFindFriendWnd(FriendWnd.WndType.FRIEND_MENU);
    }
}
