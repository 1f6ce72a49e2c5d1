/*
 * Shows a popup for buying a chosen quantity of one shop item, paid in the currency given to
 * SetData. SetData must run first. It registers the back-key step, resets the quantity to 1,
 * limits the slider's step count and fills either the equipment panel or the item panel. The
 * quantity is held in m_nBuyNum and changed by the slider, plus and minus buttons, and stays
 * between 1 and the slider's number of steps. The buy button checks the player's balance for that
 * currency, then shows a confirm dialog. Confirming posts one of three purchase packets, chosen by
 * currency.
 */
using UnityEngine;

//滑动条购买面板
public class SelectNumWnd : MonoBehaviour 
{
    public TweenPosition    m_Tween;            //弹出窗口的动画
    /// <summary>
    /// Its numberOfSteps is the highest quantity that can be bought, and its value maps from 0 to 1
    /// onto a count from 1 to that limit.
    /// </summary>
    public UISlider         m_Slider;           
    public UILabel          m_SellNumLabel;
    public UILabel          m_ItemName;
    public UILabel          m_Comment;
    public UILabel          m_PriceSingle;
    public UILabel          m_PriceTotle;
    public UILabel          m_EquipTitle;
    public UISprite         m_Icon;

    public UISprite         m_HeroEquipType;
    /// <summary>
    /// Stays null until SetData runs, and the quantity handlers return early while it is null.
    /// </summary>
    public FY.GameData._SHOPDATA_   m_ShopData;

    public GameObject       m_BuyBtn;
    public GameObject       m_PlusBtn;
    public GameObject       m_MinusBtn;
    public GameObject       m_Background_Clicker;

    public GameObject[]     m_EquipDetail;
    public GameObject[]     m_itemDetail;
    public GameObject       m_SelectNumberObj;

    public Transform[]      m_HeroEquipStatusArea;
    public UIGrid[]         m_HeroEquipStatusAreaGrid;


    /// <summary>
    /// Chooses the back-key parent, the balance checked and the purchase packet sent, and is cast
    /// to a byte for the generic purchase packet.
    /// </summary>
    FY.GameData._SHOPDATA_.Currency  m_CurrencyType;
    public uint m_Index;		          // 仅限每日商店用的
    /// <summary>
    /// The quantity to buy, kept between 1 and m_Slider.numberOfSteps by the handlers below.
    /// </summary>
    private int m_nBuyNum;

    //=========================================================================//
    void Start()
    {
        // Uses plain assignment, so each button has only this handler for onClick.
        UIEventListener.Get(m_BuyBtn).onClick           = IsBuyShopItem;
        UIEventListener.Get(m_PlusBtn).onClick          = PlusNum;
        UIEventListener.Get(m_MinusBtn).onClick         = MinusNum;
        UIEventListener.Get(m_Background_Clicker).onClick = CloseWnd;
    }
    //-------------------------------------------------------------------------//
    public void   SetData(FY.GameData._SHOPDATA_ ShopData, FY.GameData._SHOPDATA_.Currency CurrencyType, uint uIndex = 0)
    {
        // Registered first, so Back from this popup returns to the shop that matches the currency.
        // Currencies with no case register nothing.
        SetBackKey(CurrencyType);

        m_Index = uIndex;
        // Resets the slider to its start position, which OnSliderChange maps to a quantity of 1.
        m_Slider.sliderValue    = 0.0f;
		    //如果购买数超过99，或者数量限制为0，则限单99个
		    m_Slider.numberOfSteps  = ShopData.nNumLimit >= 99 ? 99 : (ShopData.nNumLimit == 0 ? 99 : ShopData.nNumLimit);
        m_ShopData              = ShopData;     //商品信息
        m_Icon.LoadAndSetIconEx(ShopData.pIcon, "item_icon", "ResDATA/ICON/");
        m_ItemName.text         = ShopData.pName;
        m_PriceSingle.text      = ShopData.uPrice.ToString();
        // The count and the total price are set here directly rather than through the slider, so
        // the labels are correct even before any slider event fires.
        m_nBuyNum               = 1;
        m_SellNumLabel.text     = m_nBuyNum.ToString();
        m_PriceTotle.text       = ( ShopData.uPrice * m_nBuyNum ).ToString();     //计算总价格
        m_CurrencyType          = CurrencyType;

        // For FORTUNE_SPEND the quantity controls are hidden, so the purchase uses the count of 1
        // set above.
        if (CurrencyType == FY.GameData._SHOPDATA_.Currency.FORTUNE_SPEND)
        {
            m_SelectNumberObj.SetActive(false);
        }
        else
        {
            m_SelectNumberObj.SetActive(true);
        }

        // 战魂装备的额外判断
        if (m_ShopData.Effect == FY.GameData._SHOPDATA_.EffectType.SOUL &&
            FY.GameData._GAMEDATA_<uint, FY.GameData._ITEMDATA_>.GetData((uint)m_ShopData.nEffectAdd).cType
            == (int)FY.GameData._ITEMDATA_._TYPE.EQUIP)
        {
            // Reached when the item is a SOUL shop effect whose granted item, nEffectAdd, is
            // equipment. In that case the equipment panels replace the item panels.
            for (int i = 0; i < m_EquipDetail.Length; i++)
            {
                m_EquipDetail[i].SetActive(true);
            }
            for (int i = 0; i < m_itemDetail.Length; i++)
            {
                m_itemDetail[i].SetActive(false);
            }
            // Two-step lookup: nEffectAdd gives the item, and that item's nSPVal gives the
            // equipment record whose stats are shown.
            FY.GameData._ITEMDATA_ _Item = FY.GameData._GAMEDATA_<uint, FY.GameData._ITEMDATA_>.GetData((uint)m_ShopData.nEffectAdd);
            FY.GameData._EQUIPDATA_ _Equip = FY.GameData._GAMEDATA_<uint, FY.GameData._EQUIPDATA_>.GetData((uint)_Item.nSPVal);

            // Only weapon and armour types set a title. For any other type the title keeps its
            // previous text.
            switch (_Equip.cType)
            {
                case (int)FY.GameData._EQUIPDATA_._TYPE.WEAPON:
                    m_EquipTitle.text = FY.GameData._STRINGDATA_.GetString(1241);
                    break;
                case (int)FY.GameData._EQUIPDATA_._TYPE.AMOUR:
                    m_EquipTitle.text = FY.GameData._STRINGDATA_.GetString(1274);
                    break;
                default:
                    break;
            }
            // Picks the R, G or B job icon by the equipment's attribute. An attribute outside the
            // three cases leaves the icon as it was.
            switch (_Equip.cAttrib)
            {
                case (int)FY.GameData._GAME_DEFINE_UNITFIGHT_CHAR_ATTR_.CHAR_ATTR_MARTIAL:
                    m_HeroEquipType.SetIconEx("jobicon_R", "ui_common01", "ResDATA/ATLAS/");
                    break;
                case (int)FY.GameData._GAME_DEFINE_UNITFIGHT_CHAR_ATTR_.CHAR_ATTR_AGILE:
                    m_HeroEquipType.SetIconEx("jobicon_G", "ui_common01", "ResDATA/ATLAS/");
                    break;
                case (int)FY.GameData._GAME_DEFINE_UNITFIGHT_CHAR_ATTR_.CHAR_ATTR_INTELLI:
                    m_HeroEquipType.SetIconEx("jobicon_B", "ui_common01", "ResDATA/ATLAS/");
                    break;
                default:
                    break;
            }

            // Status areas 0 to 3 show the ATK, DEF, HP and CRIT caps, in that order, as one light
            // per point. Any area past index 3 is only repositioned.
            for (int i = 0; i < m_HeroEquipStatusArea.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        for (int x = 0; x < m_HeroEquipStatusArea[i].gameObject.transform.childCount; x++)
                        {
                            // Unity destroys these objects at the end of the frame, so childCount
                            // does not shrink while this loop runs.
                            DestroyObject(m_HeroEquipStatusArea[i].gameObject.transform.GetChild(x).gameObject);
                        }
                        // Detaching removes the pending-destroy children right away, so the grid
                        // lays out only the lights created next.
                        m_HeroEquipStatusArea[i].gameObject.transform.DetachChildren();
                        // Example: a uATKCap of 3 creates three lights, indexed 0, 1 and 2, in
                        // area 0.
                        for (uint j = 0; j < _Equip.uATKCap; j++)
                        {
                            StatusLight.Create(m_HeroEquipStatusArea[i], 0, j);
                        }
                        m_HeroEquipStatusAreaGrid[i].Reposition();
                        break;
                    case 1:
                        for (int x = 0; x < m_HeroEquipStatusArea[i].gameObject.transform.childCount; x++)
                        {
                            DestroyObject(m_HeroEquipStatusArea[i].gameObject.transform.GetChild(x).gameObject);
                        }
                        m_HeroEquipStatusArea[i].gameObject.transform.DetachChildren();
                        for (uint j = 0; j < _Equip.uDEFCap; j++)
                        {
                            StatusLight.Create(m_HeroEquipStatusArea[i], 0, j);
                        }
                        m_HeroEquipStatusAreaGrid[i].Reposition();
                        break;
                    case 2:
                        for (int x = 0; x < m_HeroEquipStatusArea[i].gameObject.transform.childCount; x++)
                        {
                            DestroyObject(m_HeroEquipStatusArea[i].gameObject.transform.GetChild(x).gameObject);
                        }
                        m_HeroEquipStatusArea[i].gameObject.transform.DetachChildren();
                        for (uint j = 0; j < _Equip.uHPCap; j++)
                        {
                            StatusLight.Create(m_HeroEquipStatusArea[i], 0, j);
                        }
                        m_HeroEquipStatusAreaGrid[i].Reposition();
                        break;
                    case 3:
                        for (int x = 0; x < m_HeroEquipStatusArea[i].gameObject.transform.childCount; x++)
                        {
                            DestroyObject(m_HeroEquipStatusArea[i].gameObject.transform.GetChild(x).gameObject);
                        }
                        m_HeroEquipStatusArea[i].gameObject.transform.DetachChildren();
                        for (uint j = 0; j < _Equip.uCRITCap; j++)
                        {
                            StatusLight.Create(m_HeroEquipStatusArea[i], 0, j);
                        }
                        m_HeroEquipStatusAreaGrid[i].Reposition();
                        break;
                    default:
                        break;
                }
                // Repositions every area again after the switch, including any area past index 3.
                m_HeroEquipStatusAreaGrid[i].Reposition();
            }
        }
        else
        {
            // Non-equipment items show the item panels and the shop comment text. The equipment
            // title, icon and lights are not touched.
            for (int i = 0; i < m_itemDetail.Length; i++)
            {
                m_itemDetail[i].SetActive(true);
            }
            for (int i = 0; i < m_EquipDetail.Length; i++)
            {
                m_EquipDetail[i].SetActive(false);
            }
            m_Comment.text      = m_ShopData.pComment;
        }

        // Plays the popup tween forward only after all content is filled in.
        m_Tween.Play(true); //弹出窗口
    }
    //-------------------------------------------------------------------------//
    void SetBackKey(FY.GameData._SHOPDATA_.Currency CurrencyType)
    {
        // Each case pairs a parent shop window with this popup in the back-key stack.
        switch (CurrencyType)
        {
            case FY.GameData._SHOPDATA_.Currency.SILVER_GAIN:
                MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.BUY_SHOP_WND, BackKeys.BackBtnType.SELECT_NUM_WND);
                break;
            case FY.GameData._SHOPDATA_.Currency.CHARM_GAIN:
                MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.CHARM_SHOP_WND, BackKeys.BackBtnType.SELECT_NUM_WND);
                break;
            case FY.GameData._SHOPDATA_.Currency.FORTUNE_SPEND:
                MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.RANDOMSHOP_WND, BackKeys.BackBtnType.SELECT_NUM_WND);
                break;
            case FY.GameData._SHOPDATA_.Currency.PVP_GAIN:
                MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.PVP_WND_SHOP, BackKeys.BackBtnType.SELECT_NUM_WND);
                break;
            case FY.GameData._SHOPDATA_.Currency.PVE_GAIN:
                MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.PVE_SHOP_WND, BackKeys.BackBtnType.SELECT_NUM_WND);
                break;
            default:
                break;
        }
        return;
    }
    //-------------------------------------------------------------------------//
    //购买检查
    //-------------------------------------------------------------------------//
    void IsBuyShopItem(GameObject Obj)
    {
        // Each currency checks total price, uPrice times m_nBuyNum, against its own balance, shows
        // a notice and stops if the total is too high, and otherwise asks for confirmation.
        switch (m_CurrencyType)
        {
            case FY.GameData._SHOPDATA_.Currency.SILVER_GAIN:
            case FY.GameData._SHOPDATA_.Currency.FORTUNE_SPEND:
                //银币购买检查
                if (m_ShopData.uPrice * m_nBuyNum > GData.PlayerParams.GetPoints())
                {
                    // SILVER_GAIN and FORTUNE_SPEND both check against GetPoints and use the same
                    // notice.
                    MainScreen.SendNote(1216);
                    return;
                }
                // The confirm dialog is shown only for a positive count.
                if (m_nBuyNum > 0)
                {
                    // Example: a price of 20 and a count of 3 gives a total of 60, formatted with
                    // the currency string, and the quantity 3 is joined to the unit text and the
                    // item name.
                    AlertYesNo.Create(GData.m_MainPanel.transform, new Vector3(0, 0, -1500),
                                      string.Format(FY.GameData._GAMEDATA_<uint, FY.GameData._STRINGDATA_>.GetData(4923).pString,
                                                    (m_ShopData.uPrice * m_nBuyNum) + FY.GameData._STRINGDATA_.GetString(102),
                                                    m_nBuyNum + FY.GameData._GAMEDATA_<uint, FY.GameData._STRINGDATA_>.GetData(4905).pString + m_ShopData.pName),
                                    BuyShopItem, null, FY.GameData._GAMEDATA_<uint, FY.GameData._STRINGDATA_>.GetData(46).pString, FY.GameData._GAMEDATA_<uint, FY.GameData._STRINGDATA_>.GetData(47).pString, true );
                }
                break;
            // Charm purchases check nCharms, and their total uses a different currency string from
            // the silver one.
            case FY.GameData._SHOPDATA_.Currency.CHARM_GAIN:
                //魅力值购买检查
                if (m_ShopData.uPrice * m_nBuyNum > GData.PlayerParams.m_SelfData.nCharms)
                {
                    MainScreen.SendNote(3601);
                    return;
                }
                if (m_nBuyNum > 0)
                {
                    AlertYesNo.Create( GData.m_MainPanel.transform, new Vector3(0, 0, -1500),
                                       string.Format(FY.GameData._GAMEDATA_<uint, FY.GameData._STRINGDATA_>.GetData(4923).pString,
                                                     (m_ShopData.uPrice * m_nBuyNum) + FY.GameData._STRINGDATA_.GetString(3602),
                                                     m_nBuyNum + FY.GameData._GAMEDATA_<uint, FY.GameData._STRINGDATA_>.GetData(4905).pString + m_ShopData.pName),
                                       BuyShopItem, null, FY.GameData._GAMEDATA_<uint, FY.GameData._STRINGDATA_>.GetData(46).pString, FY.GameData._GAMEDATA_<uint, FY.GameData._STRINGDATA_>.GetData(47).pString, true );
                }
                break;
            // The PvP and PvE branches share a notice and a currency string but check separate
            // point balances, and each confirms into its own purchase method.
            case FY.GameData._SHOPDATA_.Currency.PVP_GAIN:
                // PVP荣耀点数检查
                if ((m_ShopData.uPrice * m_nBuyNum) > GData.PlayerParams.m_MyPvPBattleData.iPvPPoint)
                {
                    MainScreen.SendNote(8229);
                    return;
                }

                if (m_nBuyNum > 0)
                {
                    AlertYesNo.Create(GData.m_MainPanel.transform, new Vector3(0, 0, -1500),
                                      string.Format(FY.GameData._GAMEDATA_<uint, FY.GameData._STRINGDATA_>.GetData(4923).pString,
                                                    (m_ShopData.uPrice * m_nBuyNum) + FY.GameData._STRINGDATA_.GetString(8228),
                                                    m_nBuyNum + FY.GameData._GAMEDATA_<uint, FY.GameData._STRINGDATA_>.GetData(4905).pString + m_ShopData.pName),
                                    BuyPvPShopItem, null, FY.GameData._GAMEDATA_<uint, FY.GameData._STRINGDATA_>.GetData(46).pString, FY.GameData._GAMEDATA_<uint, FY.GameData._STRINGDATA_>.GetData(47).pString, true);
                }
                break;
            case FY.GameData._SHOPDATA_.Currency.PVE_GAIN:
                //PVE荣耀点数检查
                 if ((m_ShopData.uPrice * m_nBuyNum) > GData.PlayerParams.m_MyPvEBattleData.iPvEPoint)
                {
                    MainScreen.SendNote(8229);
                    return;
                }
                if (m_nBuyNum > 0)
                {
                    AlertYesNo.Create(GData.m_MainPanel.transform, new Vector3(0, 0, -1500),
                                      string.Format(FY.GameData._GAMEDATA_<uint, FY.GameData._STRINGDATA_>.GetData(4923).pString,
                                                    (m_ShopData.uPrice * m_nBuyNum) + FY.GameData._STRINGDATA_.GetString(8228),
                                                    m_nBuyNum + FY.GameData._GAMEDATA_<uint, FY.GameData._STRINGDATA_>.GetData(4905).pString + m_ShopData.pName),
                                    BuyPvEShopItem, null, FY.GameData._GAMEDATA_<uint, FY.GameData._STRINGDATA_>.GetData(46).pString, FY.GameData._GAMEDATA_<uint, FY.GameData._STRINGDATA_>.GetData(47).pString, true);
                }
                break;
            // Any other currency does nothing, so the buy button has no effect for it.
            default:
                break;
        }
    }
    //-------------------------------------------------------------------------//
    //购买确认
    void BuyShopItem()
    {
        TELRELIN.Network.Protocols.GameClient.GameServer.C2M_BuyShopItem   _BuyItem    = new TELRELIN.Network.Protocols.GameClient.GameServer.C2M_BuyShopItem();
        // Sends the enum's numeric value as the currency code, so the enum values and the server's
        // codes must agree.
        _BuyItem.cCurrency = (byte)m_CurrencyType;    // 银币/魅力值
        _BuyItem.uCount    = (uint)m_nBuyNum;         // 购买道具数量
        _BuyItem.uShopID   = m_ShopData.id;           // 购买道具ID
        _BuyItem.uIndex    = m_Index;                  // 商品在客户端的Index（暂时仅供每日限购商店用）

        // No reply handler is passed here, unlike the AP panel's purchase.
        FY.NetworkTasks.NetworkTask.PostPacket(_BuyItem);
    }
    //-------------------------------------------------------------------------//
    //购买PVP商品
    void BuyPvPShopItem()
    {
          TELRELIN.Network.Protocols.GameClient.GameServer.C2M_BuyPvPArticle     _BuyItem  = new TELRELIN.Network.Protocols.GameClient.GameServer.C2M_BuyPvPArticle();;
          // The PvP request also carries the player's whole PvP battle data, while the PvE request
          // sends only the count and the article ID.
          _BuyItem.playerPvPData = GData.PlayerParams.m_MyPvPBattleData;
          _BuyItem.iCount        = m_nBuyNum;         //购买道具数量
          _BuyItem.iArticleID    = (int)m_ShopData.id;         //购买道具ID

          FY.NetworkTasks.NetworkTask.PostPacket(_BuyItem);
    }
    //购买PVE商品
    void BuyPvEShopItem()
    {
          TELRELIN.Network.Protocols.GameClient.GameServer.C2M_BuyPvEArticle     _BuyItem = new TELRELIN.Network.Protocols.GameClient.GameServer.C2M_BuyPvEArticle();
          _BuyItem.iCount        = m_nBuyNum;         //购买道具数量
          _BuyItem.iArticleID    = (int)m_ShopData.id;         //购买道具ID

          FY.NetworkTasks.NetworkTask.PostPacket(_BuyItem);
    }
    //-------------------------------------------------------------------------//
    //滑动条调整数量
    public void OnSliderChange(object Step)
    {
        // Slider events can fire before SetData has run, and this guard skips them.
        if (m_ShopData == null)
        {
            return;
        }
        float PerStep           = (float)Step;
        // Maps a slider value from 0 to 1 onto a count from 1 to numberOfSteps. Example: 99 steps
        // at 0.5 gives RoundToInt(98 × 0.5) + 1 = 50.
        m_nBuyNum               = Mathf.RoundToInt( ( m_Slider.numberOfSteps - 1) * PerStep ) + 1;
        m_SellNumLabel.text     = m_nBuyNum.ToString();
        m_PriceTotle.text       = ( m_ShopData.uPrice * m_nBuyNum ).ToString();     //计算总价格
    }
    //-------------------------------------------------------------------------//
    //关闭窗口，会弹出父窗口
    public void CloseWnd(GameObject obj)
    {
        // The background click goes through the back-key stack instead of closing this popup
        // directly.
        MainScreen.self.m_BackKeys.PlayBack(null);
    }

	public void CloseWnd()
	{
		// This overload only reverses the tween. It does not touch the back-key stack.
		m_Tween.Play(false);		// 收起窗口
	}
    //-------------------------------------------------------------------------//
    //数量加号
    public void PlusNum(GameObject Obj)
    {
        if (m_ShopData == null)
        {
            return;
        }
        // Stops at the slider's step count, so plus can never go past the limit set in SetData.
        if (m_nBuyNum >= m_Slider.numberOfSteps)
        {
            return;
        }
        m_nBuyNum++;
        m_SellNumLabel.text     = m_nBuyNum.ToString();
        // Reverses the slider formula to move the handle. Example: a count of 51 with 99 steps
        // sets the value to 50 / 98, about 0.51.
        m_Slider.sliderValue    = (float)(m_nBuyNum - 1) / (m_Slider.numberOfSteps - 1); 
    }
    //-------------------------------------------------------------------------//
    //数量减号
    public void MinusNum(GameObject Obj)
    {
        if (m_ShopData == null)
        {
            return;
        }
        // Keeps the count at 1 or more, so the quantity never reaches 0 through the minus button.
        if (m_nBuyNum <= 1)
        {
            return;
        }
        m_nBuyNum--;
        m_SellNumLabel.text     = m_nBuyNum.ToString();
        // The same inverse mapping as in PlusNum. With only one step the early return above means
        // this line is never reached.
        m_Slider.sliderValue    = (float)(m_nBuyNum - 1) / (m_Slider.numberOfSteps - 1);
    }
    //-------------------------------------------------------------------------//
}
