/*
 * Tests of the buy-point window, driven through the Game and Host helpers. Each test logs in with
 * a country and channel, opens the window through the shop street, clicks buttons by their path,
 * and checks three things: console output caught by Captured, messages picked out by Game.Sent<T>,
 * and the player's points in GData. Game.Until is given a condition and a label for it. Dispose
 * stops the server after every test, because xUnit builds a fresh class instance for each test and
 * disposes it.
 */
using System;
using System.IO;
using System.Linq;
using FY.GameData;
using TELRELIN.Network.Protocols.GameClient.GameServer;
using UnityEngine;
using Xunit;

public class BuyPointTests : IDisposable
{
    public void Dispose() { Game.StopServer(); }

    /// <summary>
    /// Swaps Console.Out for a StringWriter while the action runs and returns all that was written,
    /// including the stub's "[log]" lines. The finally restores the old writer even when an
    /// assertion inside the action throws, so later output is not swallowed.
    /// </summary>
    static string Captured(Action a)
    {
        TextWriter old = Console.Out;
        StringWriter w = new StringWriter();
        Console.SetOut(w);
        try { a(); } finally { Console.SetOut(old); }
        return w.ToString();
    }

    /// <summary>
    /// Defaults to TW with no channel. The single frame after the two clicks lets the window come
    /// up before the test looks it up.
    /// </summary>
    static void OpenBuyPoint(string country = "TW", string channel = "NONE")
    {
        Game.LoggedIn(country, channel);
        Game.Run("click m_ShopStreetBtn");
        Game.Run("click ShopStreetWnd/BuyPointBtn");
        Host.Frames(1);
    }

    [Fact]
    public void TheStoreAnswersUnpaidAndAHeldReceiptIsSentInsteadOfANewPurchaseAndCreditedOnce()
    {
        OpenBuyPoint();
        // The three buttons are sorted by descending localPosition.y, that is top to bottom, and
        // compared by name in that order.
        Assert.Equal(new[] { "4294966995", "4294967195", "4294967265" }, Host.Find("BuyPointWnd/m_DragPanelGrid").GetComponentsInChildren<BuyPointBtn>().OrderBy(b => -b.transform.localPosition.y).Select(b => b.name));
        // The first click, with no receipt held, goes to the store, which answers not paid.
        // Nothing is sent, and the points stay at 250.
        string log = Captured(() => Game.Run("click m_DragPanelGrid/4294967265"));
        Assert.Contains("asked to buy point_30: not paid", log);
        Assert.Null(Game.Sent<C2M_InAppBilling>());
        Assert.Equal(250, GData.PlayerParams.GetPoints());

        // A held point_30 receipt in m_Iabs makes the same click send it instead of asking the
        // store. Points then go from 250 to 280 and the list empties.
        BuyPointWnd.m_Iabs.Add(new BuyPointWnd.InAppBilling { pProduct = "point_30", pJson = "{\"productId\":\"point_30\",\"purchaseToken\":\"p1\"}", pSignature = "s1" });
        log = Captured(() => Game.Run("click m_DragPanelGrid/4294967265"));
        Assert.DoesNotContain("asked to buy", log);
        Game.Until(() => Game.Sent<C2M_InAppBilling>() != null, "the receipt");
        Game.Until(() => GData.PlayerParams.GetPoints() == 280 && BuyPointWnd.m_Iabs.Count == 0, "points credited, receipt dropped");

        // The same receipt, with the same token p1, is added again, and Sent is cleared so that
        // 479 sees only a new send. The points staying at 280 show the repeat is answered but not
        // credited twice.
        BuyPointWnd.m_Iabs.Add(new BuyPointWnd.InAppBilling { pProduct = "point_30", pJson = "{\"productId\":\"point_30\",\"purchaseToken\":\"p1\"}", pSignature = "s1" });
        Game.Net.Sent.Clear();
        Game.Run("click m_DragPanelGrid/4294967265");
        Game.Until(() => Game.Sent<C2M_InAppBilling>() != null && BuyPointWnd.m_Iabs.Count == 0, "the same receipt answered");
        Assert.Equal(280, GData.PlayerParams.GetPoints());
    }

    [Fact]
    public void APurchaseInTheStoresAnswerIsKeptAndSentWithItsSignature()
    {
        OpenBuyPoint();
        // One receipt is already held, and another comes from the store through
        // Native.AddPurchaseForTest. Showing the window gathers both into one message, held one
        // first, with the signatures in the same order.
        BuyPointWnd.m_Iabs.Add(new BuyPointWnd.InAppBilling { pJson = "{\"productId\":\"point_100\",\"purchaseToken\":\"p0\"}", pSignature = "first", pToken = "p0" });
        Native.AddPurchaseForTest("point_30", "{\"productId\":\"point_30\",\"purchaseToken\":\"p1\"}", "second", "p1");
        BuyPointWnd.m_Self.ObjShow(true);
        C2M_InAppBilling sent = BuyPointWnd.GetSendInAppBilling();
        Assert.Equal(new[] { "{\"productId\":\"point_100\",\"purchaseToken\":\"p0\"}", "{\"productId\":\"point_30\",\"purchaseToken\":\"p1\"}" }, sent.pJson);
        Assert.Equal(new[] { "first", "second" }, sent.pSignature);
        // The resend mark shows on the button the first test clicked for point_30, and not on the
        // top button.
        Assert.True(Game.Shown("4294967265/m_ResendMark"));
        Assert.False(Game.Shown("4294966995/m_ResendMark"));
        Game.Until(() => GData.PlayerParams.GetPoints() == 385, "both credited");
    }

    [Fact]
    public void ChannelPaymentGetsATradeNumberAndItsFailureShowsTheAlert()
    {
        // The log line carries the trade number T000001 and the amount 30. The billing message
        // carries the sku, and the failed answer brings up the alert text.
        OpenBuyPoint("CH", "UC");
        string log = Captured(() =>
        {
            Game.Run("click m_DragPanelGrid/4294967265");
            Game.Until(() => Game.Shown("AlertWnd"), "the payment's answer");
        });
        Assert.Contains("[channel pay] T000001 30: failed", log);
        Assert.Equal("point_30", Game.Sent<C2M_BSGameBilling>().iabSku);
        Assert.Equal("The payment failed.", Game.Text("AlertWnd/m_Text"));

        // Calling the callback directly with a second trade number swaps the alert to the checking
        // text and leads to a connect-check message.
        BuyPointWnd.m_Self.UCBillingCallback("T000002");
        Assert.Equal("The payment is being checked.", Game.Text("AlertWnd/m_Text"));
        Game.Until(() => Game.Sent<C2M_BSGameCheckConnect>() != null, "the connect check");
    }

    [Theory]
    [InlineData("CH", "BILIBILI")]
    [InlineData("CHT", "SHAREJOY")]
    public void BSGameChannelsLogInWithTheChannelUidAndPayWithIt(string country, string channel)
    {
        OpenBuyPoint(country, channel);
        // Both channels log in with the account "20001", the same uid that appears in the pay log
        // line below.
        Assert.Equal("20001", Game.Sent<C2A_Login>().pAccount);
        string log = Captured(() =>
        {
            Game.Run("click m_DragPanelGrid/4294967265");
            Game.Until(() => Game.Sent<C2M_BSGameBilling>() != null, "the trade number");
            // The extra twenty frames run inside the capture, so output from the delayed answer is
            // caught too.
            Host.Frames(20);
        });
        Assert.Contains("[bsgame pay] T000001 30 uid 20001: not paid", log);
        Assert.Equal(250, GData.PlayerParams.GetPoints());
    }

    [Fact]
    public void CHLBuysNothing()
    {
        OpenBuyPoint("CHL", "LJ");
        string log = Captured(() => Game.Run("click m_DragPanelGrid/4294967265"));
        // These five frames run outside Captured, so only the click's own output must be empty
        // (newlines removed). The Null check shows no billing message went out even after them.
        Host.Frames(5);
        Assert.Equal(string.Empty, log.Replace("\n", ""));
        Assert.Null(Game.Sent<C2M_BSGameBilling>());
    }

    [Theory]
    [InlineData("TW", "NONE", 6)]
    [InlineData("CH", "UC", 13)]
    public void VIPHelpPagesWrapAtTheRegionsEnds(string country, string channel, int last)
    {
        OpenBuyPoint(country, channel);
        Game.Run("click BuyPointWnd/m_VIPHelpBtn");
        Host.Frames(1);
        Assert.Equal("VIP 1 benefits", Game.Text("VIPHelpWnd/m_VIPTitle"));
        Assert.Equal("VIP " + last, Game.Text("VIPHelpWnd/m_PrevHint"));
        Game.Run("click VIPHelpWnd/m_PrevBtn");
        Assert.Equal("VIP " + last + " benefits", Game.Text("VIPHelpWnd/m_VIPTitle"));
        // Only the text after the first four characters of the next hint is compared.
        Assert.Equal("1", Game.Text("VIPHelpWnd/m_NextHint").Substring(4));
        Game.Run("click VIPHelpWnd/m_NextBtn");
        Assert.Equal("VIP 1 benefits", Game.Text("VIPHelpWnd/m_VIPTitle"));
        Assert.Equal("100 more points for VIP 2", Game.Text("VIPHelpWnd/m_NextVIPHint"));
    }

    [Fact]
    public void JapanShowsTheLawPageAndThePointCheck()
    {
        OpenBuyPoint("JP");
        Game.Run("click BuyPointWnd/m_BuyPointLawBtn");
        // The law text is not there right away, so the test waits until it is non-empty.
        Game.Until(() => Game.Text("BuyPointLawWnd/m_Content") != string.Empty, "the law text");
        Assert.StartsWith("Points are sold", Game.Text("BuyPointLawWnd/m_Content"));
        Game.Run("click BuyPointWnd/m_VIPHelpBtn");
        // The paid and free parts, 200 + 50, add up to 250, the points the other tests start from.
        Assert.Equal("Paid points: 200\nFree points: 50", Game.Text("RuleObj/m_Content"));
    }
}
