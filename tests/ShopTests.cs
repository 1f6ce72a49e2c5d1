/*
 * Checks the shop windows of a logged-in client against the local server: balance checks and
 * confirmations, the quantity window, the AP and hero slot purchases, and which shops the shop
 * street shows. Tests move through windows with Game.Run commands and locate an entry's buy button
 * by item name with Entry. They then compare alert text, the fields of the sent C2M_BuyShopItem
 * and player data. Balances are written straight into GData.PlayerParams to force the not-enough
 * cases.
 */
using System;
using System.Linq;
using FY.NetworkTasks;
using Oblefen.Tasks;
using TELRELIN.Network.Protocols.GameClient.GameServer;
using UnityEngine;
using Xunit;

public class ShopTests : IDisposable
{
    /// <summary>
    /// xUnit calls Dispose after every test, stopping that test's server.
    /// </summary>
    public void Dispose() { Game.StopServer(); }

    /// <summary>
    /// Opens the point shop through the shop street and waits two frames before returning, after
    /// which callers search its grid with Entry.
    /// </summary>
    static void OpenPointShop()
    {
        Game.Run("click m_ShopStreetBtn");
        Game.Run("click ShopStreetWnd/BuyShopBtn");
        Host.Frames(2);
    }

    /// <summary>
    /// Finds the first m_ItemName label under shop whose text equals name and returns the m_BuyBtn
    /// path under that label's parent, prefixed with shop. If no label matches it throws, so a
    /// missing item fails the test at once.
    /// </summary>
    static string Entry(string shop, string name)
    {
        foreach (UILabel label in Host.Find(shop).GetComponentsInChildren<UILabel>())
            if (label.name == "m_ItemName" && label.text == name)
                return shop + "/" + Engine.PathName(label.transform.parent.gameObject) + "/m_BuyBtn";
        throw new Exception("no entry " + name);
    }

    [Fact]
    public void AnEntryChecksTheBalanceOfItsCurrencyThenConfirmsOrAsksForAQuantity()
    {
        Game.LoggedIn();
        OpenPointShop();
        Game.Run("click " + Entry("BuyShopWnd/mGrid", "New pack"));
        // A one-count entry goes straight to a confirmation with its price.
        Assert.Equal("Pay 60 points for 1 x New pack?", Game.Text("AlertYesNo/m_Text"));
        Game.Run("click AlertYesNo/m_Yes");
        // Points reaching 190 mark the purchase as paid.
        Game.Until(() => GData.PlayerParams.GetPoints() == 190, "the points paid");
        Host.Frames(1);
        C2M_BuyShopItem sent = Game.Sent<C2M_BuyShopItem>();
        Assert.Equal(new uint[] { 1003, 1, 1 }, new uint[] { sent.uShopID, sent.uCount, sent.cCurrency });

        // Potion opens the quantity window instead of a confirmation.
        Game.Run("click " + Entry("BuyShopWnd/mGrid", "Potion"));
        Assert.Equal("Potion", Game.Text("BuyShopWnd/m_SelectNumWnd/m_ItemName"));
        Assert.False(Game.Shown("AlertYesNo"));

        // With free points at 0 and points at 10, below the 60 price, the balance check refuses
        // before any alert.
        GData.PlayerParams.m_SelfData.nFreePoints = 0;
        GData.PlayerParams.m_SelfData.nPoints = 10;
        Game.Run("click " + Entry("BuyShopWnd/mGrid", "New pack"));
        Assert.Equal("Not enough points.", Game.Note());

        // A PvP point of 1 is too little for the PvP potion, showing the PvP shop checks its own
        // currency.
        GData.PlayerParams.m_MyPvPBattleData.iPvPPoint = 1;
        Game.Run("key Escape");
        Game.Run("key Escape");
        Game.Run("click PVPShopBtn");
        Host.Frames(2);
        Game.Run("click " + Entry("PvPShopWnd/mGrid", "PvP potion"));
        Assert.Equal("Not enough points.", Game.Note());
    }

    [Fact]
    public void TheQuantityWindowMapsSliderAndButtonsAndSendsTheCountThenBackCloses()
    {
        Game.LoggedIn();
        GData.PlayerParams.m_SelfData.nPoints = 5000;
        OpenPointShop();
        Game.Run("click " + Entry("BuyShopWnd/mGrid", "Potion"));
        // Minus at count 1 stays at 1, the lower bound.
        Game.Run("click m_SelectNumWnd/m_MinusBtn");
        Assert.Equal("1", Game.Text("m_SelectNumWnd/m_SellNumLabel"));
        Game.Run("click m_SelectNumWnd/m_PlusBtn");
        Game.Run("click m_SelectNumWnd/m_PlusBtn");
        Assert.Equal("3", Game.Text("m_SelectNumWnd/m_SellNumLabel"));
        // The slider maps the count linearly over 1 to 99, so count 3 gives (3 - 1) / 98.
        Assert.Equal(2f / 98f, Host.Find("m_SelectNumWnd/m_Slider").GetComponent<UISlider>().sliderValue, 4);
        Game.Run("drag m_SelectNumWnd/m_Slider 100 0");
        // The total is count times unit price: 52 x 20 = 1040, the same 20 each as 60 points for 3
        // below.
        Assert.Equal("52", Game.Text("m_SelectNumWnd/m_SellNumLabel"));
        Assert.Equal("1040", Game.Text("m_SelectNumWnd/m_PriceTotle"));
        Game.Run("drag m_SelectNumWnd/m_Slider 500 0");
        // Plus at the top leaves the count at 99, the upper bound.
        Game.Run("click m_SelectNumWnd/m_PlusBtn");
        Assert.Equal("99", Game.Text("m_SelectNumWnd/m_SellNumLabel"));

        // Dragging far left returns to 1, so the two Plus clicks give 3.
        Game.Run("drag m_SelectNumWnd/m_Slider -1000 0");
        Game.Run("click m_SelectNumWnd/m_PlusBtn");
        Game.Run("click m_SelectNumWnd/m_PlusBtn");
        Game.Run("click m_SelectNumWnd/m_BuyBtn");
        Assert.Equal("Pay 60 points for 3 x Potion?", Game.Text("AlertYesNo/m_Text"));
        Game.Run("click AlertYesNo/m_Yes");
        Game.Until(() => GData.PlayerParams.GetItemNum(104) == 3, "three potions");
        C2M_BuyShopItem sent = Game.Sent<C2M_BuyShopItem>();
        Assert.Equal(new uint[] { 1001, 3, 1, 0 }, new uint[] { sent.uShopID, sent.uCount, sent.cCurrency, sent.uIndex });

        // One Escape pops one back-key entry and closes only the quantity window; its tween has
        // slid back to x 0 ten frames later.
        int stacked = MainScreen.self.m_BackKeys.m_Stack.Count;
        Game.Run("key Escape");
        Assert.Equal(stacked - 1, MainScreen.self.m_BackKeys.m_Stack.Count);
        Host.Frames(10);
        Assert.Equal(0f, Host.Find("m_SelectNumWnd/m_Tween").GetComponent<TweenPosition>().transform.localPosition.x);
        Assert.True(Game.Shown("BuyShopWnd/mGrid"));
        // Two more Escapes close the point shop and the shop street, leaving the back-key stack
        // empty.
        Game.Run("key Escape");
        Game.Run("key Escape");
        Assert.False(Game.Shown("BuyShopWnd"));
        Assert.True(Game.Shown("ShopStreetWnd") == false && MainScreen.self.m_BackKeys.m_Stack.Count == 0);
    }

    [Fact]
    public void TheAPWindowBuysOneOfTheChosenBreadAndShowsTheNewCountAndFriendsToPush()
    {
        // FriendCanPushCount 2 gives the AP window a friend button to show.
        Game.LoggedIn(setup: s => s.FriendCanPushCount = 2);
        Game.Run("click m_ShopBtn");
        Host.Frames(10);
        // Menu buttons are indexed from 0, so #2 is Recover AP and #3 is Hero slots, in the order
        // the hero slot test asserts.
        Game.Run("click ShopWnd/m_DragPanelGrid/MenuBtn01#2");
        Host.Frames(10);
        Assert.True(Game.Shown("RecoverApWnd/m_FriendBtn"));
        Assert.Equal("X0", Game.Text("RecoverApWnd/m_Ap50Num"));
        // Button #1 buys one Gold bread for 50 points, and its count label goes from X0 to X1.
        Game.Run("click RecoverApWnd/m_BuyBtns#1");
        Assert.Equal("Pay 50 points for 1 x Gold bread?", Game.Text("AlertYesNo/m_Text"));
        Game.Run("click AlertYesNo/m_Yes");
        Game.Until(() => Game.Text("RecoverApWnd/m_Ap50Num") == "X1", "the new count");
        C2M_BuyShopItem sent = Game.Sent<C2M_BuyShopItem>();
        Assert.Equal(new uint[] { 102, 1, 1 }, new uint[] { sent.uShopID, sent.uCount, sent.cCurrency });
        // Button #2 is refused while Memory bread is still held.
        Game.Run("click RecoverApWnd/m_BuyBtns#2");
        Assert.Equal("You still hold Memory bread.", Game.Text("AlertYesNo/m_Text"));
    }

    [Fact]
    public void TheHeroSlotDialogShowsTheLimitAndBuysEntry201()
    {
        Game.LoggedIn();
        Game.Run("click m_ShopBtn");
        Host.Frames(10);
        Assert.Equal(new[] { "Shop street", "Buy points", "Recover AP", "Hero slots", "Item slots" }, Host.Find("ShopWnd/m_DragPanelGrid").GetComponentsInChildren<MenuBtn01>().Select(b => b.m_Text.text));
        Game.Run("click ShopWnd/m_DragPanelGrid/MenuBtn01#3");
        // The prompt shows the price, the current limit 50 and the bought count out of 10; buying
        // raises the limit to 55.
        Assert.Equal("Pay 30 points for Hero slot?\nNow: 50\nBought: 0/10", Game.Text("AlertYesNo/m_Text"));
        Game.Run("click AlertYesNo/m_Yes");
        Game.Until(() => GData.PlayerParams.GetHeroLimit() == 55, "the new limit");
        Assert.Equal(201u, Game.Sent<C2M_BuyShopItem>().uShopID);
    }

    /// <summary>
    /// Each row gives country, level, system switch mask and the visible optional buttons: in TW,
    /// level 30 with all switches adds PVEShopBtn, level 20 lacks it, level 9 with no switches
    /// shows none, while CH still shows the charm shop.
    /// </summary>
    [Theory]
    [InlineData("TW", 30, 0xFF, "BuyPointBtn,CharmShopBtn,PVPShopBtn,PVEShopBtn")]
    [InlineData("TW", 20, 0xFF, "BuyPointBtn,CharmShopBtn,PVPShopBtn")]
    [InlineData("TW", 9, 0x00, "")]
    [InlineData("CH", 9, 0x00, "CharmShopBtn")]
    public void TheShopStreetShowsTheShopsItsRulesAllow(string country, int level, long switches, string shown)
    {
        // CH logs in on channel UC, other countries on NONE.
        Game.LoggedIn(country, country == "CH" ? "UC" : "NONE", s => { s.Level = level; s.SystemSwitch = switches; });
        Game.Run("click m_ShopStreetBtn");
        string[] optional = { "BuyPointBtn", "CharmShopBtn", "PVPShopBtn", "PVEShopBtn" };
        // Joining the visible buttons in fixed order lets one string compare the whole set.
        Assert.Equal(shown, string.Join(",", optional.Where(b => Game.Shown("ShopStreetWnd/" + b))));
    }
}
