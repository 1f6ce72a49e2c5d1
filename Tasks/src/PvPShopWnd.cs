/*
 * Shows and hides the arena point shop and rebuilds its item rows each time it opens. Showing it
 * changes the title and background, plays the shop music, refreshes timed shop data with the
 * server time and recreates one ShopObj per PVP shop entry, keyed by id. M2C_DrawCard plays a
 * card-draw animation and hides the back keys; CloseDrawCardAnim shows them again and refreshes
 * the purchase windows.
 */
using UnityEngine;
using System.Collections.Generic;
using FY.GameData;
using Oblefen.Tasks;

public class PvPShopWnd : GeneralWnd<PvPShopWnd>
{
	#region UI
	public UIGrid mGrid;
	/// <summary>
	/// 拖动面板
	/// </summary>
	public UIDraggablePanel m_DragPanel;
	public UILabel m_PvPPoint;
	#endregion
	/// <summary>
	/// Keys are shop entry ids; Dictionary.Add throws if g_PVPList contains the same id twice.
	/// </summary>
	Dictionary<uint, ShopObj> m_ShopObjList = new Dictionary<uint, ShopObj>();
	#region Var
    bool m_bInit = false;
    bool m_bShow = false;
	public DrawCardAnim m_DrawCardAnim;
	public SelectNumWnd m_SelectNumWnd;
    #endregion

	/// <summary>
	/// Toggles visibility based on the last state passed to ObjShow(bool), not on the GameObject's
	/// active flag.
	/// </summary>
	public void ObjShow()
	{
        if (m_bShow)
            ObjShow(false);
        else
            ObjShow(true);
	}

    public void ObjShow(bool bShow)
    {
        m_bShow = bShow;
        if (bShow)
        {
            if (!this.gameObject.activeSelf)
                this.gameObject.SetActive(true);
            MainScreen.self.ChangeTitleAndBg(8205, "mainscreen_title", "mainscreen_bg");
			GData.soundManager.PlayBgm("05_lvup_take01");
            // The timed shop is refreshed before the rows are built, so the new rows use current
            // data.
            _SHOPDATA_.RefreshTimeShop(GData.PlayerParams.GetServerTimeTicks());
			CreateShopObj();
        }
        else
        {
            if (this.gameObject.activeSelf)
                this.gameObject.SetActive(false);
        }
    }

	void CreateShopObj()
	{
		foreach(ShopObj obj in m_ShopObjList.Values)
		{
			// DestroyImmediate removes the old rows at once, so the grid reposition below counts
			// only the new ones.
			DestroyImmediate(obj.gameObject);
		}
		m_ShopObjList.Clear();
		foreach(_SHOPDATA_ data in _SHOPDATA_.g_PVPList)
		{
			m_ShopObjList.Add(data.id, ShopObj.Create(mGrid.transform, data, m_SelectNumWnd.SetData, _SHOPDATA_.Currency.PVPPOINT, 0));
		}
		m_DragPanel.ResetPosition();
		mGrid.repositionNow = true;
		m_PvPPoint.text = GData.PlayerParams.m_MyPvPBattleData.iPvPPoint.ToString();
	}

	public void M2C_DrawCard(TELRELIN.Network.Protocols.GameClient.GameServer.DB_HERO_DATA[] heroDBData)
	{
		if(m_DrawCardAnim != null)
			Destroy(m_DrawCardAnim.gameObject);
		MainScreen.self.m_BackKeys.gameObject.SetActive(false);
		// Any animation still running is destroyed first, so only one exists at a time; its close
		// callback restores the back keys.
		m_DrawCardAnim = DrawCardAnim.Create(transform, new Vector3(0, 0, -450), heroDBData, CloseDrawCardAnim);
	}

    public void CloseDrawCardAnim()
    {
        MainScreen.self.m_BackKeys.gameObject.SetActive(true);
		MainTask.m_MainTask.RefreshAllBuyItemWnd();
    }
}
