/*
 * Builds and drives one row of a shop list. Create loads the ShopObj prefab under a parent and
 * fills the row's labels, icon and currency marker through SetData. It also stores the callback
 * and currency that the row needs later, and Start then wires the buy button and picks its sprites
 * by country. A buy click runs IsBuyShopItem, which checks the player's balance for the row's
 * currency. It then either shows a yes/no dialog whose confirm callback posts one of three buy
 * packets, or hands the row to the quantity-selection callback.
 */
using UnityEngine;
using FY;
using FY.GameData;
using TELRELIN.Network.Protocols.GameClient.GameServer;

public class ShopObj : MonoBehaviour
{
    public UILabel m_ItemName;
    public UILabel m_ItemComment;
    public UILabel m_Price;
    public UILabel m_Charm;
    public UILabel m_PvPPoint;
    public UILabel m_PvEPoint;
    public GameObject m_BuyBtn;
    public GameObject m_New;
    public GameObject[] m_Currency;
    public UISprite m_Icon;
    public UISprite m_CurrencyPic;
    public UIImageButton m_BuyPic;
    /// <summary>
    /// Callback for rows that don't go to a confirmation dialog; it receives the row's data,
    /// currency and index so the caller can open its own quantity window.
    /// </summary>
    public delegate void OpenSelectNumWnd(_SHOPDATA_ ShopData, _SHOPDATA_.Currency CurrencyType, uint uIndex);
    public OpenSelectNumWnd m_OpenSelectNumWnd;
    /// <summary>
    /// Assigned by Create after SetData has run; IsBuyShopItem reads it to choose the balance
    /// check, the prompt and the packet.
    /// </summary>
    _SHOPDATA_.Currency m_CurrencyType;
    _SHOPDATA_ m_ShopData;
    /// <summary>
    /// Position of the row in its list; for POINTPACK rows it also selects which bit of the shop
    /// flag word SetData tests.
    /// </summary>
    public uint m_Index;
    /// <summary>
    /// Unity runs Start after Create has returned, so the click handler and the sprite choice are
    /// applied after SetData. The onClick assignment replaces any earlier handler instead of adding
    /// one. FY/TW/TWT and JP/JPT get the same sprite set, and countries that aren't listed keep the
    /// sprites from the prefab.
    /// </summary>
    void Start()
    {
        UIEventListener.Get(this.m_BuyBtn).onClick = IsBuyShopItem;
        switch (GData.GetCountry())
        {
            case GameMainObject.Country.FY:
            case GameMainObject.Country.TW:
            case GameMainObject.Country.TWT:
                this.m_BuyPic.target.SetIconEx("buybtn", "ui06", "ResDATA/ATLAS/", true);
                this.m_BuyPic.normalSprite = "buybtn";
                this.m_BuyPic.hoverSprite = "buybtn";
                this.m_BuyPic.pressedSprite = "buybtn_shine";
                break;
            case GameMainObject.Country.CH:
            case GameMainObject.Country.CHT:
            case GameMainObject.Country.CHL:
                this.m_BuyPic.target.SetIconEx("buy_ch", "uiWordForCH", "ResDATA/ATLAS/", true);
                this.m_BuyPic.normalSprite = "buy_ch";
                this.m_BuyPic.hoverSprite = "buy_ch";
                this.m_BuyPic.pressedSprite = "Buying_ch";
                break;
            case GameMainObject.Country.JP:
            case GameMainObject.Country.JPT:
                this.m_BuyPic.target.SetIconEx("buybtn", "ui06", "ResDATA/ATLAS/", true);
                this.m_BuyPic.normalSprite = "buybtn";
                this.m_BuyPic.hoverSprite = "buybtn";
                this.m_BuyPic.pressedSprite = "buybtn_shine";
                break;
        }
    }
    /// <summary>
    /// uIndex defaults to 0, which for a POINTPACK row means the lowest flag bit is tested.
    /// </summary>
    public static ShopObj Create(Transform Parent, _SHOPDATA_ ShopData, OpenSelectNumWnd OpenSelectNumWnd, _SHOPDATA_.Currency CurrencyType, uint uIndex = 0)
    {
        ShopObj NewObj = GData.dataLoadManager.LoadObject("ShopObj", "ResGUI/ShopWnd/").GetComponent<ShopObj>();//加载预制层
        NewObj.transform.parent = Parent;//父层赋值
        NewObj.transform.localPosition = new Vector3(0, 0, 0);//坐标赋值
        NGUITools.SetActive(NewObj.gameObject, true);//显示
        // SetData takes the currency as an argument, so it doesn't depend on m_CurrencyType, which
        // is only assigned two lines further down.
        NewObj.SetData(ShopData, CurrencyType, uIndex);
        NewObj.m_OpenSelectNumWnd = OpenSelectNumWnd;
        NewObj.m_CurrencyType = CurrencyType;
        return NewObj;
    }
    /// <summary>
    /// All four price labels receive the same uPrice; only the currency marker enabled below tells
    /// which currency that number is in.
    /// </summary>
    void SetData(_SHOPDATA_ ShopData, _SHOPDATA_.Currency CurrencyType, uint uIndex = 0)
    {
        m_Index = uIndex;
        m_ShopData = ShopData;
        m_ItemName.text = m_ShopData.pName;
        m_ItemComment.text = m_ShopData.pComment;
        m_Price.text = m_ShopData.uPrice.ToString();
        m_Charm.text = m_ShopData.uPrice.ToString();
        m_PvPPoint.text = m_ShopData.uPrice.ToString();
        m_PvEPoint.text = m_ShopData.uPrice.ToString();
        m_Icon.LoadAndSetIconEx(m_ShopData.pIcon, "item_icon", "ResDATA/ICON/", true, false);
        // Every marker is turned off first, so at most one is left on, and none for a currency the
        // switch doesn't list. The switch indexes m_Currency from 0 to 3, so the array needs at
        // least four entries.
        foreach (GameObject obj in this.m_Currency)
        {
            NGUITools.SetActive(obj, false);
        }
        switch (m_ShopData.Page)
        {
            case _SHOPDATA_.PageType.MALL:
                this.gameObject.name = "00-New";
                break;
            default:
                this.gameObject.name = "99-Obj";
                break;
        }
        switch (CurrencyType)
        {
            case _SHOPDATA_.Currency.POINT:
            case _SHOPDATA_.Currency.POINTPACK:
                NGUITools.SetActive(this.m_Currency[0], true);
                // In JP and JPT the currency picture is hidden, while the POINT marker itself
                // stays on.
                if (GData.GetCountry() == GameMainObject.Country.JP || GData.GetCountry() == GameMainObject.Country.JPT)
                {
                    this.m_CurrencyPic.gameObject.SetActive(false);
                }
                break;
            case _SHOPDATA_.Currency.CHARM:
                NGUITools.SetActive(this.m_Currency[1], true);
                break;
            case _SHOPDATA_.Currency.PvPPOINT:
                NGUITools.SetActive(this.m_Currency[2], true);
                break;
            case _SHOPDATA_.Currency.PvEPOINT:
                NGUITools.SetActive(this.m_Currency[3], true);
                break;
        }
        // Pack index n tests bit 1 << n of lGetFlag; for example uIndex 2 tests 0x4, and if that
        // bit is set the buy button object is hidden. Indexes above 4 never hide it.
        if (CurrencyType == _SHOPDATA_.Currency.POINTPACK)
        {
            switch (uIndex)
            {
                case 0: if ((GData.PlayerParams.m_DBShopFlag.lGetFlag & 0x00000001) != 0) { this.m_BuyPic.gameObject.SetActive(false); } break;
                case 1: if ((GData.PlayerParams.m_DBShopFlag.lGetFlag & 0x00000002) != 0) { this.m_BuyPic.gameObject.SetActive(false); } break;
                case 2: if ((GData.PlayerParams.m_DBShopFlag.lGetFlag & 0x00000004) != 0) { this.m_BuyPic.gameObject.SetActive(false); } break;
                case 3: if ((GData.PlayerParams.m_DBShopFlag.lGetFlag & 0x00000008) != 0) { this.m_BuyPic.gameObject.SetActive(false); } break;
                case 4: if ((GData.PlayerParams.m_DBShopFlag.lGetFlag & 0x00000010) != 0) { this.m_BuyPic.gameObject.SetActive(false); } break;
            }
        }
        // MALL rows show the m_New badge; other pages hide it, so a reused prefab state can't leak
        // through.
        if (m_ShopData.Page == _SHOPDATA_.PageType.MALL)
        {
            m_New.SetActive(true);
        }
        else
        {
            m_New.SetActive(false);
        }
    }
    /// <summary>
    /// Each currency is checked against its own balance first. If uPrice is larger, a note is sent
    /// and the method returns, so a price equal to the balance passes.
    /// </summary>
    void IsBuyShopItem(GameObject Obj)
    {
        if (m_CurrencyType == _SHOPDATA_.Currency.POINT || m_CurrencyType == _SHOPDATA_.Currency.POINTPACK)
        {
            if (m_ShopData.uPrice > GData.PlayerParams.GetPoints())
            {
                MainScreen.SendNote(1216);
                return;
            }
        }

        if (m_CurrencyType == _SHOPDATA_.Currency.CHARM)
        {
            if (m_ShopData.uPrice > GData.PlayerParams.m_SelfData.nCharms)
            {
                MainScreen.SendNote(3601u);
                return;
            }
        }
        if (m_CurrencyType == _SHOPDATA_.Currency.PvPPOINT)
        {
            if (m_ShopData.uPrice > GData.PlayerParams.m_MyPvPBattleData.iPvPPoint)
            {
                MainScreen.SendNote(8229u);
                return;
            }
        }
        if (m_CurrencyType == _SHOPDATA_.Currency.PvEPOINT)
        {
            if (m_ShopData.uPrice > GData.PlayerParams.m_MyPvEBattleData.iPvEPoint)
            {
                MainScreen.SendNote(8229u);
                return;
            }
        }
        // Only POINT items whose Effect isn't VIEW are confirmed and bought directly. Ids 201 and
        // 211 add the current limit and the bought-so-far count over nNumLimit to the prompt.
        if (m_CurrencyType == _SHOPDATA_.Currency.POINT && m_ShopData.Effect != _SHOPDATA_.EffectType.VIEW)
        {
            if (m_ShopData.id == 201)  //加英雄格子	201
            {
                AlertYesNo.Create(GData.m_MainPanel.transform, new Vector3(0f, 0f, -1500f),
                string.Format(GData.GetSting(4923),
                    m_ShopData.uPrice + GData.GetSting(102), m_ShopData.pName)
                    + "\n" + GData.GetSting(1229) + GData.PlayerParams.GetHeroLimit()
                    + "\n" + GData.GetSting(1230) + GData.PlayerParams.GetShopItemAddHeroLimit() + "/" + m_ShopData.nNumLimit,
                this.BuyShopItem,
                null,
                GData.GetSting(46),
                GData.GetSting(47));
            }
            else if (m_ShopData.id == 211) //增加背包格子	211
            {
                AlertYesNo.Create(GData.m_MainPanel.transform, new Vector3(0f, 0f, -1500f),
                string.Format(GData.GetSting(4923),
                    m_ShopData.uPrice + GData.GetSting(102), m_ShopData.pName)
                    + "\n" + GData.GetSting(1229) + GData.PlayerParams.GetItemLimit()
                    + "\n" + GData.GetSting(1230) + GData.PlayerParams.GetShopItemAddItemLimit() + "/" + m_ShopData.nNumLimit,
                this.BuyShopItem,
                null,
                GData.GetSting(46),
                GData.GetSting(47));
            }
            else
            {
                // For any other POINT item, the second format argument is the string "1" joined
                // with the item name, so the prompt always shows a quantity of one.
                AlertYesNo.Create(GData.m_MainPanel.transform, new Vector3(0f, 0f, -1500f),
                string.Format(GData.GetSting(4923),
                    m_ShopData.uPrice + GData.GetSting(102),
                    "1" + GData.GetSting(4905) + m_ShopData.pName),
            this.BuyShopItem,
            null,
            GData.GetSting(46),
            GData.GetSting(47));
            }
        }
        else
        {
            // PvP and PvE items use the same prompt format, but each has its own currency string
            // and its own buy method.
            if (m_CurrencyType == _SHOPDATA_.Currency.PvPPOINT && m_ShopData.Effect != _SHOPDATA_.EffectType.VIEW)
            {
                AlertYesNo.Create(GData.m_MainPanel.transform, new Vector3(0f, 0f, -1500f),
                string.Format(GData.GetSting(4923),
                    m_ShopData.uPrice + GData.GetSting(8228),
                    "1" + GData.GetSting(4905) + m_ShopData.pName),
            this.BuyPvPShopItem,
            null,
            GData.GetSting(46),
            GData.GetSting(47));
            }
            else
            {
                if (m_CurrencyType == _SHOPDATA_.Currency.PvEPOINT && m_ShopData.Effect != _SHOPDATA_.EffectType.VIEW)
                {
                    AlertYesNo.Create(GData.m_MainPanel.transform, new Vector3(0f, 0f, -1500f),
                    string.Format(GData.GetSting(4923),
                        m_ShopData.uPrice + GData.GetSting(8317),
                        "1" + GData.GetSting(4905) + m_ShopData.pName),
                this.BuyPvEShopItem,
                null,
                GData.GetSting(46),
                GData.GetSting(47));
                }
                else
                {
                    // Reached for POINTPACK and CHARM rows and for any row whose Effect is VIEW;
                    // the quantity choice is left to the callback passed to Create.
                    m_OpenSelectNumWnd(m_ShopData, m_CurrencyType, m_Index);
                }
            }          
        }
    }
    void BuyShopItem()
    {
        // Always requests one unit with cCurrency 1; only POINT rows reach this method through the
        // confirmation dialog.
        FY.NetworkTasks.NetworkTask.PostPacket(new C2M_BuyShopItem() { uShopID = m_ShopData.id, uCount = 1, cCurrency = 1 });
    }
    void BuyPvPShopItem()
    {
        // The shop id is cast to int for this packet, and the player's current PvP battle data is
        // sent along with the request.
        FY.NetworkTasks.NetworkTask.PostPacket(new C2M_BuyPvPArticle() { iArticleID = (int)m_ShopData.id, iCount = 1, playerPvPData = GData.PlayerParams.m_MyPvPBattleData });
    }
    void BuyPvEShopItem()
    {
        // Same request shape as the PvP purchase, without the battle data.
        FY.NetworkTasks.NetworkTask.PostPacket(new C2M_BuyPvEArticle() { iArticleID = (int)m_ShopData.id, iCount = 1 });
    }
}
