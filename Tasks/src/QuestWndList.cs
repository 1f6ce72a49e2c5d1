/*
 * Builds and drives a quest menu and a random shop screen. QuestWndList creates its menu buttons
 * once, pairing each display string with a click handler. A click passes a SubsetType to
 * MainScreen.ShowMenu, and OpenWndCallBack later creates or re-shows the matching QuestWnd or
 * EventBookWnd. RandomShopWnd builds one RandomShopObj per item ID in the player's shop flag
 * record and shows blessing-point progress and a countdown. Each RandomShopObj either posts a buy
 * packet after a yes/no dialog or hands the purchase to the select-number window's SetData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FY;
using FY.GameData;
using UnityEngine;

public class QuestWndList : MonoBehaviour
{
	public enum SubsetType : byte
	{
		QUEST_DAY_AND_ACTIVITY,
		QUEST_MAIN,
		QUEST_SUB,
		ACHIEVEMENT,
		EVENTBOOK,
		BKEVENT
	}

	public QuestWnd m_QuestWnd;

	public EventBookWnd m_EventBookWnd;

	public UIGrid m_DragPanelGrid;

	public UIDraggablePanel m_DragPanel;

	public List<MenuBtn01> m_DragMenuBtns = new List<MenuBtn01>();

	public GameObject m_ArrowObj;

	/// <summary>
	/// Button labels in display order. Entry i labels the button that gets handler i in Init, so
	/// this array and the handler arrays must keep the same order and length.
	/// </summary>
	private uint[] nStringIDs = new uint[6]
	{
		5111u,
		5112u,
		5113u,
		5114u,
		5115u,
		5118u
	};

	/// <summary>
	/// Set after the first Init builds the buttons, so later shows only refresh counters instead of
	/// adding duplicate buttons.
	/// </summary>
	private bool m_bInit;

	private bool m_bShow;

	/// <summary>
	/// Runs on every ObjShow(true). The first run loads one MenuBtn01 prefab per string ID under
	/// the grid. Later runs only call the parameterless OpenCounterObj on each existing button.
	/// </summary>
	private void Init()
	{
		if (!m_bInit)
		{
			// For JP and JPT the event book entry is dropped, leaving five labels. The handler
			// array below is shortened to match, so index i still lines up.
			if (GData.GetCountry() == GameMainObject.Country.JP || (GData.GetCountry() == GameMainObject.Country.JPT))
			{
				nStringIDs = new uint[5]
				{
					5111u,
					5112u,
					5113u,
					5114u,
					5118u
				};
			}
			UIEventListener.VoidDelegate[] handlers = ((GData.GetCountry() != GameMainObject.Country.JP && GData.GetCountry() != GameMainObject.Country.JPT) ? new UIEventListener.VoidDelegate[6]
			{
				OpenDailyQuestAndActivityList,
				OpenMainQuestList,
				OpenSubQuestList,
				OpenAchievementWnd,
				OpenEventBookWnd,
				OpenBackEventList
			} : new UIEventListener.VoidDelegate[5]
			{
				OpenDailyQuestAndActivityList,
				OpenMainQuestList,
				OpenSubQuestList,
				OpenAchievementWnd,
				OpenBackEventList
			});

			for (int i = 0; i < nStringIDs.Length; i++)
			{
				MenuBtn01 component = GData.dataLoadManager.LoadObject("MenuBtn01", "ResGUI/CommonWnd/").GetComponent<MenuBtn01>();
				component.gameObject.SetActive(true);
				component.transform.parent = m_DragPanelGrid.transform;
				component.transform.localPosition = Vector3.zero;
				component.GetComponentInChildren<MenuBtn01>().m_Text.text = _GAMEDATA_<uint, _STRINGDATA_>.GetData(nStringIDs[i]).pString;
				// The handler is added with += on a newly loaded object, so each button ends up
				// with exactly one handler from this loop.
				UIEventListener.Get(component.gameObject).onClick += handlers[i];
				m_DragMenuBtns.Add(component);
				// The counter style is chosen by position, not by subset. With the five-entry list
				// there is no index 5, so the last button falls to NONE.
				switch (i)
				{
				case 0:
					component.OpenCounterObj(MenuBtn01.CounterType.COUNTER_ADD);
					break;
				case 1:
					component.OpenCounterObj(MenuBtn01.CounterType.COUNTER);
					break;
				case 2:
					component.OpenCounterObj(MenuBtn01.CounterType.COUNTER_HEARTH);
					break;
				case 5:
					component.OpenCounterObj(MenuBtn01.CounterType.EVENT_COUNTER);
					break;
				default:
					component.OpenCounterObj(MenuBtn01.CounterType.NONE);
					break;
				}
			}
			m_DragPanelGrid.SetStartValue(true);

			m_bInit = true;
		}
		else
		{
			foreach (MenuBtn01 menuBtn in m_DragMenuBtns)
			{
				// Unity objects that have been destroyed compare equal to null, so buttons removed
				// elsewhere are skipped here.
				if (menuBtn != null)
				{
					menuBtn.OpenCounterObj();
				}
			}
		}
		m_DragPanelGrid.Reposition();
		// Four or fewer buttons hide the arrow. Nothing in this class turns it back on.
		if (m_DragMenuBtns.Count <= 4)
		{
			m_ArrowObj.SetActive(false);
		}
	}

	/// <summary>
	/// Acts on both child windows together. With bDestroy it destroys them immediately; otherwise
	/// it only deactivates them, so they can be reused. The fields are not cleared after
	/// destroying.
	/// </summary>
	private void CloseWnd(bool bDestroy)
	{
		if (m_QuestWnd != null)
		{
			if (bDestroy)
			{
				UnityEngine.Object.DestroyImmediate(m_QuestWnd.gameObject);
			}
			else
			{
				m_QuestWnd.gameObject.SetActive(false);
			}
		}
		if (m_EventBookWnd != null)
		{
			if (bDestroy)
			{
				UnityEngine.Object.DestroyImmediate(m_EventBookWnd.gameObject);
			}
			else
			{
				m_EventBookWnd.gameObject.SetActive(false);
			}
		}
	}

	public void OpenDailyQuestAndActivityList(GameObject go)
	{
		// The click is ignored while NewHandWnd.m_Self exists, its current group's uGroup is 40,
		// and this button's counter label is empty. The same test is repeated in each handler
		// below, each against its own button index.
		if (NewHandWnd.m_Self != null && NewHandWnd.m_Self.m_Group[NewHandWnd.m_Self.m_uPlayIndex].uGroup == 40 && m_DragMenuBtns[0].m_CounterLabel.text == string.Empty)
		{
			return;
		}
		OpenCWnd(SubsetType.QUEST_DAY_AND_ACTIVITY);
	}

	public void OpenMainQuestList(GameObject go)
	{
		if (NewHandWnd.m_Self != null && NewHandWnd.m_Self.m_Group[NewHandWnd.m_Self.m_uPlayIndex].uGroup == 40 && m_DragMenuBtns[1].m_CounterLabel.text == string.Empty)
		{
			return;
		}
		OpenCWnd(SubsetType.QUEST_MAIN);
	}

	public void OpenSubQuestList(GameObject go)
	{
		if (NewHandWnd.m_Self != null && NewHandWnd.m_Self.m_Group[NewHandWnd.m_Self.m_uPlayIndex].uGroup == 40 && m_DragMenuBtns[2].m_CounterLabel.text == string.Empty)
		{
			return;
		}
		OpenCWnd(SubsetType.QUEST_SUB);
	}

	public void OpenAchievementWnd(GameObject go)
	{
		if (NewHandWnd.m_Self != null && NewHandWnd.m_Self.m_Group[NewHandWnd.m_Self.m_uPlayIndex].uGroup == 40 && m_DragMenuBtns[3].m_CounterLabel.text == string.Empty)
		{
			return;
		}
		OpenCWnd(SubsetType.ACHIEVEMENT);
	}

	public void OpenEventBookWnd(GameObject go)
	{
		if (NewHandWnd.m_Self != null && NewHandWnd.m_Self.m_Group[NewHandWnd.m_Self.m_uPlayIndex].uGroup == 40 && m_DragMenuBtns[4].m_CounterLabel.text == string.Empty)
		{
			return;
		}
		OpenCWnd(SubsetType.EVENTBOOK);
	}

	public void OpenBackEventList(GameObject go)
	{
		// Uses the last button rather than a fixed index, because the back-event button sits at
		// index 5 or 4 depending on whether the event book entry exists.
		if (NewHandWnd.m_Self != null && NewHandWnd.m_Self.m_Group[NewHandWnd.m_Self.m_uPlayIndex].uGroup == 40 && m_DragMenuBtns[m_DragMenuBtns.Count - 1].m_CounterLabel.text == string.Empty)
		{
			return;
		}
		OpenCWnd(SubsetType.BKEVENT);
	}

	/// <summary>
	/// Registers a back-key entry and sets the title for the chosen subset, then hands ShowMenu the
	/// buttons, the offset (-700, 0, 0) for each, OpenWndCallBack and callObjs. The sub-window
	/// therefore opens only when ShowMenu invokes that callback. The event book registers
	/// EVENTBOOKWND as its back target; every other subset uses QUEST_WND.
	/// </summary>
	public void OpenCWnd(SubsetType Type)
	{
		// Carries the subset through ShowMenu as a boxed enum; OpenWndCallBack reads it back from
		// index 0.
		object[] callObjs = new object[1];
		switch (Type)
		{
		case SubsetType.QUEST_DAY_AND_ACTIVITY:
			callObjs[0] = SubsetType.QUEST_DAY_AND_ACTIVITY;
			MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.QUEST_LIST_WND, BackKeys.BackBtnType.QUEST_WND);
			MainScreen.self.ChangeTitleAndBg(5111u, "mainscreen_title_purple", "mainscreen_bg", "ui01");
			break;
		case SubsetType.QUEST_MAIN:
			callObjs[0] = SubsetType.QUEST_MAIN;
			MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.QUEST_LIST_WND, BackKeys.BackBtnType.QUEST_WND);
			MainScreen.self.ChangeTitleAndBg(5112u, "mainscreen_title_purple", "mainscreen_bg", "ui01");
			break;
		case SubsetType.QUEST_SUB:
			callObjs[0] = SubsetType.QUEST_SUB;
			MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.QUEST_LIST_WND, BackKeys.BackBtnType.QUEST_WND);
			MainScreen.self.ChangeTitleAndBg(5113u, "mainscreen_title_purple", "mainscreen_bg", "ui01");
			break;
		case SubsetType.ACHIEVEMENT:
			callObjs[0] = SubsetType.ACHIEVEMENT;
			MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.QUEST_LIST_WND, BackKeys.BackBtnType.QUEST_WND);
			MainScreen.self.ChangeTitleAndBg(5114u, "mainscreen_title_purple", "mainscreen_bg", "ui01");
			break;
		case SubsetType.EVENTBOOK:
			callObjs[0] = SubsetType.EVENTBOOK;
			MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.QUEST_LIST_WND, BackKeys.BackBtnType.EVENTBOOKWND);
			MainScreen.self.ChangeTitleAndBg(5115u, "mainscreen_title_purple", "mainscreen_bg", "ui01");
			break;
		case SubsetType.BKEVENT:
			callObjs[0] = SubsetType.BKEVENT;
			MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.QUEST_LIST_WND, BackKeys.BackBtnType.QUEST_WND);
			MainScreen.self.ChangeTitleAndBg(5118u, "mainscreen_title_purple", "mainscreen_bg", "ui01");
			break;
		default:
			return;
		}
		// Builds parallel arrays of equal length: one transform and one offset per button.
		MainScreen.self.ShowMenu(base.gameObject, m_DragMenuBtns.ConvertAll(p => p.transform).ToArray(), Enumerable.Repeat(new Vector3(-700f, 0f, 0f), m_DragMenuBtns.Count).ToArray(), false, false, OpenWndCallBack, callObjs);
	}

	/// <summary>
	/// Does nothing when the array is null or empty. The element is unboxed as byte, which the
	/// runtime allows because byte is SubsetType's underlying type, and is then cast back to the
	/// enum.
	/// </summary>
	public void OpenWndCallBack(object[] callObjs)
	{
		if (callObjs != null && callObjs.Length != 0)
		{
			OpenWndCallBack((SubsetType)(byte)callObjs[0]);
		}
	}

	/// <summary>
	/// Switching to a quest subset while the event book exists calls CloseWnd(false), which also
	/// deactivates the quest window. CreateQuestWnd then reactivates it. Opening the event book
	/// applies the same rule the other way round.
	/// </summary>
	public void OpenWndCallBack(SubsetType type)
	{
		switch (type)
		{
		case SubsetType.QUEST_DAY_AND_ACTIVITY:
			if (m_EventBookWnd != null)
			{
				CloseWnd(false);
			}
			CreateQuestWnd(QuestWnd.WndType.QUEST_DAY_ACTIVITY);
			break;
		case SubsetType.QUEST_MAIN:
			if (m_EventBookWnd != null)
			{
				CloseWnd(false);
			}
			CreateQuestWnd(QuestWnd.WndType.MAIN);
			break;
		case SubsetType.QUEST_SUB:
			if (m_EventBookWnd != null)
			{
				CloseWnd(false);
			}
			CreateQuestWnd(QuestWnd.WndType.SUB);
			break;
		case SubsetType.ACHIEVEMENT:
			if (m_EventBookWnd != null)
			{
				CloseWnd(false);
			}
			CreateQuestWnd(QuestWnd.WndType.ACHIEVEMENT);
			break;
		case SubsetType.EVENTBOOK:
			if (m_QuestWnd != null)
			{
				CloseWnd(false);
			}
			CreateEventBookWnd();
			break;
		case SubsetType.BKEVENT:
			if (m_EventBookWnd != null)
			{
				CloseWnd(false);
			}
			CreateQuestWnd(QuestWnd.WndType.BK_EVENT);
			break;
		}
	}

	/// <summary>
	/// The QuestWnd prefab is loaded only once and placed at local z -10 under this object. Every
	/// call resets its type and activates it, so one instance serves all quest subsets.
	/// </summary>
	public void CreateQuestWnd(QuestWnd.WndType Type)
	{
		if (m_QuestWnd == null)
		{
			m_QuestWnd = GData.dataLoadManager.LoadObject("QuestWnd", "ResGUI/QuestWnd/").GetComponent<QuestWnd>();
			m_QuestWnd.transform.parent = base.transform;
			m_QuestWnd.transform.localPosition = new Vector3(0f, 0f, -10f);
		}
		m_QuestWnd.SetWndType(Type);
		m_QuestWnd.gameObject.SetActive(true);
		m_QuestWnd.ObjShow(true);
	}

	/// <summary>
	/// Only a new instance is explicitly activated. An existing instance that CloseWnd(false)
	/// deactivated gets ObjShow(true) alone here.
	/// </summary>
	public void CreateEventBookWnd()
	{
		if (m_EventBookWnd == null)
		{
			m_EventBookWnd = GData.dataLoadManager.LoadObject("EventBookWnd", "ResGUI/EventBookWnd/").GetComponent<EventBookWnd>();
			m_EventBookWnd.transform.parent = base.transform;
			m_EventBookWnd.transform.localPosition = new Vector3(0f, 0f, -10f);
			NGUITools.SetActive(m_EventBookWnd.gameObject, true);
			m_EventBookWnd.ObjShow(true);
		}
		else
		{
			m_EventBookWnd.ObjShow(true);
		}
	}

	/// <summary>
	/// Showing sets the title, plays the BGM, runs Init and passes the buttons to ShowMenu with
	/// offset (700, 0, 0) and no callback. Hiding only deactivates this object and leaves the child
	/// windows as they are.
	/// </summary>
	public void ObjShow(bool bShow)
	{
		m_bShow = bShow;
		if (bShow)
		{
			if (!base.gameObject.activeSelf)
			{
				base.gameObject.SetActive(true);
			}
			MainScreen.self.ChangeTitleAndBg(5101u, "mainscreen_title_purple", "mainscreen_bg", "ui01");
			GData.soundManager.PlayBgm("05_lvup_take01", "ResDATA/BGM", false);
			Init();
			MainScreen.self.ShowMenu(base.gameObject, m_DragMenuBtns.ConvertAll(p => p.transform).ToArray(), Enumerable.Repeat(new Vector3(700f, 0f, 0f), m_DragMenuBtns.Count).ToArray(), true, false, null, null);
		}
		else if (base.gameObject.activeSelf)
		{
			base.gameObject.SetActive(false);
		}
	}
}
public class RandomShopObj : MonoBehaviour
{
	/// <summary>
	/// Called when a purchase needs a quantity choice. RandomShopWnd supplies SelectNumWnd.SetData.
	/// </summary>
	public delegate void OpenSelectNumWnd(_SHOPDATA_ ShopData, _SHOPDATA_.Currency CurrencyType, uint uIndex);

	public GameObject m_BuyBtn;

	public GameObject m_SaleOut;

	public UISprite m_Icon;

	public uint m_Index;

	private _SHOPDATA_.Currency m_CurrencyType;

	private _SHOPDATA_ m_ShopData;

	public OpenSelectNumWnd m_OpenSelectNumWnd;

	private void Start()
	{
		// Assigning with = replaces any existing click handlers on the buy button.
		UIEventListener.Get(m_BuyBtn).onClick = IsBuyShopItem;
	}

	/// <summary>
	/// Loads the slot prefab under Parent at local z -10 and fills it. SetData runs before
	/// m_CurrencyType and the callback are stored, so SetData must rely on its own CurrencyType
	/// argument.
	/// </summary>
	public static RandomShopObj Create(Transform Parent, _SHOPDATA_ ShopData, OpenSelectNumWnd OpenSelectNumWnd, _SHOPDATA_.Currency CurrencyType, uint uIndex = 0u)
	{
		RandomShopObj component = GData.dataLoadManager.LoadObject("RandomShopObj", "ResGUI/RandomShopWnd/").GetComponent<RandomShopObj>();
		component.transform.parent = Parent;
		component.transform.localPosition = new Vector3(0f, 0f, -10f);
		NGUITools.SetActive(component.gameObject, true);
		component.SetData(ShopData, CurrencyType, uIndex);
		component.m_OpenSelectNumWnd = OpenSelectNumWnd;
		component.m_CurrencyType = CurrencyType;
		return component;
	}

	/// <summary>
	/// The icon is always set. Sold-out state applies only to CURRENCY_ALWAYS and only to indexes 0
	/// to 4, where slot i checks bit 1 &lt;&lt; i of lGetFlag. For example, lGetFlag 5 (binary 101)
	/// marks slots 0 and 2 sold out and disables their buy colliders. Other indexes keep the
	/// prefab's state.
	/// </summary>
	private void SetData(_SHOPDATA_ ShopData, _SHOPDATA_.Currency CurrencyType, uint uIndex = 0u)
	{
		m_Index = uIndex;
		m_ShopData = ShopData;
		m_Icon.LoadAndSetIconEx(m_ShopData.pIcon, "item_icon", "ResDATA/ICON/", true, false);
		if (CurrencyType != _SHOPDATA_.Currency.CURRENCY_ALWAYS)
		{
			return;
		}
		switch (uIndex)
		{
		case 0u:
			if ((GData.PlayerParams.m_DBShopFlag.lGetFlag & 1) != 0)
			{
				m_SaleOut.SetActive(true);
				m_BuyBtn.gameObject.collider.enabled = false;
			}
			else
			{
				m_SaleOut.SetActive(false);
				m_BuyBtn.gameObject.collider.enabled = true;
			}
			break;
		case 1u:
			if ((GData.PlayerParams.m_DBShopFlag.lGetFlag & 2) != 0)
			{
				m_SaleOut.SetActive(true);
				m_BuyBtn.gameObject.collider.enabled = false;
			}
			else
			{
				m_SaleOut.SetActive(false);
				m_BuyBtn.gameObject.collider.enabled = true;
			}
			break;
		case 2u:
			if ((GData.PlayerParams.m_DBShopFlag.lGetFlag & 4) != 0)
			{
				m_SaleOut.SetActive(true);
				m_BuyBtn.gameObject.collider.enabled = false;
			}
			else
			{
				m_SaleOut.SetActive(false);
				m_BuyBtn.gameObject.collider.enabled = true;
			}
			break;
		case 3u:
			if ((GData.PlayerParams.m_DBShopFlag.lGetFlag & 8) != 0)
			{
				m_SaleOut.SetActive(true);
				m_BuyBtn.gameObject.collider.enabled = false;
			}
			else
			{
				m_SaleOut.SetActive(false);
				m_BuyBtn.gameObject.collider.enabled = true;
			}
			break;
		case 4u:
			if ((GData.PlayerParams.m_DBShopFlag.lGetFlag & 16) != 0)
			{
				m_SaleOut.SetActive(true);
				m_BuyBtn.gameObject.collider.enabled = false;
			}
			else
			{
				m_SaleOut.SetActive(false);
				m_BuyBtn.gameObject.collider.enabled = true;
			}
			break;
		}
	}

	/// <summary>
	/// Point and always-currency items first check the price against GetPoints and show note 1216
	/// if it is too high. Point items whose effect is not ADD_ITEM get a yes/no dialog that posts
	/// BuyShopItem on yes. Everything else, including affordable always-currency items, goes to the
	/// select-number callback.
	/// </summary>
	private void IsBuyShopItem(GameObject Obj)
	{
		if ((m_CurrencyType == _SHOPDATA_.Currency.CURRENCY_POINT || m_CurrencyType == _SHOPDATA_.Currency.CURRENCY_ALWAYS) && m_ShopData.uPrice > GData.PlayerParams.GetPoints())
		{
			MainScreen.SendNote(1216u);
		}
		else if (m_CurrencyType == _SHOPDATA_.Currency.CURRENCY_POINT && m_ShopData.Effect != _SHOPDATA_.EffectType.ADD_ITEM)
		{
			// Shop IDs 201 and 211 add two lines to the dialog: the current hero or item limit,
			// then the shop-added amount against nNumLimit. Any other ID names the item with a
			// count of "1".
			if (m_ShopData.id == 201)
			{
				AlertYesNo.Create(GData.m_MainPanel.transform, new Vector3(0f, 0f, -1500f), string.Format(_GAMEDATA_<uint, _STRINGDATA_>.GetData(4923u).pString, m_ShopData.uPrice + _GAMEDATA_<uint, _STRINGDATA_>.GetData(102u).pString, m_ShopData.pName) + "\n" + _GAMEDATA_<uint, _STRINGDATA_>.GetData(1229u).pString + GData.PlayerParams.GetHeroLimit() + "\n" + _GAMEDATA_<uint, _STRINGDATA_>.GetData(1230u).pString + GData.PlayerParams.GetShopItemAddHeroLimit() + "/" + m_ShopData.nNumLimit, BuyShopItem, null, _GAMEDATA_<uint, _STRINGDATA_>.GetData(46u).pString, _GAMEDATA_<uint, _STRINGDATA_>.GetData(47u).pString, true, false, false);
			}
			else if (m_ShopData.id == 211)
			{
				AlertYesNo.Create(GData.m_MainPanel.transform, new Vector3(0f, 0f, -1500f), string.Format(_GAMEDATA_<uint, _STRINGDATA_>.GetData(4923u).pString, m_ShopData.uPrice + _GAMEDATA_<uint, _STRINGDATA_>.GetData(102u).pString, m_ShopData.pName) + "\n" + _GAMEDATA_<uint, _STRINGDATA_>.GetData(1229u).pString + GData.PlayerParams.GetItemLimit() + "\n" + _GAMEDATA_<uint, _STRINGDATA_>.GetData(1230u).pString + GData.PlayerParams.GetShopItemAddItemLimit() + "/" + m_ShopData.nNumLimit, BuyShopItem, null, _GAMEDATA_<uint, _STRINGDATA_>.GetData(46u).pString, _GAMEDATA_<uint, _STRINGDATA_>.GetData(47u).pString, true, false, false);
			}
			else
			{
				AlertYesNo.Create(GData.m_MainPanel.transform, new Vector3(0f, 0f, -1500f), string.Format(_GAMEDATA_<uint, _STRINGDATA_>.GetData(4923u).pString, m_ShopData.uPrice + _GAMEDATA_<uint, _STRINGDATA_>.GetData(102u).pString, "1" + _GAMEDATA_<uint, _STRINGDATA_>.GetData(4905u).pString + m_ShopData.pName), BuyShopItem, null, _GAMEDATA_<uint, _STRINGDATA_>.GetData(46u).pString, _GAMEDATA_<uint, _STRINGDATA_>.GetData(47u).pString, true, false, false);
			}
		}
		else
		{
			m_OpenSelectNumWnd(m_ShopData, m_CurrencyType, m_Index);
		}
	}

	/// <summary>
	/// Posts a single-unit purchase with currency code 1 for this slot's shop ID. No local state
	/// changes here.
	/// </summary>
	private void BuyShopItem()
	{
		FY.NetworkTasks.NetworkTask.PostPacket(new TELRELIN.Network.Protocols.GameClient.GameServer.C2M_BuyShopItem
		{
			cCurrency = 1,
			uCount = 1u,
			uShopID = m_ShopData.id
		});
	}
}

public class RandomShopWnd : GeneralWnd<RandomShopWnd>
{
	private bool m_bInit;

	private bool m_bShow;

	/// <summary>
	/// Slots keyed by their index in uItemIDs. It is filled once by CreateShopObj.
	/// </summary>
	private Dictionary<uint, RandomShopObj> m_ShopObjList = new Dictionary<uint, RandomShopObj>();

	public DrawCardAnim m_DrawCardAnim;

	public Transform[] m_ShopObjPos;

	public SelectNumWnd m_SelectNumWnd;

	public GameObject m_GetGiftBtn;

	public UILabel m_BlessingPoint;

	public UILabel m_OpenTimeCounter;

	public UISprite m_BlessingPointBar;

	public UISprite m_BlessingItemPic;

	private MapHeroObj Rabbit;

	public TELRELIN.Network.Protocols.GameClient.GameServer.DB_SHOP_FLAG m_DbShopFlag;

	/// <summary>
	/// Close time in server ticks, copied from the shop flag on each Init and used by Update for
	/// the countdown.
	/// </summary>
	private long m_lCloseTime;

	private void Start()
	{
		UIEventListener.Get(m_GetGiftBtn).onClick = GetBlessingGift;
	}

	/// <summary>
	/// Runs every frame. Remaining ticks become a DateTime formatted HH:mm:ss, so only the
	/// time-of-day part shows: 90 minutes reads 01:30:00, and 25 hours reads 01:00:00. Once server
	/// time passes the close time, the text stays at 00:00:00.
	/// </summary>
	private void Update()
	{
		string text = ((GData.PlayerParams.GetServerTimeTicks() > m_lCloseTime) ? "00:00:00" : new DateTime(m_lCloseTime - GData.PlayerParams.GetServerTimeTicks()).ToString("HH:mm:ss"));
		m_OpenTimeCounter.text = string.Format(_STRINGDATA_.GetString(3709u), text);
	}

	/// <summary>
	/// The flag and close time are refreshed on every show, but the icon, slots and blessing
	/// display are built only on the first call. On later shows they keep the values from that
	/// first call.
	/// </summary>
	private void Init()
	{
		m_DbShopFlag = GData.PlayerParams.m_DBShopFlag;
		m_lCloseTime = m_DbShopFlag.lCloseTime;
		if (!m_bInit)
		{
			// Shop entry 9100's nEffectAdd is used as the item ID for the blessing reward icon.
			// GetBlessingGift reads the same entry.
			_SHOPDATA_ data = _GAMEDATA_<uint, _SHOPDATA_>.GetData(9100u);
			_ITEMDATA_ itemData = _GAMEDATA_<uint, _ITEMDATA_>.GetData((uint)data.nEffectAdd);
			m_BlessingItemPic.LoadAndSetIconEx(itemData.pIcon, "item_icon", "ResDATA/ICON/", true, false);
			CreateShopObj();
			// 30 points is the claim threshold. Below it the count is wrapped in NGUI colour
			// markup to show red.
			if (m_DbShopFlag.uBlessingPoint >= 30)
			{
				m_BlessingPoint.text = m_DbShopFlag.uBlessingPoint.ToString() + "/" + 30u;
			}
			else
			{
				m_BlessingPoint.text = "[FF0000]" + m_DbShopFlag.uBlessingPoint.ToString() + "[-]/" + 30u;
			}
			// The bar fill is uBlessingPoint / 30 after a round trip through percent. For example,
			// 12 points gives 40 and then a fill of 0.4; 45 points gives 1.5.
			float fPercent = m_DbShopFlag.uBlessingPoint * 100f / 30f;
			m_BlessingPointBar.fillAmount = fPercent / 100f;
			m_bInit = true;
		}
	}

	/// <summary>
	/// Toggles visibility based on the last requested state.
	/// </summary>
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
			if (!base.gameObject.activeSelf)
			{
				base.gameObject.SetActive(true);
			}
			MainScreen.self.ChangeTitleAndBg(1203u, "mainscreen_title", "mainscreen_bg", "ui01");
			GData.soundManager.PlayBgm("05_lvup_take01", "ResDATA/BGM", false);
			Init();
		}
		else if (base.gameObject.activeSelf)
		{
			base.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// One slot per entry in uItemIDs, parented to m_ShopObjPos[i], so m_ShopObjPos needs at least
	/// that many entries. Find returns null when an ID is not in g_RandomShopList. Dictionary.Add
	/// throws on a repeated key, which is why this runs only under the m_bInit guard.
	/// </summary>
	private void CreateShopObj()
	{
		for (int i = 0; i < m_DbShopFlag.uItemIDs.Length; i++)
		{
			_SHOPDATA_ ShopData = _SHOPDATA_.g_RandomShopList.Find((_SHOPDATA_ x) => x.id == m_DbShopFlag.uItemIDs[i]);
			m_ShopObjList.Add((uint)i, RandomShopObj.Create(m_ShopObjPos[i], ShopData, m_SelectNumWnd.SetData, _SHOPDATA_.Currency.CURRENCY_ALWAYS, (uint)i));
		}
	}

	/// <summary>
	/// Only one draw animation exists at a time; any earlier one is destroyed first. The back keys
	/// stay hidden until the animation calls CloseDrawCardAnim.
	/// </summary>
	public void M2C_DrawCard(TELRELIN.Network.Protocols.GameClient.GameServer.DB_HERO_DATA[] heroDBData)
	{
		if (m_DrawCardAnim != null)
		{
			UnityEngine.Object.Destroy(m_DrawCardAnim.gameObject);
		}
		MainScreen.self.m_BackKeys.gameObject.SetActive(false);
		m_DrawCardAnim = DrawCardAnim.Create(base.transform, new Vector3(0f, 0f, -450f), heroDBData, CloseDrawCardAnim);
	}

	/// <summary>
	/// Restores the back keys hidden in M2C_DrawCard and asks the main task to refresh its buy-item
	/// windows.
	/// </summary>
	public void CloseDrawCardAnim()
	{
		MainScreen.self.m_BackKeys.gameObject.SetActive(true);
		Oblefen.Tasks.MainTask.m_MainTask.RefreshAllBuyItemWnd();
	}

	/// <summary>
	/// Uses the blessing count from the copy taken at the last Init. Under 30 points,
	/// AlertWnd.m_Self is cleared before note 3706 is sent. Otherwise a yes/no dialog names the
	/// reward item and the 30-point cost.
	/// </summary>
	private void GetBlessingGift(GameObject Obj)
	{
		if (m_DbShopFlag.uBlessingPoint < 30)
		{
			AlertWnd.m_Self = null;
			MainScreen.SendNote(3706u);
			return;
		}
		_SHOPDATA_ data = _GAMEDATA_<uint, _SHOPDATA_>.GetData(9100u);
		_ITEMDATA_ itemData = _GAMEDATA_<uint, _ITEMDATA_>.GetData((uint)data.nEffectAdd);
		AlertYesNo.Create(GData.m_MainPanel.transform, new Vector3(0f, 0f, -1500f), string.Format(_GAMEDATA_<uint, _STRINGDATA_>.GetData(3707u).pString, 30u, itemData.pName), BuyShopItem, null, _GAMEDATA_<uint, _STRINGDATA_>.GetData(46u).pString, _GAMEDATA_<uint, _STRINGDATA_>.GetData(47u).pString, true, false, false);
	}

	/// <summary>
	/// Claims the blessing reward by posting shop ID 9100 with currency code 7 and a count of 1.
	/// </summary>
	private void BuyShopItem()
	{
		FY.NetworkTasks.NetworkTask.PostPacket(new TELRELIN.Network.Protocols.GameClient.GameServer.C2M_BuyShopItem
		{
			cCurrency = 7,
			uCount = 1u,
			uShopID = 9100u
		});
	}
}
