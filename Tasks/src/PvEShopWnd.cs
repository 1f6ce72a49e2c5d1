/*
 * Shows the PvE point shop. ObjShow sets the title and music, brings the time-limited shop up to
 * server time, then rebuilds one ShopObj per PvE entry. A draw answer from MainTask plays
 * DrawCardAnim over the window, and closing the animation hands the redraw back to MainTask.
 */
using UnityEngine;
using System.Collections.Generic;
using FY.GameData;
using Oblefen.Tasks;

/// <summary>
/// 戰役點數商店, as the PvP shop with the PvE list and points.
/// </summary>
public class PvEShopWnd : GeneralWnd<PvEShopWnd>
{
	public UIGrid mGrid;
	public UIDraggablePanel m_DragPanel;
	public UILabel m_PvEPoint;
	Dictionary<uint, ShopObj> m_ShopObjList = new Dictionary<uint, ShopObj>();
	public DrawCardAnim m_DrawCardAnim;
	public SelectNumWnd m_SelectNumWnd;

    public void ObjShow(bool bShow)
    {
        if (bShow)
        {
            if (!this.gameObject.activeSelf)
                this.gameObject.SetActive(true);
            MainScreen.self.ChangeTitleAndBg(8305, "mainscreen_title", "mainscreen_bg");
			GData.soundManager.PlayBgm("05_lvup_take01");
            _SHOPDATA_.RefreshTimeShop(GData.PlayerParams.GetServerTimeTicks());
			CreateShopObj();
        }
        else if (this.gameObject.activeSelf)
            this.gameObject.SetActive(false);
    }

	void CreateShopObj()
	{
		// Old entries are destroyed at once so the grid repositions without them. Ids in g_PVEList
		// must be distinct, because Dictionary.Add throws on a repeated key.
		foreach (ShopObj obj in m_ShopObjList.Values)
			DestroyImmediate(obj.gameObject);
		m_ShopObjList.Clear();
		foreach (_SHOPDATA_ data in _SHOPDATA_.g_PVEList)
			m_ShopObjList.Add(data.id, ShopObj.Create(mGrid.transform, data, m_SelectNumWnd.SetData, _SHOPDATA_.Currency.PvEPOINT, 0));
		m_DragPanel.ResetPosition();
		mGrid.repositionNow = true;
		m_PvEPoint.text = GData.PlayerParams.m_MyPvEBattleData.iPvEPoint.ToString();
	}

	public void M2C_DrawCard(TELRELIN.Network.Protocols.GameClient.GameServer.DB_HERO_DATA[] heroDBData)
	{
		// A running animation is replaced, not stacked.
		if (m_DrawCardAnim != null)
			Destroy(m_DrawCardAnim.gameObject);
		// The back keys stay hidden until CloseDrawCardAnim shows them again.
		MainScreen.self.m_BackKeys.gameObject.SetActive(false);
		m_DrawCardAnim = DrawCardAnim.Create(transform, new Vector3(0, 0, -450), heroDBData, CloseDrawCardAnim);
	}

    public void CloseDrawCardAnim()
    {
        MainScreen.self.m_BackKeys.gameObject.SetActive(true);
		// Needs MainTask.m_MainTask to be set, which holds while the main task is added.
		MainTask.m_MainTask.RefreshAllBuyItemWnd();
    }
}
