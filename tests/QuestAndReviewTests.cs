/*
 * Checks the quest menu, PvP replay reports, the top-three ranking entry, the hero picker, and the
 * main screen's report, ranking and hero buttons, all through UI paths and labels. Review builds a
 * report against a fixed server time at noon on 10 June 2026, so the ages it shows can be checked
 * exactly, and packed battles are handed over as base64 battle text. One test changes a shared
 * hero row and puts it back in finally, so the table looks the same to later tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FY.GameData;
using TELRELIN.Network.Protocols.GameClient.GameServer;
using UnityEngine;
using Xunit;

public class QuestAndReviewTests : IDisposable
{
    public void Dispose() { Game.StopServer(); }

    static string[] MenuTexts()
    {
        // Button texts are read in grid order.
        return Host.Find("QuestWndList/m_DragPanelGrid").GetComponentsInChildren<MenuBtn01>().Select(b => b.m_Text.text).ToArray();
    }

    [Theory]
    [InlineData("JP", "Daily quests,Main quests,Side quests,Achievements,Returning players")]
    [InlineData("TW", "Daily quests,Main quests,Side quests,Achievements,Event book,Returning players")]
    public void TheQuestMenuBuildsItsButtonsOnceAndOpensEachList(string country, string texts)
    {
        // The JP row has no Event book button; the TW row has six buttons.
        Game.LoggedIn(country);
        Game.Run("click m_QuestBtn");
        Assert.Equal(texts, string.Join(",", MenuTexts()));
        Game.Run("key Escape");
        // Opening the menu again after Escape must give the same list, not a second set of
        // buttons.
        Game.Run("click m_QuestBtn");
        Assert.Equal(texts, string.Join(",", MenuTexts()));

        // The last button is Returning players for both countries.
        int last = texts.Split(',').Length - 1;
        // A NewHandWnd with one step in group 40 is created, and the button's counter is set to
        // "1" before the click.
        NewHandWnd.m_Self = new GameObject("NewHandWnd").AddComponent<NewHandWnd>();
        NewHandWnd.m_Self.m_Group = new[] { new NewHandWnd.Step { uGroup = 40 } };
        Host.Find("QuestWndList/m_DragPanelGrid/MenuBtn01#" + last).GetComponent<MenuBtn01>().m_CounterLabel.text = "1";
        Game.Run("click QuestWndList/m_DragPanelGrid/MenuBtn01#" + last);
        Host.Frames(10);
        Assert.Equal("Returning players", Game.Text("MainScreen/m_Title"));
        Assert.Equal("Returning players", Game.Text("m_QuestWnd/m_Title"));
        // Escape leaves the list, puts the title back to Quests and closes the quest window.
        Game.Run("key Escape");
        Host.Frames(10);
        Assert.Equal("Quests", Game.Text("MainScreen/m_Title"));
        Assert.False(Game.Shown("m_QuestWnd"));
    }

    static PvPReviewObj Review(PVP_REVIEW_DATA data)
    {
        if (MainScreen.self == null) MainScreen.Create();
        GData.PlayerParams.SetServerTime(new DateTime(2026, 6, 10, 12, 0, 0).Ticks);
        // A missing name or battle text is filled in, so each test only sets the fields it checks.
        data.sNameString = data.sNameString ?? "Rival";
        data.pBattle = data.pBattle ?? string.Empty;
        return PvPReviewObj.Create(MainScreen.self.transform, Vector3.zero, data);
    }

    [Fact]
    public void AReportTellsItsAgeInItsLargestWholeUnit()
    {
        Game.Start();
        DateTime now = new DateTime(2026, 6, 10, 12, 0, 0);
        // Relative to the fixed noon: 3 days back gives "3 days ago", 90 minutes gives "1 h ago",
        // 5.5 minutes gives "5 min ago", 42 seconds gives "42 s ago", and a time an hour ahead
        // gives "0 s ago".
        string[] ages = new[] { now.AddDays(-3), now.AddMinutes(-90), now.AddMinutes(-5.5), now.AddSeconds(-42), now.AddHours(1) }
            .Select(t => Review(new PVP_REVIEW_DATA { lTime = t.Ticks }).m_BeforeTime.text).ToArray();
        Assert.Equal(new[] { "3 days ago", "1 h ago", "5 min ago", "42 s ago", "0 s ago" }, ages);
    }

    [Fact]
    public void ReplayRebuildsBothTeamsWithTheirStartPositionsAndBadBattleTextHidesIt()
    {
        Game.Start();
        // Text that is not base64 hides the replay button but still sets the status sprite to
        // Attack; an empty battle hides the button too.
        PvPReviewObj broken = Review(new PVP_REVIEW_DATA { pBattle = "not base64!" });
        Assert.False(broken.m_ShowReviewBtn.activeSelf);
        Assert.Equal("Attack", broken.m_StatusSprite.spriteName);
        Assert.False(Review(new PVP_REVIEW_DATA()).m_ShowReviewBtn.activeSelf);

        PVP_CREATE_BATTLE battle = new PVP_CREATE_BATTLE
        {
            cPlayerHeros = new[] { new DB_HERO_DATA { uXID = 1 } },
            cDefenderHeros = new[] { new DB_HERO_DATA { uXID = 3, nLevel = 9, uWeapon = 401, uWReinATK = 4 } },
            uDefenderTechDataIDs = new uint[] { 1, 2 },
            nSeed = 77,
        };
        // The packed battle goes into the report as base64 text.
        PvPReviewObj review = Review(new PVP_REVIEW_DATA { pBattle = Convert.ToBase64String(battle.Pack()), bResult = true, iRankingInt = 5 });
        Assert.True(review.m_ShowReviewBtn.activeSelf);
        review.ShowReviewBtn(null);
        // The result line is expected to combine the win, the ranking value and the battle's seed.
        Assert.Equal("WIN 5 (seed 77)", Game.Text("PvPBattleWnd/m_Result"));
        Assert.Equal("Cyd Lv9 HP530 ATK119 DEF67 pos0", Game.Text("PvPBattleWnd/m_DefenderTeam"));
    }

    [Fact]
    public void HeroStartPositionsFollowTheFlagOrder()
    {
        DB_HERO_DATA[] heroes = { new DB_HERO_DATA { uXID = 1, uFlag = 128 | 256 }, new DB_HERO_DATA { uXID = 2, uFlag = 256 | 512 }, new DB_HERO_DATA { uXID = 3, uFlag = 512 | 1024 }, new DB_HERO_DATA { uXID = 1, uFlag = 1024 }, new DB_HERO_DATA { uXID = 1 } };
        Game.Start();
        PvPReviewObj review = Review(new PVP_REVIEW_DATA { pBattle = Convert.ToBase64String(new PVP_CREATE_BATTLE { cPlayerHeros = heroes }.Pack()) });
        review.ShowReviewBtn(null);
        // Only the last word of each team line, its position, is compared.
        string[] positions = Game.Text("PvPBattleWnd/m_PlayerTeam").Split('\n').Select(l => l.Substring(l.LastIndexOf(' ') + 1)).ToArray();
        // By flags, 128|256 gives pos0, 256|512 gives pos2, 512|1024 gives pos1, 1024 alone gives
        // pos3, and no flags gives pos0.
        Assert.Equal(new[] { "pos0", "pos2", "pos1", "pos3", "pos0" }, positions);
    }

    [Fact]
    public void TopThreeEntryLeavesItsLabelsBlankForAHeroWithoutAPictureGroup()
    {
        Game.Start();
        MainScreen.Create();
        TopThreeObj top = MainScreen.self.m_TopThree[0];
        // Hero 999 has no row, yet the name label is still set and the sprite name ends in "w-00".
        top.SetData(999, "Ghost", "Lv 1", "Level", "1");
        Assert.Equal("Ghost", top.m_NameLabel.text);
        Assert.Equal("w-00", top.m_PicSprite.spriteName.Substring(1));
        // With hero 1's picture ID set to 99, the entry leaves its name blank. The ID is put back
        // to 11 in finally because the table is shared by every test.
        _GAMEDATA_<uint, _HERODATA_>.GetData(1).uPicid = 99;
        try
        {
            top.SetData(1, "Aria", "Lv 5", "Level", "5");
            Assert.Equal(string.Empty, top.m_NameLabel.text);
        }
        finally { _GAMEDATA_<uint, _HERODATA_>.GetData(1).uPicid = 11; }
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void TheHeroPickerWithALimitOfOneClosesOnTheFirstPick(int limit)
    {
        Game.LoggedIn();
        List<string> picked = new List<string>();
        // The back key is registered for the hero select window before the window is made.
        MainScreen.self.m_BackKeys.AddWnd(BackKeys.BackBtnType.MAIN_WND, BackKeys.BackBtnType.HERO_SELECT_WND);
        AlertHeroSelectWnd.Create(MainScreen.self.transform, Vector3.zero, HeroSelectWnd.WndSize.ROWS_5, limit, HeroSelectWnd.HeroNumType.ALL, l => picked.Add(string.Join(",", l.Select(h => h.uXID))), HeroSelectWnd.FilterType.NONE);
        // With a limit of 0 or 1 there is no confirm button.
        Assert.False(AlertHeroSelectWnd.self.m_ConfirmBtn.gameObject.activeSelf);
        Host.Frames(1);
        Game.Run("click HeroSelectWnd/m_Grid/" + GData.PlayerParams.m_Heros[1].lUniqID);
        // Picking the second hero closes the picker on that pick and passes its XID, "2", to the
        // callback.
        Assert.Equal(new[] { "2" }, picked);
        Assert.False(Game.Shown("AlertHeroSelectWnd"));
    }

    [Fact]
    public void MainScreenButtonsListReportsRankingAndPickedHeroes()
    {
        Game.LoggedIn();
        Game.Run("click m_PvPReviewBtn");
        Game.Until(() => Host.Find("m_PvPReviewGrid") != null && Host.Find("m_PvPReviewGrid").transform.childCount == 2, "two reports");
        // The reports are sorted by object name before their player names are compared.
        Assert.Equal(new[] { "Rival", "Raider" }, Host.Find("m_PvPReviewGrid").GetComponentsInChildren<PvPReviewObj>().OrderBy(r => r.name).Select(r => r.m_PlayerName.text));
        Game.Run("click m_RankingBtn");
        Game.Until(() => Game.Text("m_TopThree#0/m_NameLabel") == "Champion", "the ranking");
        Assert.Equal("Lv 75", Game.Text("m_TopThree#1/m_LevelLabel"));
        Game.Run("click m_HeroSelectBtn");
        Host.Frames(1);
        Game.Run("click HeroSelectWnd/m_Grid/" + GData.PlayerParams.m_Heros[0].lUniqID);
        // Picking the first hero from the main screen's picker opens an alert with its name.
        Assert.Equal("Aria", Game.Text("AlertWnd/m_Text"));
    }
}
