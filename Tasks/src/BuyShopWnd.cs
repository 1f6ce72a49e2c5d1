/*
 * Shows the shop window, and each time it opens it rebuilds one ShopObj entry per item in
 * _SHOPDATA_.g_ShowList. Before the rebuild, ObjShow passes the current server time to
 * _SHOPDATA_.RefreshTimeShop. Start decides, by country and a server switch flag, whether the
 * point-purchase and announce buttons are visible. A draw result arrives through M2C_DrawCard,
 * which spawns a DrawCardAnim and hides the back keys. The animation's callback,
 * CloseDrawCardAnim, shows them again and asks MainTask to refresh every buy window.
 */
using UnityEngine;
using System.Collections.Generic;
using FY.GameData;
using Oblefen.Tasks;
using TELRELIN.Network.Protocols.GameClient.GameServer;

public class BuyShopWnd : GeneralWnd<BuyShopWnd>
{
    public UIGrid mGrid;
    public UIDraggablePanel m_DragPanel;
    public DrawCardAnim m_DrawCardAnim;
    public SelectNumWnd m_SelectNumWnd;
	public GameObject m_BuyPointBtn;
    public GameObject m_AnnounceBtn;
    /// <summary>
    /// Keyed by each shop entry's id; Dictionary.Add throws if g_ShowList holds two entries with
    /// the same id.
    /// </summary>
    private Dictionary<uint, ShopObj> m_ShopObjList = new Dictionary<uint, ShopObj>();
    private bool m_bInit = false;
    /// <summary>
    /// Last requested visibility, read by the parameterless ObjShow toggle instead of
    /// gameObject.activeSelf.
    /// </summary>
    private bool m_bShow = false;

    private void Start()
    {
        UIEventListener.Get(m_BuyPointBtn).onClick = GoBuyPointWnd;
		// The button is shown only for CH, CHT or CHL with the free-pay switch on, and only then
		// is the scroll clip range changed to make room for it.
		if ((GData.GetCountry() == GameMainObject.Country.CH || GData.GetCountry() == GameMainObject.Country.CHT || GData.GetCountry() == GameMainObject.Country.CHL) &&
			GData.PlayerParams.CheckSystemSwitchFlag(TELRELIN.Network.Protocols.GameClient.GameServer.A2M_SNSwitch.SYSTEM_SWITCH_FLAG.SYSTEM_SWITCH_FREE_PAY_ON))
		{
			m_BuyPointBtn.SetActive(true);
            m_DragPanel.panel.clipRange = new Vector4(0, -30, 720, 700);
		}
		else
		{
			m_BuyPointBtn.SetActive(false);
		}
        

        UIEventListener.Get(m_AnnounceBtn.gameObject).onClick += GotoAnnounceWnd;
        // The announce button appears only for JP and JPT.
        if ((GData.GetCountry() == GameMainObject.Country.JP || GData.GetCountry() == GameMainObject.Country.JPT))
        {
            m_AnnounceBtn.SetActive(true);
        }
        else
        {
            m_AnnounceBtn.SetActive(false);
        }
    }

    public void ObjShow()
    {
        if (m_bShow)
        {
            ObjShow(false);
        }
        else
        {
            ObjShow(true);
        }
    }

    public void ObjShow(bool bShow)
    {
        m_bShow = bShow;
        if (bShow)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            //播放背景音效
            MainScreen.self.ChangeTitleAndBg(1203, "mainscreen_title", "mainscreen_bg", "ui01");
            GData.soundManager.PlayBgm("05_lvup_take01", "ResDATA/BGM", false);

            // Refreshed before CreateShopObj so the rebuilt list reflects the current server time.
            _SHOPDATA_.RefreshTimeShop(GData.PlayerParams.GetServerTimeTicks());
            CreateShopObj();
        }
        else
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }
    }

    private void CreateShopObj()
    {
		// DestroyImmediate rather than Destroy, because Destroy waits until the end of the frame
		// and the grid reposition would still see the old children.
		foreach (ShopObj tempObj in m_ShopObjList.Values)
            DestroyImmediate(tempObj.gameObject);
        m_ShopObjList.Clear();

		foreach (_SHOPDATA_ data in _SHOPDATA_.g_ShowList)
            m_ShopObjList.Add(data.id, ShopObj.Create(mGrid.transform, data, m_SelectNumWnd.SetData, _SHOPDATA_.Currency.CSJ, 0));

        m_DragPanel.ResetPosition();
        // Flags the grid to lay out its new children on its next update, after the scroll position
        // has been reset.
        mGrid.repositionNow = true;
    }

    private void GoBuyPointWnd(GameObject obj)
    {
		// Does nothing while the new-hand window exists.
		if(MainScreen.self.m_NewHandWnd != null)
			return;

		if(MainScreen.self.m_RecoverApWnd != null)
			DestroyImmediate(MainScreen.self.m_RecoverApWnd.gameObject);

        MainScreen.self.CreateAndOpenBuyPointWnd();
        // Records that the back key returns from the buy point window to this window.
        MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.BUY_SHOP_WND, BackKeys.BackBtnType.BUY_POINT_WND);
    }

    public void M2C_DrawCard(DB_HERO_DATA[] heroDBData)
    {
        // Any previous animation is destroyed, so at most one exists.
        if(null != m_DrawCardAnim)
        {
            GameObject.Destroy(m_DrawCardAnim.gameObject);
        }
        // The back keys stay hidden until the animation calls CloseDrawCardAnim.
        MainScreen.self.m_BackKeys.gameObject.SetActive(false);
        m_DrawCardAnim = DrawCardAnim.Create(transform, new Vector3(0, 0, -450), heroDBData, CloseDrawCardAnim);
    }

    public void CloseDrawCardAnim()
    {
        MainScreen.self.m_BackKeys.gameObject.SetActive(true);
        MainTask.m_MainTask.RefreshAllBuyItemWnd();
    }

    public void GotoAnnounceWnd(GameObject Obj)
    {
        MainScreen.self.OpenAnnounceWnd(null);
        MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.BUY_SHOP_WND, BackKeys.BackBtnType.ANNOUNCE_WND);
    }
}
