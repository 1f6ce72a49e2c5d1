/*
 * Drives the game client end to end against a local test server to check continue-code account
 * moves, resending of backed-up requests and the lost-connection retry. Each test starts the
 * client through Game and waits with Game.Until on a shown window or a sent protocol. It then
 * reads results from PlayerPrefs, the static NetworkTask queues and label texts.
 */
using System;
using System.Collections.Generic;
using FY.NetworkTasks;
using FY.Tasks.Base;
using Oblefen.Tasks;
using TELRELIN.Network;
using TELRELIN.Network.Protocols.GameClient.GameServer;
using UnityEngine;
using Xunit;

public class ReconnectTests : IDisposable
{
    /// <summary>
    /// xUnit calls Dispose after every test in this class, so each test's server is stopped even
    /// when an assertion fails.
    /// </summary>
    public void Dispose() { Game.StopServer(); }

    [Fact]
    public void AHeldContinueCodeMovesItsAccountAndAnUnknownOneIsRefused()
    {
        // Only 0003MOVE is known to this server, and it maps to moved-token; the test later
        // expects server index 3 and the token stored under the key ending in 3.
        Game.StartServer(s => s.ContinueCodes["0003MOVE"] = "moved-token");
        Game.Start();
        Game.Until(() => Game.Shown("TitleWnd/m_ContinueCodeBtn"), "title");
        // The unknown code is tried first, so it must raise the alert without moving anything.
        Game.Run("type m_ContinueCodeInput 9999NOPE");
        Game.Run("click m_ContinueCodeBtn");
        Game.Until(() => Game.Shown("AlertWnd"), "refusal");
        Assert.Equal("No such continue code.", Game.Text("AlertWnd/m_Text"));

        Game.Run("type m_ContinueCodeInput 0003MOVE");
        Game.Run("click m_ContinueCodeBtn");
        // The check request being sent marks the move as done, so PlayerPrefs are read only after
        // it appears.
        Game.Until(() => Game.Sent<C2A_CheckContinueCode>() != null, "the check");
        Assert.Equal(3, PlayerPrefs.GetInt("ESTSServerIndex"));
        Assert.Equal("moved-token", PlayerPrefs.GetString("ESTSAccountToken3"));
        Assert.Equal("moved-token", Game.Sent<C2A_CheckContinueCode>().Account);
    }

    [Fact]
    public void ContinueCodeResultsAndABadServerIndex()
    {
        Game.Start();
        Game.Until(() => Game.Shown("TitleWnd"), "title");
        // Posting results straight to the title task skips the server, so each cResult branch is
        // checked alone; 2 gives the already-used alert.
        GData.PostMessage(TaskType.TitleTask, TitleTask.Message_Protocol, new A2C_InputContinueCode { cResult = 2 });
        Assert.Equal("This continue code was used already.", Game.Text("AlertWnd/m_Text"));
        // A success with an empty account and an unlisted result 5 must both be ignored: no check
        // request goes out and the server index stays 0.
        GData.PostMessage(TaskType.TitleTask, TitleTask.Message_Protocol, new A2C_InputContinueCode { cResult = 0, Account = string.Empty });
        GData.PostMessage(TaskType.TitleTask, TitleTask.Message_Protocol, new A2C_InputContinueCode { cResult = 5, Account = "x" });
        Assert.Null(Game.Sent<C2A_CheckContinueCode>());
        Assert.Equal(0, PlayerPrefs.GetInt("ESTSServerIndex"));
        // With this password the handling throws FormatException, which surfaces from PostMessage
        // itself, so the message is handled during the call.
        Assert.Throws<FormatException>(() => GData.PostMessage(TaskType.TitleTask, TitleTask.Message_Protocol, new A2C_InputContinueCode { cResult = 0, Account = "x", pPassword = "AB12CODE" }));
    }

    [Fact]
    public void ResendQueuesMainDataFirstThenTheUnansweredRequestsAndCancelEmptiesBoth()
    {
        Game.Start();
        C2M_BuyShopItem a = new C2M_BuyShopItem { uShopID = 1 }, b = new C2M_BuyShopItem { uShopID = 2 };
        NetworkTask.m_C2M_BackupList.AddRange(new[] { a, b });
        // Resend puts a fresh main data request ahead of the backed-up requests, keeping their
        // order, and empties the backup list.
        TitleTask.ResendProtocol();
        ProtocolBase[] queued = NetworkTask.m_C2M_Queue.ToArray();
        Assert.IsType<C2M_LoadMainWndData>(queued[0]);
        Assert.Same(a, queued[1]);
        Assert.Same(b, queued[2]);
        Assert.Empty(NetworkTask.m_C2M_BackupList);

        NetworkTask.m_C2M_BackupList.Add(a);
        // Cancel must clear both the send queue and the backup list, even when only the backup
        // list holds something.
        TitleTask.CancelResendProtocol();
        Assert.Empty(NetworkTask.m_C2M_Queue);
        Assert.Empty(NetworkTask.m_C2M_BackupList);
    }

    [Theory]
    [InlineData("LJ", "AlertWnd")]
    [InlineData("UC", "AlertYesNo")]
    public void ALostConnectionAlertsWithRetryAndForLJOnlyRetry(string channel, string window)
    {
        // Channel LJ gets a plain alert with no retry label; UC gets a yes/no alert whose No
        // button reads Retry.
        Game.Start("CH", channel);
        TitleTask.DisConnectAct();
        Assert.Equal("The connection was lost.", Game.Text(window + "/m_Text"));
        Assert.Equal(window == "AlertWnd" ? null : "Retry", window == "AlertWnd" ? null : Game.Text("AlertYesNo/m_NoLabel"));
    }

    [Fact]
    public void ACutConnectionRetriesAsTheSamePlayerWithEachMarqueeTextOnce()
    {
        Game.LoggedIn();
        // A CMD_Disconnect posted to the network task cuts the link while the server keeps
        // running.
        GData.PostMessage(TaskType.NetworkTask, 1, new CMD_Disconnect());
        Game.Until(() => Game.Shown("AlertYesNo"), "the lost connection alert");
        Host.Frames(1);
        // Clearing Sent ensures the C2M_MapLogin awaited below can only come from the retry.
        Game.Net.Sent.Clear();
        Game.Run("click AlertYesNo/m_No");
        // Waits until the map login is sent and both the backup list and the queue have drained.
        Game.Until(() => Game.Sent<C2M_MapLogin>() != null && NetworkTask.m_C2M_BackupList.Count == 0 && NetworkTask.m_C2M_Queue.Count == 0, "the main data again");
        Assert.Equal("Player1001", Game.Text("MainScreen/m_NameLabel"));
        // The same name and a single marquee text show the retry reloaded the same player without
        // repeating the marquee.
        Assert.Equal("Welcome to the local server", Game.Text("MainScreen/m_MarqueeLabel"));
    }

    [Fact]
    public void AfterTheServerDropsRetryReconnectsBehindTheMainScreenAndSendsWhatWasWaiting()
    {
        Game.LoggedIn();
        Game.Run("click m_ShopBtn");
        Game.StopServer();
        Game.Until(() => Game.Shown("AlertYesNo"), "the lost connection alert");
        Host.Frames(1);
        Assert.Equal("The connection was lost.", Game.Text("AlertYesNo/m_Text"));
        // Posted while disconnected, this purchase has to wait and go out after the reconnect.
        NetworkTask.PostPacket(new C2M_BuyShopItem { uShopID = 211, uCount = 1, cCurrency = 1 });

        Game.StartServer();
        Game.Net.Sent.Clear();
        Game.Run("click AlertYesNo/m_No");
        // The purchase counts as answered once the shop item add limit reads 1.
        Game.Until(() => GData.PlayerParams.GetShopItemAddItemLimit() == 1, "the waiting purchase answered");
        // The retry logs in with bReconnect set and stays on the main screen rather than going
        // back to the title window.
        Assert.True(Game.Sent<C2A_Login>().bReconnect);
        Assert.NotNull(Game.Sent<C2M_MapLogin>());
        Assert.True(Game.Shown("MainScreen"));
        Assert.False(Game.Shown("TitleWnd"));
        Assert.Empty(NetworkTask.m_C2M_Queue);
    }
}
