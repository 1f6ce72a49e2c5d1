/*
 * Drives the title screen. Start builds one server button per connection-table entry and restores
 * the chosen connection, which is kept in a static so it survives a new window. The login and
 * continue-code buttons pass that connection to TitleTask, which must be assigned before any
 * click. BG flags when its background is set, and AgreementWnd records a hash of the accepted text
 * before asking TitleTask to connect.
 */
using System;
using UnityEngine;
using FY.GameData;
using Oblefen.Tasks;
using TELRELIN.Network.Protocols.GameClient.GameServer;

/// <summary>
/// 標題畫面: its pages (0 connecting, 1 the CHL login, 3 the login page), the server picker, the
/// login button, the continue-code entry and the merge-player picker.
/// </summary>
public class TitleWnd : MonoBehaviour
{
    [NonSerialized] public TitleTask m_TitleTask;
    public static _CONNECTION_ m_CurrentConnection;

    public GameObject[] m_Pages;
    public GameObject m_SerSelect_IDPW;
    public UILabel m_ServerName;
    public GameObject m_LoginBtn;
    public GameObject m_BtnFBAcc;
    public GameObject m_BtnFBLogout;
    public GameObject m_OneTouchLabel;
    public GameObject m_OneTouchLabelCN;
    public UIInput m_ContinueCodeInput;
    public GameObject m_ContinueCodeBtn;
    public UIGrid m_MergePlayerGrid;

    void Start()
    {
        UIEventListener.Get(m_LoginBtn).onClick = OnLogin;
        UIEventListener.Get(m_ContinueCodeBtn).onClick = OnContinueCode;
        // 伺服器選擇: one button a connection, named by the connection's id.
        foreach (_CONNECTION_ c in _GAMEDATA_<uint, _CONNECTION_>.GetDataList())
        {
            GameObject btn = GData.dataLoadManager.LoadObject("ServerBtn", "ResGUI/TitleWnd/");
            btn.name = c.id.ToString();
            btn.transform.parent = m_SerSelect_IDPW.transform;
            btn.GetComponentInChildren<UILabel>().text = c.pName;
            _CONNECTION_ conn = c;
            // conn is copied per entry so that each button selects its own connection.
            UIEventListener.Get(btn).onClick = go => SelectConnection(conn);
        }
        // A choice made earlier outlives this window; without one, the newest connection is taken.
        if (m_CurrentConnection == null)
            SelectConnection(_CONNECTION_.GetNewsetConnection());
        else
            SelectConnection(m_CurrentConnection);
    }

    void SelectConnection(_CONNECTION_ c)
    {
        m_CurrentConnection = c;
        // A null connection shows an empty name and makes the login and continue-code buttons do
        // nothing.
        m_ServerName.text = c == null ? string.Empty : c.pName;
    }

    public void ShowPage(int nPage)
    {
        // Only page nPage is active, so an index outside the array hides every page. The merge
        // grid is hidden on any page change.
        for (int i = 0; i < m_Pages.Length; ++i)
            m_Pages[i].SetActive(i == nPage);
        m_MergePlayerGrid.gameObject.SetActive(false);
    }

    void OnLogin(GameObject go)
    {
        if (m_CurrentConnection == null)
            return;
        // The token key ends with the stored server index, which is 0 when none was saved.
        string token = PlayerPrefs.GetString("ESTSAccountToken" + PlayerPrefs.GetInt("ESTSServerIndex").ToString());
        // These channels log in with the uid that the channel's sign-in gives.
        if (GData.GetChannels() == GameMainObject.Channels.BILIBILI || GData.GetChannels() == GameMainObject.Channels.SHAREJOY)
            token = GData.PlayerParams.m_Uid;
        // The id and token go with two empty strings.
        m_TitleTask.CheckArgeement(m_CurrentConnection.id, token, string.Empty, string.Empty);
    }

    void OnContinueCode(GameObject go)
    {
        // Needs both a connection and a typed code; the code is sent with that connection's IP and
        // port.
        if (m_CurrentConnection == null || m_ContinueCodeInput.text == string.Empty)
            return;
        m_TitleTask.C2A_InputContinueCode(m_ContinueCodeInput.text, m_CurrentConnection.pIP, m_CurrentConnection.wPort);
    }

    /// <summary>
    /// 選角色: one button a player, named by its login id.
    /// </summary>
    public void ShowSelectMergePlayer(MergePlayer[] players)
    {
        // Children are destroyed from the last index down, because DestroyImmediate takes each one
        // out of the child list at once.
        for (int i = m_MergePlayerGrid.transform.childCount - 1; i >= 0; --i)
            DestroyImmediate(m_MergePlayerGrid.transform.GetChild(i).gameObject);
        foreach (MergePlayer p in players)
        {
            GameObject btn = GData.dataLoadManager.LoadObject("MergePlayerBtn", "ResGUI/TitleWnd/");
            btn.name = p.login_id.ToString();
            btn.transform.parent = m_MergePlayerGrid.transform;
            btn.GetComponentInChildren<UILabel>().text = p.pName + " Lv" + p.nLevel;
            long login_id = p.login_id;
            // login_id is copied so that each button passes its own player's id.
            UIEventListener.Get(btn).onClick = go => m_TitleTask.SelectMergePlayer(login_id);
        }
        m_MergePlayerGrid.gameObject.SetActive(true);
        m_MergePlayerGrid.Reposition();
    }
}

/// <summary>
/// 背景畫面: ready once it has started.
/// </summary>
public class BG : MonoBehaviour
{
    public bool m_bInit = false;
    public UISprite m_Bg;

    void Start()
    {
        m_Bg.spriteName = "title_bg";
        // Set only after the sprite is assigned, so anything reading m_bInit finds the background
        // in place.
        m_bInit = true;
    }
}

/// <summary>
/// 使用者條款: accepting stores the text's hash and connects.
/// </summary>
public class AgreementWnd : MonoBehaviour
{
    [NonSerialized] public TitleTask m_TitleTask;
    /// <summary>
    /// cServerID and pAccount are set by the caller before acceptance and passed unchanged to the
    /// connect request.
    /// </summary>
    [NonSerialized] public uint cServerID;
    [NonSerialized] public string pAccount;
    public UILabel m_Text;
    public GameObject m_AcceptBtn;

    void Start()
    {
        UIEventListener.Get(m_AcceptBtn).onClick = OnAccept;
    }

    public void SetData(string pText)
    {
        m_Text.text = pText;
    }

    void OnAccept(GameObject go)
    {
        // The hash is taken of the label's text as shown, stored under a fixed key, and saved at
        // once, before connecting.
        PlayerPrefs.SetString("ESTSAgreement", FY.Utility.GetMD5Hash(m_Text.text));
        PlayerPrefs.Save();
        m_TitleTask.C2A_RequestConnect(cServerID, pAccount, string.Empty, string.Empty, 0, string.Empty);
        // The window removes itself after sending the request.
        Destroy(gameObject);
    }
}
