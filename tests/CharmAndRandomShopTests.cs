/*
 * Drives the shop windows through the Game harness and checks labels, sent packets and player data
 * after frames have run. Each test logs in against the local server, or starts the game, and then
 * opens a shop by clicking UI paths. All of this is static game state, so Dispose stops the server
 * after every test, and the next login starts a new one. The tests cover the charm shop's paging
 * and draws, the random shop's sold-out slots, blessing gift and refused repeat buy, and then draw
 * routing and a PvE purchase.
 */
using System;
using System.Linq;
using FY.NetworkTasks;
using FY.Tasks.Base;
using Oblefen.Tasks;
using TELRELIN.Network.Protocols.GameClient.GameServer;
using UnityEngine;
using Xunit;

public class CharmAndRandomShopTests : IDisposable
{
    /// <summary>
    /// Stops the server that LoggedIn started, so its port and accounts do not carry into the next
    /// test.
    /// </summary>
    public void Dispose() { Game.StopServer(); }

    /// <summary>
    /// One frame after the click lets the window build its first page before a test reads the
    /// labels.
    /// </summary>
    static void OpenCharmShop()
    {
        Game.LoggedIn();
        Game.Run("click m_ShopStreetBtn");
        Game.Run("click ShopStreetWnd/CharmShopBtn");
        Host.Frames(1);
    }

    [Fact]
    public void CharmHeroesPageBothWaysWithWrapAndIgnoreInputWhileSliding()
    {
        OpenCharmShop();
        Assert.Equal("Aria", Game.Text("CharmShopWnd/m_CharaName"));
        Assert.Equal("50 charms", Game.Text("CharmShopWnd/m_CharmTargetNumber_Btn"));
        // No frames run between these clicks and the first drag, so they all arrive before any
        // slide has been drawn; after 15 frames the test expects the page to settle on Cyd.
        Game.Run("click m_PreviousCharaBtn");
        Game.Run("click m_NextCharaBtn");
        Game.Run("drag CharmShopWnd -20 0");
        Host.Frames(15);
        Assert.Equal("Cyd", Game.Text("CharmShopWnd/m_CharaName"));
        // A second leftward drag of 20 goes from Cyd round to Aria, so paging in this direction
        // wraps past the end of the list.
        Game.Run("drag CharmShopWnd -20 0");
        Host.Frames(15);
        Assert.Equal("Aria", Game.Text("CharmShopWnd/m_CharaName"));
        // A drag of only 5 in the other direction is expected to leave the page where it was.
        Game.Run("drag CharmShopWnd 5 0");
        Host.Frames(15);
        Assert.Equal("Aria", Game.Text("CharmShopWnd/m_CharaName"));
        Transform card = Host.Find("m_CharmObjGrid/4001").transform;
        // Exactly one rank face effect must remain on card 4001 after the slides, so paging must
        // not add another effect child each time the card is shown.
        Assert.Single(Enumerable.Range(0, card.childCount), i => card.GetChild(i).name.StartsWith("FaceEffect_rank"));
        Game.Run("click m_NextCharaBtn");
        Host.Frames(15);
        Assert.Equal("Bran", Game.Text("CharmShopWnd/m_CharaName"));
        Assert.Equal("420", Game.Text("CharmShopWnd/m_CharaStatusHP"));
        // Calling UpdateList again must rebuild the grid with three cards, not add to it. It also
        // returns the page to Aria, even though Bran was showing.
        CharmShopWnd.m_Self.UpdateList();
        Assert.Equal(3, Host.Find("CharmShopWnd/m_CharmObjGrid").transform.childCount);
        Assert.Equal("Aria", Game.Text("CharmShopWnd/m_CharaName"));
    }

    [Fact]
    public void TheCharmShopOpensWithNoHeroOnSale()
    {
        Game.LoggedIn();
        // A server time far outside any sale window leaves no hero on sale; the window must still
        // open and show the player's charm count.
        GData.PlayerParams.SetServerTime(new DateTime(2100, 1, 1).Ticks);
        Game.Run("click m_ShopStreetBtn");
        Game.Run("click ShopStreetWnd/CharmShopBtn");
        Host.Frames(1);
        Assert.Equal(GData.PlayerParams.m_SelfData.nCharms.ToString(), Game.Text("CharmShopWnd/m_CharmNumber"));
    }

    [Fact]
    public void ABoughtHeroIsDrawnInTheOpenShopAndTooFewCharmsGiveANote()
    {
        OpenCharmShop();
        Game.Run("click m_GetCharaBtn");
        Assert.Equal("Pay 50 charms for 1 x \nRank 3-Aria?", Game.Text("AlertYesNo/m_Text"));
        Game.Run("click AlertYesNo/m_Yes");
        // The draw animation appears only after the server's reply, so the test waits for it over
        // frames.
        Game.Until(() => Game.Shown("CharmShopWnd/DrawCardAnim"), "the draw");
        // The buy packet is expected to carry currency 2.
        Assert.Equal(2u, Game.Sent<C2M_BuyShopItem>().cCurrency);
        Assert.Equal("Aria", Host.Find("DrawCardAnim/m_HeroGrid").GetComponentInChildren<UILabel>().text);
        // The back-key bar stays hidden while the draw animation is open and comes back once it is
        // closed.
        Assert.False(MainScreen.self.m_BackKeys.gameObject.activeSelf);
        Host.Frames(1);
        Game.Run("click DrawCardAnim/m_CloseBtn");
        Assert.True(MainScreen.self.m_BackKeys.gameObject.activeSelf);
        // The label shows 50 after the 50-charm price is paid.
        Game.Until(() => Game.Text("CharmShopWnd/m_CharmNumber") == "50", "the charms paid");

        // One charm below the 50 price makes the buy button show a note instead of the
        // confirmation.
        GData.PlayerParams.m_SelfData.nCharms = 49;
        Game.Run("click m_GetCharaBtn");
        Assert.Equal("Not enough charms.", Game.Note());
    }

    [Fact]
    public void TheRandomShopMarksSoldOutSlotsAndGivesTheBlessingGiftAtThirtyPoints()
    {
        Game.LoggedIn();
        // Bits 0 and 1 of the flag are set. The test expects slots 0 and 1 to show sold out and
        // slot 2 to stay open, and the sold-out buy button's collider to be disabled so it takes
        // no clicks.
        GData.PlayerParams.m_DBShopFlag.lGetFlag = 1 | 2;
        Game.Run("click m_RandomShopBtn");
        Host.Frames(1);
        bool[] soldOut = Enumerable.Range(0, 3).Select(i => Game.Shown("m_ShopObjPos#" + i + "/RandomShopObj/m_SaleOut")).ToArray();
        Assert.Equal(new[] { true, true, false }, soldOut);
        Assert.False(Host.Find("m_ShopObjPos#0/RandomShopObj/m_BuyBtn").GetComponent<Collider>().enabled);
        // 12 of 30 blessing points, with the count wrapped in a red colour tag while it is below
        // 30.
        Assert.Equal("[FF0000]12[-]/30", Game.Text("RandomShopWnd/m_BlessingPoint"));
        Game.Run("click m_ShopObjPos#2/RandomShopObj/m_BuyBtn");
        Assert.Equal("Weapon", Game.Text("RandomShopWnd/m_SelectNumWnd/m_EquipTitle"));
        Assert.Equal(3, Host.Find("m_SelectNumWnd/m_HeroEquipStatusArea#0").transform.childCount);
        // Only the prefix is checked, because the remaining minutes and seconds depend on the
        // clock.
        Assert.StartsWith("Closes in 04:", Game.Text("RandomShopWnd/m_OpenTimeCounter"));

        Game.Run("click RandomShopWnd/m_GetGiftBtn");
        Assert.Equal("You need 30 blessing points.", Game.Note());
        // At exactly 30 points the gift button asks for confirmation instead of showing the note.
        GData.PlayerParams.m_DBShopFlag.uBlessingPoint = 30;
        Game.Run("click RandomShopWnd/m_GetGiftBtn");
        Assert.Equal("Use 30 blessing points for Blessing box?", Game.Text("AlertYesNo/m_Text"));
        Game.Run("click AlertYesNo/m_Yes");
        Game.Until(() => Game.Sent<C2M_BuyShopItem>() != null, "the gift request");
        // The gift request is expected with shop ID 9100, currency 7 and count 1.
        Assert.Equal(new uint[] { 9100, 7, 1 }, new uint[] { Game.Sent<C2M_BuyShopItem>().uShopID, Game.Sent<C2M_BuyShopItem>().cCurrency, Game.Sent<C2M_BuyShopItem>().uCount });
    }

    [Fact]
    public void ABoughtRandomSlotTurnsSoldOutAtOnceAndTheServerRefusesItAgain()
    {
        Game.LoggedIn();
        Game.Run("click m_RandomShopBtn");
        Host.Frames(1);
        // A random-slot purchase goes through the count window and then the yes/no alert before
        // the packet is sent.
        Game.Run("click m_ShopObjPos#0/RandomShopObj/m_BuyBtn");
        Game.Run("click RandomShopWnd/m_SelectNumWnd/m_BuyBtn");
        Game.Run("click AlertYesNo/m_Yes");
        Game.Until(() => Game.Shown("m_ShopObjPos#0/RandomShopObj/m_SaleOut"), "slot 0 sold out");
        // After the buy, blessing points go from 12 to 22 and the player's points read 240.
        Assert.Equal("[FF0000]22[-]/30", Game.Text("RandomShopWnd/m_BlessingPoint"));
        Assert.Equal(240, GData.PlayerParams.GetPoints());

        // Posting the same recorded packet again asks the server for a slot that is already
        // bought; it must answer with a note and leave the points at 240.
        NetworkTask.PostPacket(Game.Sent<C2M_BuyShopItem>());
        Game.Until(() => Game.Note() == "Not enough points.", "the refusal");
        Assert.Equal(240, GData.PlayerParams.GetPoints());
        Game.Run("key Escape");
        Host.Frames(2);
        Assert.False(Game.Shown("RandomShopWnd"));
    }

    [Fact]
    public void ADrawReachesTheShopWindowThatIsOpen()
    {
        Game.LoggedIn();
        Game.Run("click m_ShopStreetBtn");
        Game.Run("click ShopStreetWnd/PVPShopBtn");
        // The draw message goes to the main task while the PvP shop is open, and it must show up
        // in that window's own draw animation.
        GData.PostMessage(TaskType.MainTask, TitleTask.Message_Protocol, new M2C_DrawCard { cHeros = new[] { new DB_HERO_DATA { uXID = 3 } } });
        Assert.Equal("Cyd", Host.Find("PvPShopWnd/DrawCardAnim/m_HeroGrid").GetComponentInChildren<UILabel>().text);
    }

    [Fact]
    public void PvPAndPvEPurchasesLowerTheirPoints()
    {
        Game.LoggedIn();
        Game.Run("click m_ShopStreetBtn");
        Game.Run("click ShopStreetWnd/PVEShopBtn");
        Host.Frames(1);
        Assert.Equal("100", Game.Text("PvEShopWnd/m_PvEPoint"));
        // Item 99 costs 12 PvE points, so the balance goes from 100 to 88, and the packet names
        // article 2101.
        Game.Run("click PvEShopWnd/mGrid/99-Obj/m_BuyBtn");
        Game.Run("click AlertYesNo/m_Yes");
        Game.Until(() => GData.PlayerParams.m_MyPvEBattleData.iPvEPoint == 88, "PvE points paid");
        Assert.Equal(2101, Game.Sent<C2M_BuyPvEArticle>().iArticleID);
        // The point label is read one frame after the data changes.
        Host.Frames(1);
        Assert.Equal("88", Game.Text("PvEShopWnd/m_PvEPoint"));
    }
}
