/*
 * Starts the game and drives it. Start records this object in GData and builds the UI root and
 * main panel. It then loads the data tables, the settings and the agreement, and adds the network
 * and title tasks. Update and LateUpdate pass every frame to GData. The store's inventory answer
 * arrives as a JSON string: each new purchase in it joins BuyPointWnd's receipts, and the receipts
 * are posted to the server as one request.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using FY.GameData;

/// <summary>
/// The object the engine starts. Named so because the store sends its answers to an object of
/// this name.
/// </summary>
public class GameMainObject : MonoBehaviour
{
    public enum Country
    {
        FY,
        TW,
        TWT,
        JP,
        JPT,
        CH,
        CHT,
        CHL,
    }

    public enum Channels
    {
        NONE,
        BILIBILI,
        SHAREJOY,
        UC,
        BAIDU,
        CH360,
        MI,
        SINA,
        CH178,
        CH766,
        PTBUS,
        LJ,
        WDJ,
    }

    // Inspector settings
    public Country m_Country = Country.TW;
    public Channels m_Channels = Channels.NONE;
    public byte m_Platform = 0;

    void Start()
    {
        // Recorded before anything else. Other code starts coroutines on GData.gameMainObject and
        // parents windows under GData.m_MainPanel, so both exist before any task is added.
        GData.gameMainObject = this;
        GData.g_NotifyToken.platform = m_Platform;

        GameObject root = new GameObject("UIRoot");
        GameObject panel = new GameObject("Panel");
        panel.transform.parent = root.transform;
        GData.m_MainPanel = panel.AddComponent<UIPanel>();

        GameDataLoader.LoadAll();
        LoadSettings();
        WWWResLoader.LoadAgreement();

        GData.AddTask(new FY.NetworkTasks.NetworkTask(0));
        GData.AddTask(new Oblefen.Tasks.TitleTask(100));
    }

    /// <summary>
    /// 渠道設定 from Resources/Settings.json.
    /// </summary>
    void LoadSettings()
    {
        // Without a Settings text asset, the player parameters keep their current values.
        TextAsset asset = Resources.Load("Settings") as TextAsset;
        if (asset == null)
            return;
        JsonData settings = JsonMapper.ToObject(asset.text);
        GData.PlayerParams.m_AppId = (string)settings["AppId"];
        GData.PlayerParams.m_MerchantId = (string)settings["MerchantId"];
        GData.PlayerParams.m_ServerId = (string)settings["ServerId"];
        GData.PlayerParams.m_AppKey = (string)settings["AppKey"];
        GData.PlayerParams.m_AccessToken = (string)settings["AccessToken"];
        GData.PlayerParams.m_Uid = (string)settings["Uid"];
        GData.PlayerParams.m_BSGameName = (string)settings["BSGameName"];
        // An empty FrontStartUrl leaves WWWResLoader's current URL in place.
        if (((string)settings["FrontStartUrl"]) != string.Empty)
            WWWResLoader.WWW_FRONTSTART_URL = (string)settings["FrontStartUrl"];
    }

    void Update()
    {
        GData.Update();
    }

    void LateUpdate()
    {
        GData.LateUpdate();
    }

    /// <summary>
    /// The store's answer (JSON): each purchase in it is kept as a receipt until the server has it.
    /// </summary>
    void onQueryInventoryFinished(string pJson)
    {
        JsonData answer = JsonMapper.ToObject(pJson);
        // An answer that is not a JSON object, or that has no purchases, adds nothing. Any
        // receipts already held are still sent below.
        if (answer.IsObject && answer.Keys.Contains("purchases"))
        {
            JsonData purchases = answer["purchases"];
            for (int i = 0; i < purchases.Count; ++i)
            {
                BuyPointWnd.InAppBilling iab = new BuyPointWnd.InAppBilling();
                iab.pJson = (string)purchases[i]["json"];
                iab.pSignature = (string)purchases[i]["signature"];
                iab.pProduct = (string)purchases[i]["sku"];
                iab.pToken = (string)purchases[i]["token"];
                // A purchase whose token is already held is skipped, so repeated answers for the
                // same purchase keep one receipt.
                if (!BuyPointWnd.m_Iabs.Exists(x => x.pToken == iab.pToken))
                    BuyPointWnd.m_Iabs.Add(iab);
            }
        }
        if (BuyPointWnd.m_Iabs.Count > 0)
            FY.NetworkTasks.NetworkTask.PostPacket(BuyPointWnd.GetSendInAppBilling());
        // Refreshes the buy window only while it is open.
        if (GeneralWnd<BuyPointWnd>.m_Self != null)
            GeneralWnd<BuyPointWnd>.m_Self.UpdatePurchaseState();
    }
}
