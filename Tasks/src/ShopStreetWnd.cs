/*
 * Hub screen that shows one button per shop and swaps itself for the shop the player picks. Start
 * wires each button and decides which ones are visible from server switch flags, country and
 * player level. Each Open method records a back-key pair from SHOP_STREET_WND to the target window
 * and brings that window up. It then hides this screen by calling ObjShow(false) on the static
 * GeneralWnd<ShopStreetWnd>.m_Self instance.
 */
using UnityEngine;

public class ShopStreetWnd : GeneralWnd<ShopStreetWnd> {
    public GameObject DrawCardBtn;
    public GameObject BuyShopBtn;
    public GameObject CharmShopBtn;
    public GameObject PVPShopBtn;
    public GameObject PVEShopBtn;
    public GameObject BuyPointBtn;

    public BuyShopWnd m_BuyShopWnd;
    public CharmShopWnd m_CharmShopWnd;
    public PvPShopWnd m_PvPShopWnd;
    public PvEShopWnd m_PvEShopWnd;

    private bool m_bShow;
	void Start()
    {

        UIEventListener.Get(this.DrawCardBtn).onClick += this.OpenDrawCardWnd;
        UIEventListener.Get(this.BuyShopBtn).onClick += this.OpenBuyShopWnd;
        UIEventListener.Get(this.CharmShopBtn).onClick += this.OpenCharmShopWnd;
        UIEventListener.Get(this.PVPShopBtn).onClick += this.OpenPVPShopWnd;
        UIEventListener.Get(this.PVEShopBtn).onClick += this.OpenPVEShopWnd;
        UIEventListener.Get(this.BuyPointBtn).onClick += this.OpenBuyPointWnd;

		// The buy-point button follows the BUYPOINT switch alone.
		if(GData.PlayerParams.CheckSystemSwitchFlag(TELRELIN.Network.Protocols.GameClient.GameServer.A2M_SNSwitch.SYSTEM_SWITCH_FLAG.BUYPOINT))
		{
			BuyPointBtn.SetActive(true);
		}
		else
		{
			BuyPointBtn.SetActive(false);
		}
		// The charm shop is always shown in CH, CHT and CHL. The second branch repeats those
		// country checks in negated form, so for every other country only the CHARM switch
		// decides.
		if (GData.GetCountry() == GameMainObject.Country.CH || GData.GetCountry() == GameMainObject.Country.CHT || 
			GData.GetCountry() == GameMainObject.Country.CHL )
		{
			CharmShopBtn.SetActive(true);
		}
		else if(GData.GetCountry() != GameMainObject.Country.CH && GData.GetCountry() != GameMainObject.Country.CHT && 
			GData.GetCountry() != GameMainObject.Country.CHL && GData.PlayerParams.CheckSystemSwitchFlag(TELRELIN.Network.Protocols.GameClient.GameServer.A2M_SNSwitch.SYSTEM_SWITCH_FLAG.CHARM))
		{
			CharmShopBtn.SetActive(true);
		}
		else
		{
			CharmShopBtn.SetActive(false);
		
		}
		// The PvP shop needs the PVPSHOP switch and level 10 or higher; at level 9 it stays hidden
		// even with the switch on. The PvE shop below needs PVESHOP and level 30.
		if(GData.PlayerParams.CheckSystemSwitchFlag(TELRELIN.Network.Protocols.GameClient.GameServer.A2M_SNSwitch.SYSTEM_SWITCH_FLAG.PVPSHOP) && GData.PlayerParams.m_SelfData.nLevel >= 10)
		{
			PVPShopBtn.SetActive(true);
		}
		else
		{
			PVPShopBtn.SetActive(false);
		}
		if(GData.PlayerParams.CheckSystemSwitchFlag(TELRELIN.Network.Protocols.GameClient.GameServer.A2M_SNSwitch.SYSTEM_SWITCH_FLAG.PVESHOP) && GData.PlayerParams.m_SelfData.nLevel >= 30)
		{
			PVEShopBtn.SetActive(true);
		}
		else
		{
			PVEShopBtn.SetActive(false);
		}
	}
	/// <summary>
	/// Only showing sets the title and background; hiding just deactivates the object. The
	/// activeSelf checks skip calls that would change nothing.
	/// </summary>
	public void ObjShow(bool bShow)
	{
        m_bShow = bShow;
        if (bShow)
        {
            MainScreen.self.ChangeTitleAndBg(1287, "mainscreen_title", "mainscreen_bg", "ui01");
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
        }
        else
        {
            if (gameObject.activeSelf)
                gameObject.SetActive(false);
        }
	}
    public void OpenDrawCardWnd(GameObject go)
    {
        // The draw-card window is opened by MainScreen, not loaded here like the shop windows.
        MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.SHOP_STREET_WND, BackKeys.BackBtnType.DRAW_CARD_WND);
        MainScreen.self.OpenDrawCardWnd(true);
        GeneralWnd<ShopStreetWnd>.m_Self.ObjShow(false);
    }
    /// <summary>
    /// Each click loads a new BuyShopWnd instance and keeps the latest one in m_BuyShopWnd. The
    /// window is parented to MainScreen and placed at MainScreen's world position offset by -100 on
    /// z. It is then shown through both NGUITools.SetActive and its own ObjShow.
    /// </summary>
    public void OpenBuyShopWnd(GameObject go)
    {
        MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.SHOP_STREET_WND, BackKeys.BackBtnType.BUY_SHOP_WND);
        this.m_BuyShopWnd = GData.dataLoadManager.LoadObject("BuyShopWnd", "ResGUI/ShopWnd/").GetComponent<BuyShopWnd>();//加载预制层
        this.m_BuyShopWnd.transform.parent = MainScreen.self.transform;//父层赋值
        this.m_BuyShopWnd.transform.position = MainScreen.self.transform.position + new Vector3(0, 0, -100);//坐标赋值
        NGUITools.SetActive(this.m_BuyShopWnd.gameObject, true);//显示
        this.m_BuyShopWnd.ObjShow(true);
        if (GeneralWnd<ShopStreetWnd>.m_Self != null)
        {
            GeneralWnd<ShopStreetWnd>.m_Self.ObjShow(false);
        }
    }
    /// <summary>
    /// Same steps as OpenBuyShopWnd, using the CharmShopWnd prefab from ResGUI/CharmShopWnd/.
    /// </summary>
    public void OpenCharmShopWnd(GameObject go)
    {
        MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.SHOP_STREET_WND, BackKeys.BackBtnType.CHARM_SHOP_WND);
        this.m_CharmShopWnd = GData.dataLoadManager.LoadObject("CharmShopWnd", "ResGUI/CharmShopWnd/").GetComponent<CharmShopWnd>();//加载预制层
        this.m_CharmShopWnd.transform.parent = MainScreen.self.transform;//父层赋值
        this.m_CharmShopWnd.transform.position = MainScreen.self.transform.position + new Vector3(0, 0, -100);//坐标赋值
        NGUITools.SetActive(this.m_CharmShopWnd.gameObject, true);//显示
        this.m_CharmShopWnd.ObjShow(true);
        if (GeneralWnd<ShopStreetWnd>.m_Self != null)
        {
            GeneralWnd<ShopStreetWnd>.m_Self.ObjShow(false);
        }
    }
    /// <summary>
    /// Same steps again with the PvPShopWnd prefab from ResGUI/MapWnd/; its back-key type is
    /// PVP_WND_SHOP.
    /// </summary>
    public void OpenPVPShopWnd(GameObject go)
    {
        MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.SHOP_STREET_WND, BackKeys.BackBtnType.PVP_WND_SHOP);
        this.m_PvPShopWnd = GData.dataLoadManager.LoadObject("PvPShopWnd", "ResGUI/MapWnd/").GetComponent<PvPShopWnd>();//加载预制层
        this.m_PvPShopWnd.transform.parent = MainScreen.self.transform;//父层赋值
        this.m_PvPShopWnd.transform.position = MainScreen.self.transform.position + new Vector3(0, 0, -100);//坐标赋值
        NGUITools.SetActive(this.m_PvPShopWnd.gameObject, true);//显示
        this.m_PvPShopWnd.ObjShow(true);
        if (GeneralWnd<ShopStreetWnd>.m_Self != null)
        {
            GeneralWnd<ShopStreetWnd>.m_Self.ObjShow(false);
        }
    }
    /// <summary>
    /// Same steps with the PvEShopWnd prefab, also loaded from ResGUI/MapWnd/.
    /// </summary>
    public void OpenPVEShopWnd(GameObject go)
    {
        MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.SHOP_STREET_WND, BackKeys.BackBtnType.PVE_SHOP_WND);
        this.m_PvEShopWnd = GData.dataLoadManager.LoadObject("PvEShopWnd", "ResGUI/MapWnd/").GetComponent<PvEShopWnd>();//加载预制层
        this.m_PvEShopWnd.transform.parent = MainScreen.self.transform;//父层赋值
        this.m_PvEShopWnd.transform.position = MainScreen.self.transform.position + new Vector3(0, 0, -100);//坐标赋值
        NGUITools.SetActive(this.m_PvEShopWnd.gameObject, true);//显示
        this.m_PvEShopWnd.ObjShow(true);
        if (GeneralWnd<ShopStreetWnd>.m_Self != null)
        {
            GeneralWnd<ShopStreetWnd>.m_Self.ObjShow(false);
        }
    }
    /// <summary>
    /// Here MainScreen creates and opens the window before the back-key pair is added, which is the
    /// reverse of the order the other openers use.
    /// </summary>
    public void OpenBuyPointWnd(GameObject go)
    {
        MainScreen.self.CreateAndOpenBuyPointWnd();
        MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.SHOP_STREET_WND, BackKeys.BackBtnType.BUY_POINT_WND);

        if (GeneralWnd<ShopStreetWnd>.m_Self != null)
        {
            GeneralWnd<ShopStreetWnd>.m_Self.ObjShow(false);
        }
    }
}
