using System;
using System.Collections;
using UnityEngine;
using FY.GameData;

/// <summary>
/// 儲值按鈕: one point package; a click buys it.
/// </summary>
public class BuyPointBtn : MonoBehaviour
{
    public UIDragPanelContents m_DragPanelContent;
    [NonSerialized] public BuyPointWnd m_BuyPointWnd;
    [NonSerialized] public _IAB_ m_IabData;
    public UILabel m_Name;
    public UILabel m_Price;
    public UILabel m_Point;
    public GameObject m_ResendMark;

    void Start()
    {
        UIEventListener.Get(gameObject).onClick = OnBuyBtn;
    }

    void OnBuyBtn(GameObject go)
    {
        m_BuyPointWnd.OnBuyPoint(m_IabData);
    }

    public void UpdateData(_IAB_ iab)
    {
        m_IabData = iab;
        m_Name.text = iab.pName;
        m_Price.text = iab.nPrice.ToString();
        m_Point.text = iab.nPoint.ToString();
    }

    /// <summary>
    /// A package with a receipt still held shows the resend mark instead of a plain purchase.
    /// </summary>
    public void UpdateBtnPurchaseState(bool bNormal)
    {
        m_ResendMark.SetActive(!bNormal);
    }
}

/// <summary>
/// 說明視窗 (title and text).
/// </summary>
public class GuildMoneyTreeRuleObj : GeneralWnd<GuildMoneyTreeRuleObj>
{
    public UILabel m_Title;
    public UILabel m_Content;
    public GameObject m_CloseBtn;

    void Start()
    {
        UIEventListener.Get(m_CloseBtn).onClick = go => PlayAnim(false);
    }
}

/// <summary>
/// 特定商取引法: the text read from m_Url.
/// </summary>
public class BuyPointLawWnd : GeneralWnd<BuyPointLawWnd>
{
    [NonSerialized] public string m_Url;
    public UILabel m_Content;
    public GameObject m_CloseBtn;

    void Start()
    {
        UIEventListener.Get(m_CloseBtn).onClick = go => PlayAnim(false);
    }

    public void Init()
    {
        StartCoroutine(Load(new WWW(m_Url)));
    }

    IEnumerator Load(WWW www)
    {
        while (!www.isDone)
            yield return null;
        m_Content.text = www.text;
    }
}
