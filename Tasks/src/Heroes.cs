/*
 * Hero-related UI pieces that share one pattern. Each loads a prefab through
 * GData.dataLoadManager, parents and places it, then fills it from the hero table, showing the raw
 * hero ID where the table has no entry. The list windows fill a UIGrid with one child per hero,
 * reposition it once, and report closing or picking through delegates. The lookups return a
 * default group or sprite name rather than null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FY.GameData;
using TELRELIN.Network.Protocols.GameClient.GameServer;

public enum CTeamPos
{
    /// <summary>
    /// Both names have the value 0 and are interchangeable.
    /// </summary>
    CTP_MAIN = 0,
    MY = 0,
}

/// <summary>
/// 英雄原型: a hero of the table at a level, with its picture group.
/// </summary>
public class ProtoHero
{
    public uint uXID;

    public ProtoHero(uint heroID, int level, CTeamPos teamPos)
    {
        uXID = heroID;
    }

    public _HEROGROUPDATA_ GroupData
    {
        get
        {
            _HERODATA_ hero = _HERODATA_.GetData(uXID);
            // Never returns null. A missing hero or group yields a new empty _HEROGROUPDATA_.
            _HEROGROUPDATA_ group = hero == null ? null : _GAMEDATA_<uint, _HEROGROUPDATA_>.GetData(hero.uPicid);
            return group ?? new _HEROGROUPDATA_();
        }
    }
}

public class HeroDetailWnd : MonoBehaviour
{
    /// <summary>
    /// 英雄光效: the effect of the hero's rank, placed under the parent in place of the one there.
    /// </summary>
    public static GameObject SetFaceEffect(_HERODATA_ hero, Transform parent, Vector3 pos, bool bActive)
    {
        if (hero == null)
            return null;
        // Walks backwards because DestroyImmediate removes a child at once and shifts the later
        // indices. An effect of any rank matches the prefix, so a rank change replaces the old
        // effect.
        for (int i = parent.childCount - 1; i >= 0; --i)
            if (parent.GetChild(i).name.StartsWith("FaceEffect_rank"))
                DestroyImmediate(parent.GetChild(i).gameObject);
        // Example: a hero with cRank 3 loads FaceEffect_rank3 from ResDATA/EFFECT/.
        GameObject effect = GData.dataLoadManager.LoadObject("FaceEffect_rank" + hero.cRank, "ResDATA/EFFECT/");
        effect.transform.parent = parent;
        effect.transform.localPosition = pos;
        effect.SetActive(bActive);
        return effect;
    }
}

/// <summary>
/// 抽卡結果: lists the heroes drawn; closing it calls back.
/// </summary>
public class DrawCardAnim : MonoBehaviour
{
    public delegate void OnClose();

    public UIGrid m_HeroGrid;
    public GameObject m_CloseBtn;
    private OnClose m_OnClose;

    public static DrawCardAnim Create(Transform parent, Vector3 pos, DB_HERO_DATA[] heroes, OnClose onClose)
    {
        DrawCardAnim anim = GData.dataLoadManager.LoadObject("DrawCardAnim", "ResGUI/DrawCardWnd/").GetComponent<DrawCardAnim>();
        anim.transform.parent = parent;
        anim.transform.localPosition = pos;
        anim.m_OnClose = onClose;
        for (int i = 0; i < heroes.Length; ++i)
        {
            _HERODATA_ data = _HERODATA_.GetData(heroes[i].uXID);
            GameObject obj = GData.dataLoadManager.LoadObject("DrawCardHero", "ResGUI/DrawCardWnd/");
            // Two-digit names such as 00, 07 and 12 keep string order equal to draw order for up
            // to 100 heroes.
            obj.name = i.ToString("D2");
            obj.transform.parent = anim.m_HeroGrid.transform;
            obj.GetComponentInChildren<UILabel>().text = data == null ? heroes[i].uXID.ToString() : data.pName;
        }
        anim.m_HeroGrid.Reposition();
        UIEventListener.Get(anim.m_CloseBtn).onClick = anim.Close;
        return anim;
    }

    void Close(GameObject go)
    {
        // Destroy is deferred, so the object still exists while the callback runs this frame.
        Destroy(gameObject);
        if (m_OnClose != null)
            m_OnClose();
    }
}

public class MapHeroObj : MonoBehaviour
{
}

public static class TransData
{
    /// <summary>
    /// 屬性球: the ball sprite of a hero's attribute.
    /// </summary>
    public static string AttribBallName(int cAttrib)
    {
        // Any other value, including one the enum has no name for, gives ball_N.
        switch ((_GAME_DEFINE_UNITFIGHT_CHAR_ATTR_)cAttrib)
        {
            case _GAME_DEFINE_UNITFIGHT_CHAR_ATTR_.CHAR_ATTR_MARTIAL: return "ball_R";
            case _GAME_DEFINE_UNITFIGHT_CHAR_ATTR_.CHAR_ATTR_AGILE: return "ball_G";
            case _GAME_DEFINE_UNITFIGHT_CHAR_ATTR_.CHAR_ATTR_INTELLI: return "ball_B";
            default: return "ball_N";
        }
    }
}

/// <summary>
/// 英雄選擇: the player's heroes as buttons; each pick is reported with the selection so far.
/// </summary>
public class HeroSelectWnd : MonoBehaviour
{
    public enum WndSize { ROWS_4, ROWS_5 }
    public enum HeroNumType { ALL, ONE }
    public enum FilterType { NONE }
    public delegate void ClickDelegate(List<DB_HERO_DATA> list);

    public UIGrid m_Grid;
    private ClickDelegate m_ClickD;
    private int m_nLimit;
    private List<DB_HERO_DATA> m_Selected = new List<DB_HERO_DATA>();

    public static HeroSelectWnd Create(Transform parent, Vector3 pos, WndSize wndSize, int nLimit, HeroNumType heroNumType, ClickDelegate clickD, FilterType filterType)
    {
        HeroSelectWnd wnd = GData.dataLoadManager.LoadObject("HeroSelectWnd", "ResGUI/CommonWnd/").GetComponent<HeroSelectWnd>();
        wnd.transform.parent = parent;
        wnd.transform.localPosition = pos;
        wnd.m_ClickD = clickD;
        wnd.m_nLimit = nLimit;
        // One button per hero in PlayerParams.m_Heros, each named by the hero's unique ID.
        foreach (DB_HERO_DATA hero in GData.PlayerParams.m_Heros)
        {
            _HERODATA_ data = _HERODATA_.GetData(hero.uXID);
            GameObject btn = GData.dataLoadManager.LoadObject("HeroSelectBtn", "ResGUI/CommonWnd/");
            btn.name = hero.lUniqID.ToString();
            btn.transform.parent = wnd.m_Grid.transform;
            btn.GetComponentInChildren<UILabel>().text = data == null ? hero.uXID.ToString() : data.pName;
            // A copy made in each pass, so each button's handler keeps its own hero rather than
            // sharing the loop variable.
            DB_HERO_DATA picked = hero;
            UIEventListener.Get(btn).onClick = go => wnd.Pick(picked);
        }
        wnd.m_Grid.Reposition();
        return wnd;
    }

    void Pick(DB_HERO_DATA hero)
    {
        // A pick toggles the hero, and a new hero is added only while the selection is below the
        // limit. Example with limit 1: A gives [A], then B leaves [A], then A gives []. The
        // delegate fires on every pick, even when nothing changed.
        if (m_Selected.Contains(hero))
            m_Selected.Remove(hero);
        else if (m_Selected.Count < m_nLimit)
            m_Selected.Add(hero);
        if (m_ClickD != null)
            m_ClickD(new List<DB_HERO_DATA>(m_Selected));
    }

    public List<DB_HERO_DATA> GetSelectedHeroData()
    {
        return new List<DB_HERO_DATA>(m_Selected);
    }

    public void DeselectAll()
    {
        // Clears the selection without calling the delegate.
        m_Selected.Clear();
    }
}
