using UnityEngine;
using FY.GameData;

/// <summary>
/// 任務視窗: the quests inside it are outside this code; it shows which list it is.
/// </summary>
public class QuestWnd : MonoBehaviour
{
    public enum WndType
    {
        QUEST_DAY_ACTIVITY,
        MAIN,
        SUB,
        ACHIEVEMENT,
        BK_EVENT,
    }
    public UILabel m_Title;
    private WndType m_WndType;

    public void SetWndType(WndType type)
    {
        m_WndType = type;
    }

    public void ObjShow(bool bShow)
    {
        gameObject.SetActive(bShow);
        if (bShow)
            m_Title.text = _STRINGDATA_.GetString(m_WndType == WndType.BK_EVENT ? 5118u : 5111u + (uint)m_WndType);
    }
}

public class EventBookWnd : MonoBehaviour
{
    public UILabel m_Title;

    public void ObjShow(bool bShow)
    {
        gameObject.SetActive(bShow);
        if (bShow)
            m_Title.text = _STRINGDATA_.GetString(5115);
    }
}
