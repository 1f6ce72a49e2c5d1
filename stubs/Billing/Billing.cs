// Stand-ins for the payment services' native bridges (the app store and the Chinese channels'
// payment SDKs). No purchase can be made here: every answer is unpaid. Only a test's own call to
// AddPurchaseForTest puts a purchase into the store's answer.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Native
{
    private static readonly List<string> s_TestPurchases = new List<string>();

    /// <summary>For tests only: the store's next answer carries this purchase.</summary>
    public static void AddPurchaseForTest(string sku, string json, string signature, string token)
    {
        s_TestPurchases.Add("{\"sku\":" + Quote(sku) + ",\"json\":" + Quote(json) + ",\"signature\":" + Quote(signature) + ",\"token\":" + Quote(token) + "}");
    }

    private static string Quote(string s)
    {
        return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }

    private static void Answer(string objectName, string method)
    {
        string answer = "{\"purchases\":[" + string.Join(",", s_TestPurchases) + "]}";
        s_TestPurchases.Clear();
        Debug.Log("[store] answers " + objectName + "." + method + ": " + answer);
        GameObject target = GameObject.Find(objectName);
        if (target != null)
            target.SendMessage(method, answer, SendMessageOptions.DontRequireReceiver);
    }

    public static void RequestProduct(string objectName, string method)
    {
        Answer(objectName, method);
    }

    public static void AskToBuy(string sku, string objectName, string method)
    {
        Debug.Log("[store] asked to buy " + sku + ": not paid");
        Answer(objectName, method);
    }

    public static void UCBilling(string objectName, string method, string price, string productName, string point, string tradeNo, string itemName, string extension)
    {
        Debug.Log("[channel pay] " + tradeNo + " " + price + ": failed");
        GameObject target = GameObject.Find(objectName);
        if (target != null)
            target.SendMessage(method, "failed", SendMessageOptions.DontRequireReceiver);
    }
}

public static class BSGameSdk
{
    public static void pay(int uid, string userName, string roleName, string serverId, uint totalFee, int gameMoney, string outTradeNo, string subject, string body, string extension)
    {
        Debug.Log("[bsgame pay] " + outTradeNo + " " + totalFee + " uid " + uid + ": not paid");
    }
}
