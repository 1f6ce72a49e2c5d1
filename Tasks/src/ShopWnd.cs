/*
 * Runs a shop menu screen. On first show it builds a scrollable column of menu buttons, and on
 * every show it slides them in through MainScreen.ShowMenu. Most buttons record a back-key link
 * and slide the column out, passing a callback that creates a child window parented under this
 * object. The hero and item capacity buttons instead open a yes/no alert whose confirm handler
 * posts a purchase packet for a fixed shop entry. CloseChildWnd destroys the draw-card and
 * buy-point windows and hides the arrow before each child window is created.
 */
using FY.GameData;
using TELRELIN.Network.Protocols.GameClient.GameServer;
using FY.NetworkTasks;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShopWnd : MonoBehaviour
{
	public List<UIImageButton> m_DragMenuBtns = new List<UIImageButton>();

	public BuyShopWnd m_BuyShopWnd;

	public CharmShopWnd m_CharmShopWnd;

	public PvPShopWnd m_PvPShopWnd;

	public ShopStreetWnd m_ShopStreetWnd;

	public UIDraggablePanel m_DragPanel;

	public UIGrid m_DragPanelGrid;

	public RecoverApWnd m_RecoverApWnd;

	public BuyPointWnd m_BuyPointWnd;

	public GameObject m_Arrow;

	/// <summary>
	/// Set in Start. Until then CloseChildWnd returns at once, so a call made before the first
	/// frame leaves child windows and the arrow untouched.
	/// </summary>
	private bool m_bStart;

	/// <summary>
	/// Guards Init so the buttons are instantiated only once; later shows only reposition the grid.
	/// </summary>
	private bool m_bInit;

	/// <summary>
	/// Holds the last value passed to ObjShow(bool); the parameterless ObjShow reads it to toggle.
	/// </summary>
	private bool m_bShow;

	private void Start()
	{
		this.m_bStart = true;
	}

	/// <summary>
	/// Removes the draw-card window held by MainScreen and this screen's buy-point window with
	/// DestroyImmediate, so they are gone within the same frame, then hides the arrow.
	/// </summary>
	public void CloseChildWnd()
	{
		if (!this.m_bStart)
		{
			return;
		}
		if (MainScreen.self.m_DrawCardWnd != null)
		{
			UnityEngine.Object.DestroyImmediate(MainScreen.self.m_DrawCardWnd.gameObject);
		}
		if (this.m_BuyPointWnd != null)
		{
			UnityEngine.Object.DestroyImmediate(this.m_BuyPointWnd.gameObject);
		}
		// The arrow is hidden whenever a child window takes over and shown again by ObjShow(true).
		this.m_Arrow.SetActive(false);
	}

	private void Init()
	{
		if (!this.m_bInit)
		{
			// The two arrays are paired by index: button i is labelled with string textIds[i] and
			// fires handlers[i] on click, so both must keep the same length and order. For
			// example, index 1 shows string 1202 and opens the buy-point flow.
			uint[] textIds = new uint[]
			{
				1287u,
				1202u,
				1218u,
				1227u,
				1228u
			};
			UIEventListener.VoidDelegate[] handlers = new UIEventListener.VoidDelegate[]
			{
				this.GetShopStreetWnd,
				this.OpenBuyPointWnd,
				this.OpenRecoverApWnd,
				this.BuyHeroLimit,
				this.BuyItemLimit
			};
			for (int i = 0; i < textIds.Length; i++)
			{
				// Each button is a fresh MenuBtn01 instance, moved under the grid and bound to the
				// drag panel so dragging a button scrolls the list.
				UIImageButton component = GData.dataLoadManager.LoadObject("MenuBtn01", "ResGUI/CommonWnd/").GetComponent<UIImageButton>();
				component.gameObject.SetActive(true);
				component.transform.parent = this.m_DragPanelGrid.transform;
				component.transform.localPosition = Vector3.zero;
				component.GetComponentInChildren<MenuBtn01>().m_Text.text = _GAMEDATA_<uint, _STRINGDATA_>.GetData(textIds[i]).pString;
				component.GetComponent<UIDragPanelContents>().draggablePanel = this.m_DragPanel;
				UIEventListener.Get(component.gameObject).onClick += handlers[i];
				this.m_DragMenuBtns.Add(component);
			}
			this.m_DragPanelGrid.SetStartValue(true);
			this.m_bInit = true;
		}
		// Runs on every show after the one-time setup, so the grid layout is refreshed and
		// leftover child windows are cleared.
		this.m_DragPanelGrid.Reposition();
		this.CloseChildWnd();
	}

	public void OpenDrawCardWnd(GameObject go)
	{
		// The callback resolves to the private object[] overload, which ShowMenu invokes after
		// shifting every button by x -700 to slide the column out.
		MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.SHOP_WND, BackKeys.BackBtnType.DRAW_CARD_WND);
		MainScreen.self.ShowMenu(base.gameObject, (from p in this.m_DragMenuBtns
		select p.transform).ToArray<Transform>(), Enumerable.Repeat<Vector3>(new Vector3(-700f, 0f, 0f), this.m_DragMenuBtns.Count).ToArray<Vector3>(), false, false, this.OpenDrawCardWnd, null);
	}

	public void OpenBuyPointWnd(GameObject go)
	{
		// With the energy switch off, nothing slides and an alert with string 1219 appears
		// instead.
		if (GData.PlayerParams.CheckSystemSwitchFlag(A2M_SNSwitch.SYSTEM_SWITCH_FLAG.ENERGY))
		{
			MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.SHOP_WND, BackKeys.BackBtnType.BUY_POINT_WND);
			MainScreen.self.ShowMenu(base.gameObject, (from p in this.m_DragMenuBtns
			select p.transform).ToArray<Transform>(), Enumerable.Repeat<Vector3>(new Vector3(-700f, 0f, 0f), this.m_DragMenuBtns.Count).ToArray<Vector3>(), false, false, this.CreateAndOpenBuyPointWnd, null);
		}
		else
		{
			AlertWnd.Create(GData.m_MainPanel.transform, new Vector3(0f, 0f, -1500f), _STRINGDATA_.GetString(1219u), null, false);
		}
	}

	public void OpenBuyShopWnd(GameObject go)
	{
		MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.SHOP_WND, BackKeys.BackBtnType.BUY_SHOP_WND);
		MainScreen.self.ShowMenu(base.gameObject, (from p in this.m_DragMenuBtns
		select p.transform).ToArray<Transform>(), Enumerable.Repeat<Vector3>(new Vector3(-700f, 0f, 0f), this.m_DragMenuBtns.Count).ToArray<Vector3>(), false, false, this.CreateBuyShopWnd, null);
	}

	public void OpenRecoverApWnd(GameObject go)
	{
		// The recover window is created once through MainScreen and cached here. Its tween plays
		// immediately on creation and again in the slide-out callback.
		if (this.m_RecoverApWnd == null)
		{
			MainScreen.self.OpenRecoverApWnd(base.transform.parent.gameObject, new Vector3(0f, 0f, -1500f));
			MainScreen.self.m_RecoverApWnd.m_Tween.Play(true);
			this.m_RecoverApWnd = MainScreen.self.m_RecoverApWnd;
		}
		MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.SHOP_WND, BackKeys.BackBtnType.RECOVER_AP_WND);
		MainScreen.self.ShowMenu(base.gameObject, (from p in this.m_DragMenuBtns
		select p.transform).ToArray<Transform>(), Enumerable.Repeat<Vector3>(new Vector3(-700f, 0f, 0f), this.m_DragMenuBtns.Count).ToArray<Vector3>(), false, false, this.OpenRecoverApWnd, null);
	}

	public void BuyHeroLimit(GameObject go)
	{
		// The confirm text comes from shop entry 201: string 4923 is formatted with the price plus
		// suffix string 102 and the item name, followed by the current hero limit and the count
		// bought so far against nNumLimit, for example "3/10". Confirming calls the parameterless
		// overload, and strings 46 and 47 label the two buttons.
		_SHOPDATA_ data = _GAMEDATA_<uint, _SHOPDATA_>.GetData(201u);
		AlertYesNo.Create(GData.m_MainPanel.transform, new Vector3(0f, 0f, -1500f), string.Format(_GAMEDATA_<uint, _STRINGDATA_>.GetData(4923u).pString, data.uPrice + _GAMEDATA_<uint, _STRINGDATA_>.GetData(102u).pString, data.pName) + "\n" + _GAMEDATA_<uint, _STRINGDATA_>.GetData(1229u).pString + GData.PlayerParams.GetHeroLimit() + "\n" + _GAMEDATA_<uint, _STRINGDATA_>.GetData(1230u).pString + GData.PlayerParams.GetShopItemAddHeroLimit() + "/" + data.nNumLimit, this.BuyHeroLimit, null, _GAMEDATA_<uint, _STRINGDATA_>.GetData(46u).pString, _GAMEDATA_<uint, _STRINGDATA_>.GetData(47u).pString, true, false, false);
	}

	public void BuyItemLimit(GameObject go)
	{
		_SHOPDATA_ data = _GAMEDATA_<uint, _SHOPDATA_>.GetData(211u);
		// Same layout as the hero version, but built from shop entry 211 and the item limit
		// values.
		AlertYesNo.Create(GData.m_MainPanel.transform, new Vector3(0f, 0f, -1500f), string.Format(_GAMEDATA_<uint, _STRINGDATA_>.GetData(4923u).pString, data.uPrice + _GAMEDATA_<uint, _STRINGDATA_>.GetData(102u).pString, data.pName) + "\n" + _GAMEDATA_<uint, _STRINGDATA_>.GetData(1229u).pString + GData.PlayerParams.GetItemLimit() + "\n" + _GAMEDATA_<uint, _STRINGDATA_>.GetData(1230u).pString + GData.PlayerParams.GetShopItemAddItemLimit() + "/" + data.nNumLimit, this.BuyItemLimit, null, _GAMEDATA_<uint, _STRINGDATA_>.GetData(46u).pString, _GAMEDATA_<uint, _STRINGDATA_>.GetData(47u).pString, true, false, false);
	}

	public void OpenCharmShopWnd(GameObject go)
	{
		MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.SHOP_WND, BackKeys.BackBtnType.CHARM_SHOP_WND);
		MainScreen.self.ShowMenu(base.gameObject, (from p in this.m_DragMenuBtns
		select p.transform).ToArray<Transform>(), Enumerable.Repeat<Vector3>(new Vector3(-700f, 0f, 0f), this.m_DragMenuBtns.Count).ToArray<Vector3>(), false, false, this.CreateCharmShopWnd, null);
	}

	public void GetShopStreetWnd(GameObject go)
	{
		MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.SHOP_WND, BackKeys.BackBtnType.SHOP_STREET_WND);
		MainScreen.self.ShowMenu(base.gameObject, (from p in this.m_DragMenuBtns
		select p.transform).ToArray<Transform>(), Enumerable.Repeat<Vector3>(new Vector3(-700f, 0f, 0f), this.m_DragMenuBtns.Count).ToArray<Vector3>(), false, false, this.CreateShopStreetWnd, null);
	}

	public void OpenShopStreetWnd(GameObject go)
	{
		// Shows the street window without the slide animation, creating it first if it is absent;
		// creation also runs CloseChildWnd.
		if (this.m_ShopStreetWnd == null)
		{
			this.CreateShopStreetWnd(null);
		}
		MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.SHOP_WND, BackKeys.BackBtnType.SHOP_STREET_WND);
		this.m_ShopStreetWnd.ObjShow(true);
	}

	private void BuyHeroLimit()
	{
		// Only sends the request. The limits shown in the next confirm text are read again from
		// PlayerParams.
		NetworkTask.PostPacket(new C2M_BuyShopItem
		{
			cCurrency = 1,
			uCount = 1u,
			uShopID = 201u
		});
	}

	private void BuyItemLimit()
	{
		NetworkTask.PostPacket(new C2M_BuyShopItem
		{
			cCurrency = 1,
			uCount = 1u,
			uShopID = 211u
		});
	}

	/// <summary>
	/// Relies on OpenRecoverApWnd(GameObject) having already cached m_RecoverApWnd before the slide
	/// finishes.
	/// </summary>
	private void OpenRecoverApWnd(object[] NoUse)
	{
		this.CloseChildWnd();
		this.m_RecoverApWnd.m_Tween.Play(true);
	}

	public void ObjShow()
	{
		if (this.m_bShow)
		{
			this.ObjShow(false);
		}
		else
		{
			this.ObjShow(true);
		}
	}

	/// <summary>
	/// Showing activates the object, sets title, background and music, runs Init, then slides the
	/// buttons in by x +700 with the show flag true. Hiding only deactivates the object; buttons
	/// and child windows remain.
	/// </summary>
	public void ObjShow(bool bShow)
	{
		this.m_bShow = bShow;
		if (bShow)
		{
			if (!base.gameObject.activeSelf)
			{
				base.gameObject.SetActive(true);
			}
			MainScreen.self.ChangeTitleAndBg(504u, "mainscreen_title_red", "mainscreen_bg", "ui01");
			GData.soundManager.PlayBgm("05_lvup_take01", "ResDATA/BGM", false);
			this.Init();
			MainScreen.self.ShowMenu(base.gameObject, (from p in this.m_DragMenuBtns
			select p.transform).ToArray<Transform>(), Enumerable.Repeat<Vector3>(new Vector3(700f, 0f, 0f), this.m_DragMenuBtns.Count).ToArray<Vector3>(), true, false, null, null);
			// Until the new-hand SHOP_BTN flag is set, the drag panel is disabled so the list
			// cannot scroll.
			if (!GData.PlayerParams.CheckNewHandFlag(PlayerDBData.NEW_HAND_FLAG.SHOP_BTN))
			{
				this.m_DragPanel.enabled = false;
			}
			this.m_Arrow.SetActive(true);
		}
		else if (base.gameObject.activeSelf)
		{
			base.gameObject.SetActive(false);
		}
	}

	private void OpenDrawCardWnd(object[] objs)
	{
		// Opening the draw-card window destroys this whole screen, which triggers OnDestroy.
		MainScreen.self.OpenDrawCardWnd(true);
		UnityEngine.Object.DestroyImmediate(base.gameObject);
	}

	public void CreateBuyShopWnd(object[] NoUse)
	{
		this.CloseChildWnd();
		this.m_BuyShopWnd = GData.dataLoadManager.LoadObject("BuyShopWnd", "ResGUI/ShopWnd/").GetComponent<BuyShopWnd>();
		this.m_BuyShopWnd.transform.parent = base.transform;
		// Children of this kind sit -100 in world z from this window, measured relative to its
		// current position.
		this.m_BuyShopWnd.transform.position = base.transform.position + new Vector3(0f, 0f, -100f);
		NGUITools.SetActive(this.m_BuyShopWnd.gameObject, true);
		this.m_BuyShopWnd.ObjShow(true);
	}

	public void CreateShopStreetWnd(object[] NoUse)
	{
		this.CloseChildWnd();
		this.m_ShopStreetWnd = GData.dataLoadManager.LoadObject("ShopStreetWnd", "ResGUI/ShopWnd/").GetComponent<ShopStreetWnd>();
		this.m_ShopStreetWnd.transform.parent = base.transform;
		this.m_ShopStreetWnd.transform.position = base.transform.position + new Vector3(0f, 0f, -100f);
		this.m_ShopStreetWnd.ObjShow(true);
	}

	public void CreateCharmShopWnd(object[] NoUse)
	{
		this.CloseChildWnd();
		this.m_CharmShopWnd = GData.dataLoadManager.LoadObject("CharmShopWnd", "ResGUI/CharmShopWnd/").GetComponent<CharmShopWnd>();
		this.m_CharmShopWnd.transform.parent = base.transform;
		this.m_CharmShopWnd.transform.position = base.transform.position + new Vector3(0f, 0f, -100f);
		NGUITools.SetActive(this.m_CharmShopWnd.gameObject, true);
		this.m_CharmShopWnd.ObjShow(true);
	}

	public void CreateAndOpenBuyPointWnd(object[] objs)
	{
		this.CloseChildWnd();
		this.m_BuyPointWnd = GData.dataLoadManager.LoadObject("BuyPointWnd", "ResGUI/BuyPointWnd/").GetComponent<BuyPointWnd>();
		this.m_BuyPointWnd.transform.parent = base.transform;
		// Set in local space, so the offset is -10 from this window's origin whatever its world
		// position.
		this.m_BuyPointWnd.transform.localPosition = new Vector3(0f, 0f, -10f);
		NGUITools.SetActive(this.m_BuyPointWnd.gameObject, true);
		this.m_BuyPointWnd.ObjShow(true, true);
	}

	public void CreatePvPShopWnd(object[] NoUse)
	{
		this.CloseChildWnd();
		this.m_PvPShopWnd = GData.dataLoadManager.LoadObject("PvPShopWnd", "ResGUI/MapWnd/").GetComponent<PvPShopWnd>();
		this.m_PvPShopWnd.transform.parent = base.transform;
		// Unlike the other children, this sets an absolute world position that does not depend on
		// where this window is.
		this.m_PvPShopWnd.transform.position = new Vector3(0f, 0f, -10f);
		NGUITools.SetActive(this.m_PvPShopWnd.gameObject, true);
		this.m_PvPShopWnd.ObjShow(true);
	}

	private void OnDestroy()
	{
		// Raises the global unload flag whenever the screen is destroyed, including by
		// OpenDrawCardWnd.
		GData.g_NeedUnload = true;
	}
}
