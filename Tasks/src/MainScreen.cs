/*
 * Builds and runs the main screen. The one live MainScreen sits in the static self: it loads its
 * BackKeys in Awake, wires its buttons in Start, and opens the shop, quest, draw-card and friend
 * windows as its children. It fills its labels, the review list and the top-three slots from data
 * passed in. Each window opened from a main-screen button is pushed onto BackKeys as a pair of
 * parent and child types. The back button or Escape pops the top pair, closes the child and shows
 * the parent again. The small classes at the end hold static lists, flags and window parts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FY.GameData;
using TELRELIN.Network.Protocols.GameClient.GameServer;

/// <summary>
/// 主畫面: the player's name, level and points, the marquee, the title bar, and the buttons that
/// open the shops and the quest menu.
/// </summary>
public class MainScreen : MonoBehaviour
{
    public delegate void CallBack(object[] args);

    /// <summary>
    /// Set in Awake and cleared in OnDestroy only while it still points here. BackKeys reads it to
    /// find the windows to close and show.
    /// </summary>
    public static MainScreen self;

    /// <summary>
    /// NonSerialized, so Unity never stores these references in the prefab. They are filled at run
    /// time when the windows open.
    /// </summary>
    [NonSerialized] public BackKeys m_BackKeys;
    [NonSerialized] public RecoverApWnd m_RecoverApWnd;
    [NonSerialized] public NewHandWnd m_NewHandWnd;
    [NonSerialized] public DrawCardWnd m_DrawCardWnd;
    [NonSerialized] public ShopWnd m_ShopWnd;
    [NonSerialized] public QuestWndList m_QuestWndList;

    public UILabel m_Title;
    public UISprite m_TitleBg;
    public UISprite m_Bg;
    public UILabel m_NameLabel;
    public UILabel m_LevelLabel;
    public UILabel m_PointLabel;
    public UILabel m_MarqueeLabel;
    public GameObject m_ShopBtn;
    public GameObject m_ShopStreetBtn;
    public GameObject m_RandomShopBtn;
    public GameObject m_QuestBtn;
    public GameObject m_PvPReviewBtn;
    public GameObject m_RankingBtn;
    public GameObject m_HeroSelectBtn;
    public UIGrid m_PvPReviewGrid;
    public TopThreeObj[] m_TopThree;

    /// <summary>
    /// Seconds a ShowMenu slide takes, unless the slide is immediate.
    /// </summary>
    private float m_fSlideTime = 0.2f;

    public static MainScreen Create()
    {
        MainScreen screen = GData.dataLoadManager.LoadObject("MainScreen", "ResGUI/MainScreen/").GetComponent<MainScreen>();
        screen.transform.parent = GData.m_MainPanel.transform;
        screen.transform.localPosition = Vector3.zero;
        NGUITools.SetActive(screen.gameObject, true);
        return screen;
    }

    void Awake()
    {
        self = this;
        // Loaded in Awake, before Start wires the buttons that push onto it.
        m_BackKeys = GData.dataLoadManager.LoadObject("BackKeys", "ResGUI/MainScreen/").GetComponent<BackKeys>();
        m_BackKeys.transform.parent = transform;
    }

    void Start()
    {
        UIEventListener.Get(m_ShopBtn).onClick = OpenShopWnd;
        UIEventListener.Get(m_ShopStreetBtn).onClick = OpenShopStreetWnd;
        UIEventListener.Get(m_RandomShopBtn).onClick = OpenRandomShopWnd;
        UIEventListener.Get(m_QuestBtn).onClick = OpenQuestWndList;
        // These two buttons only post requests, with no callback. The replies reach the other
        // tasks as network message 20000.
        UIEventListener.Get(m_PvPReviewBtn).onClick = go => FY.NetworkTasks.NetworkTask.PostPacket(new C2M_GetPvPReview());
        UIEventListener.Get(m_RankingBtn).onClick = go => FY.NetworkTasks.NetworkTask.PostPacket(new C2M_LoadLevelRankTable());
        UIEventListener.Get(m_HeroSelectBtn).onClick = OpenHeroSelect;
        // Starts with the same title and background that ShowWnd restores for MAIN_WND.
        ChangeTitleAndBg(501, "mainscreen_title", "mainscreen_bg", "ui01");
    }

    void OnDestroy()
    {
        if (self == this)
            self = null;
    }

    public void Refresh()
    {
        // Reads the current player data on every call. The level is formatted with the string of
        // ID 503, and the marquee texts are joined with two spaces.
        PlayerDBData data = GData.PlayerParams.m_SelfData;
        m_NameLabel.text = data.pName;
        m_LevelLabel.text = string.Format(_STRINGDATA_.GetString(503), data.nLevel);
        m_PointLabel.text = GData.PlayerParams.GetPoints().ToString();
        m_MarqueeLabel.text = string.Join("  ", MarqueeWnd.m_Marquees.ToArray());
    }

    #region 主畫面按鈕
    void OpenShopWnd(GameObject go)
    {
        // The shop window is loaded once, at z -100, and kept. Later clicks show the same window.
        if (m_ShopWnd == null)
        {
            m_ShopWnd = GData.dataLoadManager.LoadObject("ShopWnd", "ResGUI/ShopWnd/").GetComponent<ShopWnd>();
            m_ShopWnd.transform.parent = transform;
            m_ShopWnd.transform.localPosition = new Vector3(0, 0, -100);
        }
        // PlayBack uses this pair: closing SHOP_WND hides this window, and MAIN_WND restores the
        // main title.
        m_BackKeys.AddWnd(BackKeys.BackBtnType.MAIN_WND, BackKeys.BackBtnType.SHOP_WND);
        m_ShopWnd.ObjShow(true);
    }

    void OpenShopStreetWnd(GameObject go)
    {
        // Unlike the shop window, a new street window is loaded on every click. Going back
        // destroys it through ShopStreetWnd.DestroyWnd.
        ShopStreetWnd wnd = GData.dataLoadManager.LoadObject("ShopStreetWnd", "ResGUI/ShopWnd/").GetComponent<ShopStreetWnd>();
        wnd.transform.parent = transform;
        wnd.transform.localPosition = new Vector3(0, 0, -100);
        m_BackKeys.AddWnd(BackKeys.BackBtnType.MAIN_WND, BackKeys.BackBtnType.SHOP_STREET_WND);
        wnd.ObjShow(true);
    }

    void OpenRandomShopWnd(GameObject go)
    {
        // GeneralWnd.Create replaces any random shop already open, so only one exists.
        RandomShopWnd.Create("RandomShopWnd", "ResGUI/RandomShopWnd/");
        RandomShopWnd.m_Self.transform.parent = transform;
        RandomShopWnd.m_Self.transform.localPosition = new Vector3(0, 0, -100);
        m_BackKeys.AddWnd(BackKeys.BackBtnType.MAIN_WND, BackKeys.BackBtnType.RANDOMSHOP_WND);
        RandomShopWnd.m_Self.ObjShow(true);
    }

    void OpenQuestWndList(GameObject go)
    {
        if (m_QuestWndList == null)
        {
            m_QuestWndList = GData.dataLoadManager.LoadObject("QuestWndList", "ResGUI/QuestWnd/").GetComponent<QuestWndList>();
            m_QuestWndList.transform.parent = transform;
            m_QuestWndList.transform.localPosition = new Vector3(0, 0, -100);
        }
        m_BackKeys.AddWnd(BackKeys.BackBtnType.MAIN_WND, BackKeys.BackBtnType.QUEST_LIST_WND);
        m_QuestWndList.ObjShow(true);
    }

    void OpenHeroSelect(GameObject go)
    {
        m_BackKeys.AddWnd(BackKeys.BackBtnType.MAIN_WND, BackKeys.BackBtnType.HERO_SELECT_WND);
        AlertHeroSelectWnd.Create(transform, new Vector3(0, 0, -1000), HeroSelectWnd.WndSize.ROWS_4, 1, HeroSelectWnd.HeroNumType.ALL, OnHeroSelected, HeroSelectWnd.FilterType.NONE);
    }

    void OnHeroSelected(List<DB_HERO_DATA> heroes)
    {
        // Each call opens an alert listing the selected names, one per line. A hero missing from
        // the table shows its ID, and an empty selection gives empty text.
        List<string> names = new List<string>();
        foreach (DB_HERO_DATA hero in heroes)
        {
            _HERODATA_ data = _HERODATA_.GetData(hero.uXID);
            names.Add(data == null ? hero.uXID.ToString() : data.pName);
        }
        AlertWnd.Create(GData.m_MainPanel.transform, new Vector3(0, 0, -1500), string.Join("\n", names.ToArray()), null);
    }

    /// <summary>
    /// 戰報: one PvPReviewObj a report, the newest first.
    /// </summary>
    public void ShowPvPReview(PVP_REVIEW_DATA[] reviews)
    {
        // Old entries are destroyed immediately, walking backwards so the indices stay valid.
        // Reposition below then lays out only the new reports.
        for (int i = m_PvPReviewGrid.transform.childCount - 1; i >= 0; --i)
            DestroyImmediate(m_PvPReviewGrid.transform.GetChild(i).gameObject);
        foreach (PVP_REVIEW_DATA review in reviews)
            PvPReviewObj.Create(m_PvPReviewGrid.transform, Vector3.zero, review);
        m_PvPReviewGrid.Reposition();
    }

    /// <summary>
    /// 等級排行: the top three.
    /// </summary>
    public void ShowLevelRanking(RANKING_DATA[] ranks)
    {
        // Always fills three slots. Example: with two ranks, slots 0 and 1 show them, and slot 2
        // gets hero 0 and empty texts.
        for (int i = 0; i < 3; ++i)
        {
            if (i < ranks.Length)
                m_TopThree[i].SetData(ranks[i].uHeroID, ranks[i].pName, string.Format(_STRINGDATA_.GetString(503), ranks[i].nLevel), _STRINGDATA_.GetString(5270), ranks[i].nLevel.ToString());
            else
                m_TopThree[i].SetData(0, string.Empty, string.Empty, string.Empty, string.Empty);
        }
    }
    #endregion

    /// <summary>
    /// 標題: the title bar shows the string's text, with its sprites.
    /// </summary>
    public void ChangeTitleAndBg(uint uStringID, string pTitleSprite, string pBgSprite = "mainscreen_bg", string pAtlas = "ui01")
    {
        m_Title.text = _STRINGDATA_.GetString(uStringID);
        // Both sprites come from the same atlas, loaded from ResDATA/ATLAS/.
        m_TitleBg.SetIconEx(pTitleSprite, pAtlas, "ResDATA/ATLAS/");
        m_Bg.SetIconEx(pBgSprite, pAtlas, "ResDATA/ATLAS/");
    }

    /// <summary>
    /// Slides each item by its offset: in (from its place plus the offset back to its place) or
    /// out (from its place by the offset); then calls back with the args.
    /// </summary>
    public void ShowMenu(GameObject owner, Transform[] items, Vector3[] offsets, bool bSlideIn, bool bImmediate, CallBack callBack, object[] args)
    {
        // With bImmediate the time is 0. The coroutine then sets the end positions and calls back
        // before StartCoroutine returns.
        StartCoroutine(Slide(items, offsets, bSlideIn, bImmediate ? 0f : m_fSlideTime, callBack, args));
    }

    IEnumerator Slide(Transform[] items, Vector3[] offsets, bool bSlideIn, float fTime, CallBack callBack, object[] args)
    {
        // The start and end points are taken once, from where the items stand now. Example: an
        // item at (0,0,0) with offset (300,0,0) slides in from (300,0,0) to (0,0,0), or slides out
        // from (0,0,0) to (300,0,0). offsets must be at least as long as items.
        Vector3[] from = new Vector3[items.Length];
        Vector3[] to = new Vector3[items.Length];
        for (int i = 0; i < items.Length; ++i)
        {
            from[i] = bSlideIn ? items[i].localPosition + offsets[i] : items[i].localPosition;
            to[i] = bSlideIn ? items[i].localPosition : items[i].localPosition + offsets[i];
        }
        float fStart = Time.time;
        // The loop never runs when fTime is 0, so the division below never divides by zero.
        // Time.time is scaled game time.
        while (Time.time - fStart < fTime)
        {
            for (int i = 0; i < items.Length; ++i)
                if (items[i] != null)
                    items[i].localPosition = Vector3.Lerp(from[i], to[i], (Time.time - fStart) / fTime);
            yield return null;
        }
        // The last pass of the loop stops short of the end, so this step puts each item exactly on
        // its end point before the callback.
        for (int i = 0; i < items.Length; ++i)
            if (items[i] != null)
                items[i].localPosition = to[i];
        if (callBack != null)
            callBack(args);
    }

    /// <summary>
    /// 提示: a short note with the string's text, gone after two seconds.
    /// </summary>
    public static void SendNote(uint uStringID)
    {
        GameObject note = GData.dataLoadManager.LoadObject("NoteObj", "ResGUI/CommonWnd/");
        // Parented to the main panel, not to the screen, and timed by a coroutine on the game main
        // object. So SendNote works without a main screen, and the note outlives it.
        note.transform.parent = GData.m_MainPanel.transform;
        note.transform.localPosition = new Vector3(0, 0, -1800);
        note.GetComponentInChildren<UILabel>().text = _STRINGDATA_.GetString(uStringID);
        Debug.Log("[note] " + _STRINGDATA_.GetString(uStringID));
        GData.gameMainObject.StartCoroutine(DestroyNote(note));
    }

    static IEnumerator DestroyNote(GameObject note)
    {
        yield return new WaitForSeconds(2f);
        Destroy(note);
    }

    public void CreateAndOpenBuyPointWnd()
    {
        BuyPointWnd.Create("BuyPointWnd", "ResGUI/BuyPointWnd/");
        BuyPointWnd.m_Self.transform.parent = transform;
        BuyPointWnd.m_Self.transform.localPosition = new Vector3(0, 0, -110);
        BuyPointWnd.m_Self.ObjShow(true);
    }

    public void OpenRecoverApWnd(GameObject parent, Vector3 pos)
    {
        // Only the reference is kept here. BackKeys plays the window's tween backwards and
        // forwards for RECOVER_AP_WND.
        m_RecoverApWnd = RecoverApWnd.Create(parent.transform, pos);
    }

    public void OpenDrawCardWnd(bool bShow)
    {
        // Loaded once, then only shown or hidden. Once BackKeys destroys it for DRAW_CARD_WND, the
        // Unity null check is true and the next call loads it again.
        if (m_DrawCardWnd == null)
        {
            m_DrawCardWnd = GData.dataLoadManager.LoadObject("DrawCardWnd", "ResGUI/DrawCardWnd/").GetComponent<DrawCardWnd>();
            m_DrawCardWnd.transform.parent = transform;
            m_DrawCardWnd.transform.localPosition = new Vector3(0, 0, -100);
        }
        m_DrawCardWnd.gameObject.SetActive(bShow);
        // Only showing changes the title. Hiding leaves whatever title is set.
        if (bShow)
            ChangeTitleAndBg(1201, "mainscreen_title", "mainscreen_bg", "ui01");
    }

    public void OpenAnnounceWnd(object obj)
    {
        AnnounceWnd.Create("AnnounceWnd", "ResGUI/CommonWnd/");
        AnnounceWnd.m_Self.transform.parent = transform;
        AnnounceWnd.m_Self.transform.localPosition = new Vector3(0, 0, -1500);
        // The content is copied from PlayerParams.pAnnounce when the window opens.
        AnnounceWnd.m_Self.m_Content.text = GData.PlayerParams.pAnnounce;
    }

    /// <summary>
    /// 戰報重播: the battle window with both teams' figures, the result and the rank change.
    /// </summary>
    public void BeforeOpenPvPBattleWnd(FY.Battle.CHeroData[] players, FY.Battle.CHeroData[] defenders, uint[] playerTech, uint[] defenderTech, int nSeed, bool bResult, int nRankChange)
    {
        PvPBattleWnd.Create("PvPBattleWnd", "ResGUI/MapWnd/");
        PvPBattleWnd.m_Self.transform.parent = transform;
        PvPBattleWnd.m_Self.transform.localPosition = new Vector3(0, 0, -500);
        PvPBattleWnd.m_Self.SetData(players, defenders, nSeed, bResult, nRankChange);
    }

    public void OpenFindFriendWnd(FriendWnd.WndType type)
    {
        FriendWnd.Create("FriendWnd", "ResGUI/FriendWnd/");
        FriendWnd.m_Self.transform.parent = transform;
        FriendWnd.m_Self.transform.localPosition = new Vector3(0, 0, -100);
        FriendWnd.m_Self.SetType(type);
    }
}

/// <summary>
/// 返回鍵: each opened window is pushed with the window it was opened from; going back closes the
/// top one and shows its parent again. The device back key (Escape) does the same.
/// </summary>
public class BackKeys : MonoBehaviour
{
    public enum BackBtnType
    {
        MAIN_WND,
        SHOP_WND,
        SHOP_STREET_WND,
        BUY_SHOP_WND,
        CHARM_SHOP_WND,
        PVP_WND_SHOP,
        PVE_SHOP_WND,
        RANDOMSHOP_WND,
        SELECT_NUM_WND,
        DRAW_CARD_WND,
        BUY_POINT_WND,
        RECOVER_AP_WND,
        FRIEND_WND,
        ANNOUNCE_WND,
        QUEST_LIST_WND,
        QUEST_WND,
        EVENTBOOKWND,
        HERO_SELECT_WND,
    }

    public static BackKeys self;
    /// <summary>
    /// Pairs of (window to show again, window to close), newest last. Example: opening the shop
    /// pushes (MAIN_WND, SHOP_WND). A back then hides the shop and restores the main title.
    /// </summary>
    public List<KeyValuePair<BackBtnType, BackBtnType>> m_Stack = new List<KeyValuePair<BackBtnType, BackBtnType>>();

    void Awake()
    {
        self = this;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            PlayBack(null);
    }

    public void AddWnd(BackBtnType parent, BackBtnType child)
    {
        m_Stack.Add(new KeyValuePair<BackBtnType, BackBtnType>(parent, child));
    }

    public void PlayBack(GameObject obj)
    {
        // With an empty stack, going back does nothing.
        if (m_Stack.Count == 0)
            return;
        KeyValuePair<BackBtnType, BackBtnType> top = m_Stack[m_Stack.Count - 1];
        m_Stack.RemoveAt(m_Stack.Count - 1);
        // The child is closed before the parent is shown.
        CloseWnd(top.Value);
        ShowWnd(top.Key);
    }

    void CloseWnd(BackBtnType type)
    {
        // Both switches reach the main screen's windows through MainScreen.self.
        MainScreen screen = MainScreen.self;
        switch (type)
        {
            // Closes every SelectNumWnd under the screen that has shop data. One without shop data
            // stays open.
            case BackBtnType.SELECT_NUM_WND:
                foreach (SelectNumWnd wnd in screen.GetComponentsInChildren<SelectNumWnd>())
                    if (wnd.m_ShopData != null)
                        wnd.CloseWnd();
                break;
            case BackBtnType.SHOP_WND:
                if (screen.m_ShopWnd != null)
                    screen.m_ShopWnd.ObjShow(false);
                break;
            // These windows are destroyed, not hidden, so showing one of them again later finds
            // m_Self null and does nothing.
            case BackBtnType.SHOP_STREET_WND: ShopStreetWnd.DestroyWnd(); break;
            case BackBtnType.BUY_SHOP_WND: BuyShopWnd.DestroyWnd(); break;
            case BackBtnType.CHARM_SHOP_WND: CharmShopWnd.DestroyWnd(); break;
            case BackBtnType.PVP_WND_SHOP: PvPShopWnd.DestroyWnd(); break;
            case BackBtnType.PVE_SHOP_WND: PvEShopWnd.DestroyWnd(); break;
            case BackBtnType.RANDOMSHOP_WND: RandomShopWnd.DestroyWnd(); break;
            case BackBtnType.BUY_POINT_WND: BuyPointWnd.DestroyWnd(); break;
            case BackBtnType.FRIEND_WND: FriendWnd.DestroyWnd(); break;
            case BackBtnType.ANNOUNCE_WND: AnnounceWnd.DestroyWnd(); break;
            case BackBtnType.HERO_SELECT_WND:
                if (AlertHeroSelectWnd.self != null)
                    Destroy(AlertHeroSelectWnd.self.gameObject);
                break;
            case BackBtnType.DRAW_CARD_WND:
                if (screen.m_DrawCardWnd != null)
                    Destroy(screen.m_DrawCardWnd.gameObject);
                break;
            case BackBtnType.RECOVER_AP_WND:
                // The tween is played backwards rather than the window destroyed, so ShowWnd can
                // play it forwards again.
                if (screen.m_RecoverApWnd != null)
                    screen.m_RecoverApWnd.m_Tween.Play(false);
                break;
            case BackBtnType.QUEST_LIST_WND:
                if (screen.m_QuestWndList != null)
                    screen.m_QuestWndList.ObjShow(false);
                break;
            // Either type hides both the quest window and the event book window of the quest list.
            case BackBtnType.QUEST_WND:
            case BackBtnType.EVENTBOOKWND:
                if (screen.m_QuestWndList != null)
                {
                    if (screen.m_QuestWndList.m_QuestWnd != null)
                        screen.m_QuestWndList.m_QuestWnd.ObjShow(false);
                    if (screen.m_QuestWndList.m_EventBookWnd != null)
                        screen.m_QuestWndList.m_EventBookWnd.ObjShow(false);
                }
                break;
        }
    }

    void ShowWnd(BackBtnType type)
    {
        MainScreen screen = MainScreen.self;
        // A parent type with no case here, such as DRAW_CARD_WND or FRIEND_WND, shows nothing when
        // it is popped back to.
        switch (type)
        {
            // Going back to the main screen only restores its title and background.
            case BackBtnType.MAIN_WND: screen.ChangeTitleAndBg(501, "mainscreen_title", "mainscreen_bg", "ui01"); break;
            case BackBtnType.SHOP_WND:
                if (screen.m_ShopWnd != null)
                    screen.m_ShopWnd.ObjShow(true);
                break;
            case BackBtnType.SHOP_STREET_WND:
                if (ShopStreetWnd.m_Self != null)
                    ShopStreetWnd.m_Self.ObjShow(true);
                break;
            case BackBtnType.BUY_SHOP_WND:
                if (BuyShopWnd.m_Self != null)
                    BuyShopWnd.m_Self.ObjShow(true);
                break;
            case BackBtnType.CHARM_SHOP_WND:
                if (CharmShopWnd.m_Self != null)
                    CharmShopWnd.m_Self.ObjShow(true);
                break;
            case BackBtnType.PVP_WND_SHOP:
                if (PvPShopWnd.m_Self != null)
                    PvPShopWnd.m_Self.ObjShow(true);
                break;
            case BackBtnType.PVE_SHOP_WND:
                if (PvEShopWnd.m_Self != null)
                    PvEShopWnd.m_Self.ObjShow(true);
                break;
            case BackBtnType.RANDOMSHOP_WND:
                if (RandomShopWnd.m_Self != null)
                    RandomShopWnd.m_Self.ObjShow(true);
                break;
            case BackBtnType.RECOVER_AP_WND:
                if (screen.m_RecoverApWnd != null)
                    screen.m_RecoverApWnd.m_Tween.Play(true);
                break;
            case BackBtnType.QUEST_LIST_WND:
                if (screen.m_QuestWndList != null)
                    screen.m_QuestWndList.ObjShow(true);
                break;
        }
    }
}

/// <summary>
/// 主選單的旗標 set at map login.
/// </summary>
public class MainWnd
{
    public static bool m_bShowDailyGiftWnd;
    public static bool m_bShowWeeklyGiftWnd;
}

/// <summary>
/// 累積儲值禮: the gifts already taken, as the map login sends them.
/// </summary>
public class AccChargeWnd
{
    public static List<uint> m_GetGifts = new List<uint>();

    public static void LoadAccChargeGift(uint[] gifts)
    {
        // Replaces the whole list with a copy of the array. A null array throws from the List
        // constructor.
        m_GetGifts = new List<uint>(gifts);
    }
}

/// <summary>
/// 跑馬燈: texts that the main screen scrolls, each once.
/// </summary>
public class MarqueeWnd
{
    public static List<string> m_Marquees = new List<string>();

    public static void AddMarquee(string[] marquees)
    {
        // A null array is ignored, and texts already held are skipped. Example: adding [a, b] and
        // then [b, c] leaves [a, b, c].
        if (marquees != null)
            foreach (string marquee in marquees)
                if (!m_Marquees.Contains(marquee))
                    m_Marquees.Add(marquee);
    }
}

public class AnnounceWnd : GeneralWnd<AnnounceWnd>
{
    public UILabel m_Content;
}

public class FriendWnd : GeneralWnd<FriendWnd>
{
    public enum WndType
    {
        FRIEND_MENU,
    }
    public UILabel m_Title;

    public void SetType(WndType type)
    {
        // FRIEND_MENU is 0, so it shows the string with ID 1401. Each later type would take the
        // next ID.
        m_Title.text = _STRINGDATA_.GetString(1401 + (uint)type);
    }
}

public class DrawCardWnd : MonoBehaviour
{
}

/// <summary>
/// 選單按鈕, with its counter.
/// </summary>
public class MenuBtn01 : MonoBehaviour
{
    public enum CounterType
    {
        NONE,
        COUNTER,
        COUNTER_ADD,
        COUNTER_HEARTH,
        EVENT_COUNTER,
    }
    public UILabel m_Text;
    public UILabel m_CounterLabel;
    public GameObject m_CounterObj;
    private CounterType m_CounterType = CounterType.NONE;

    public void OpenCounterObj(CounterType type)
    {
        // Stores the type, then applies it through the overload below.
        m_CounterType = type;
        OpenCounterObj();
    }

    /// <summary>
    /// The counter shows for every type but NONE.
    /// </summary>
    public void OpenCounterObj()
    {
        m_CounterObj.SetActive(m_CounterType != CounterType.NONE);
    }
}

/// <summary>
/// 狀態燈: one light of an equipment's cap.
/// </summary>
public class StatusLight : MonoBehaviour
{
    public UISprite m_Light;

    public static StatusLight Create(Transform parent, int nType, uint uIndex)
    {
        StatusLight light = GData.dataLoadManager.LoadObject("StatusLight", "ResGUI/CommonWnd/").GetComponent<StatusLight>();
        // Named with two digits from uIndex, such as 03. The sprite is status_light plus nType,
        // for example status_light2 for type 2.
        light.name = uIndex.ToString("D2");
        light.transform.parent = parent;
        light.m_Light.spriteName = "status_light" + nType;
        return light;
    }
}

/// <summary>
/// 新手教學: nothing in this code starts the guide.
/// </summary>
public class NewHandWnd : MonoBehaviour
{
    public class Step
    {
        public uint uGroup;
    }
    public static NewHandWnd m_Self;
    [NonSerialized] public Step[] m_Group;
    [NonSerialized] public uint m_uPlayIndex;
}

