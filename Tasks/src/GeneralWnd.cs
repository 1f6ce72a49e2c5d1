/*
 * GeneralWnd<T> keeps at most one window of each kind T in the static m_Self. Create destroys the
 * old window at once and loads a new one. Awake also records itself, and OnDestroy clears m_Self
 * only while it still points at the dying window. AlertYesNo builds on this: it fills its text and
 * button labels while the window is inactive, and it closes before it calls the chosen callback.
 */
using UnityEngine;

/// <summary>
/// 共用視窗: one window of a kind at a time, held in m_Self.
/// </summary>
public class GeneralWnd<T> : MonoBehaviour where T : GeneralWnd<T>
{
    /// <summary>
    /// Each closed type T has its own field, so AlertYesNo and AnnounceWnd are tracked apart.
    /// </summary>
    public static T m_Self;

    public static T Create(string pName, string pPath, bool bActive = true)
    {
        // DestroyImmediate runs the old window's OnDestroy now, so m_Self is cleared before the
        // new object's Awake can set it.
        if (m_Self != null)
            DestroyImmediate(m_Self.gameObject);
        GameObject obj = GData.dataLoadManager.LoadObject(pName, pPath);
        // Set again here because Awake has not run while the loaded object is still inactive.
        m_Self = obj.GetComponent<T>();
        obj.SetActive(bActive);
        return m_Self;
    }

    public static void DestroyWnd()
    {
        // Destroy is deferred to the end of the frame. m_Self is cleared now, and the later
        // OnDestroy leaves any newer m_Self alone.
        if (m_Self != null)
            Destroy(m_Self.gameObject);
        m_Self = null;
    }

    /// <summary>
    /// Forward shows the window; back closes it.
    /// </summary>
    public void PlayAnim(bool bForward)
    {
        if (bForward)
            gameObject.SetActive(true);
        else
            DestroyWnd();
    }

    void Awake()
    {
        m_Self = (T)this;
    }

    void OnDestroy()
    {
        if (m_Self == this)
            m_Self = null;
    }
}

/// <summary>
/// 是否視窗: the yes and no buttons run their callbacks and close it.
/// </summary>
public class AlertYesNo : GeneralWnd<AlertYesNo>
{
    public delegate void OnCallBack();

    public UILabel m_Text;
    public GameObject m_Yes;
    public GameObject m_No;
    public UILabel m_YesLabel;
    public UILabel m_NoLabel;

    private OnCallBack m_OnYes;
    private OnCallBack m_OnNo;

    void Start()
    {
        UIEventListener.Get(m_Yes).onClick = OnYes;
        UIEventListener.Get(m_No).onClick = OnNo;
    }

    /// <param name="bCancelColor">the yes button in the cancel colour (black) rather than red</param>
    public static AlertYesNo Create(Transform parentTrans, Vector3 localPos, string pText, OnCallBack tOnYes, OnCallBack tOnNo, string pYes, string pNo, bool bCancelColor = false, bool bNoFrameChange = false, bool bNoColorChange = false)
    {
        // Created inactive so that every field is filled before Start runs. Start wires the
        // buttons once NGUITools.SetActive turns the window on.
        Create("AlertYesNo", "ResGUI/CommonWnd/", false);
        m_Self.transform.parent = parentTrans;
        m_Self.transform.localPosition = localPos;
        m_Self.m_Text.text = pText;
        m_Self.m_YesLabel.text = pYes;
        m_Self.m_NoLabel.text = pNo;
        m_Self.m_OnYes = tOnYes;
        m_Self.m_OnNo = tOnNo;
        UIImageButton yes = m_Self.m_Yes.GetComponent<UIImageButton>();
        if (!bNoColorChange)
            yes.normalSprite = yes.target.spriteName = bCancelColor ? "BtnBlack" : "BtnRed";
        if (!bNoFrameChange)
            m_Self.m_Text.transform.localScale = new Vector3(m_Self.m_Text.transform.localScale.x, m_Self.m_Text.relativeSize.y, 1);
        NGUITools.SetActive(m_Self.gameObject, true);
        return m_Self;
    }

    void OnYes(GameObject go)
    {
        // The callback is read and the window closed before the call, so a callback that opens
        // another AlertYesNo is not closed by this DestroyWnd.
        OnCallBack cb = m_OnYes;
        DestroyWnd();
        if (cb != null)
            cb();
    }

    void OnNo(GameObject go)
    {
        OnCallBack cb = m_OnNo;
        DestroyWnd();
        if (cb != null)
            cb();
    }
}
