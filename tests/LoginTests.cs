/*
 * Covers the login flows against the local server: a first login and a return with the stored
 * token, a missing agreement, no server, the version sent per platform and channel, a channel
 * login that comes first, refusals, an outdated version, an account with two players, consent in
 * Japan, and a failed map login. Some tests post protocol messages straight to the title task
 * without any server, so the title task's handlers are reached directly.
 */
using System;
using FY.NetworkTasks;
using Oblefen.Tasks;
using TELRELIN.Network.Protocols.GameClient.GameServer;
using UnityEngine;
using Xunit;

public class LoginTests : IDisposable
{
    public void Dispose() { Game.StopServer(); }

    [Fact]
    public void NewPlayerLogsInToTheMainScreenThenReturnsWithTheStoredToken()
    {
        // Steps are called one by one instead of through LoggedIn, so the state between Start and
        // Login can be checked.
        Game.StartServer();
        Game.Start();
        Game.Login();
        Assert.Null(GData.GetTask(FY.Tasks.Base.TaskType.TitleTask));
        Assert.False(Game.Shown("TitleWnd"));
        string name = Game.Text("MainScreen/m_NameLabel");
        Assert.StartsWith("Player", name);
        Assert.Equal("250", Game.Text("MainScreen/m_PointLabel"));
        Assert.Equal("Welcome to the local server", Game.Text("MainScreen/m_MarqueeLabel"));
        // The first login stores the account token in prefs as 32 lower-case hex characters.
        string token = PlayerPrefs.GetString("ESTSAccountToken1");
        Assert.Matches("^[0-9a-f]{32}$", token);

        // Keeping the prefs file makes the second login send the stored token as its account, and
        // the same player name comes back.
        Game.Start(keepPrefs: true);
        Game.Login();
        Assert.Equal(token, Game.Sent<C2A_Login>().pAccount);
        Assert.Equal(name, Game.Text("MainScreen/m_NameLabel"));
    }

    [Fact]
    public void WithNoAgreementLoadedTheLoginGoesOnAndJPStillAsksForConsent()
    {
        Game.StartServer();
        Game.Start();
        // The agreement is cleared after Start has waited for it. The TW login still goes on, and
        // in JP the login button still opens the agreement window.
        WWWResLoader.m_Agreement = null;
        Game.Login();
        Game.Start("JP");
        WWWResLoader.m_Agreement = null;
        Game.Until(() => Game.Shown("TitleWnd/m_LoginBtn"), "title");
        Game.Run("click TitleWnd/m_LoginBtn");
        Game.Until(() => Game.Shown("AgreementWnd"), "the agreement window");
    }

    [Fact]
    public void WithNoServerTheLoginEndsBackOnTheTitlePage()
    {
        // With no server the connection is refused. Two frames later the title shows page 3 in
        // place of page 0, and the connecting indicator is gone.
        Game.StopServer();
        Game.Start();
        Game.Until(() => Game.Shown("TitleWnd/m_LoginBtn"), "title");
        Game.Run("click TitleWnd/m_LoginBtn");
        Game.Until(() => ((NetworkTask)GData.GetTask(FY.Tasks.Base.TaskType.NetworkTask)).ConnectStatus == ConnectStatus.FailedConnect, "refused");
        Host.Frames(2);
        Assert.True(Game.Shown("TitleWnd/m_Pages#3"));
        Assert.False(Game.Shown("TitleWnd/m_Pages#0"));
        Assert.False(Game.Shown("ConnectingObject"));
    }

    [Theory]
    [InlineData("TW", "NONE", "0", 22u)]
    [InlineData("TW", "UC", "2", 1000020u)]
    [InlineData("CH", "UC", "2", 1003020u)]
    [InlineData("CHL", "LJ", "1", 9023u)]
    public void LoginSendsTheVersionOfItsPlatformAndChannel(string country, string channel, string platform, uint version)
    {
        Game.StartServer();
        Game.Start(country, channel, platform);
        Game.Login();
        Assert.Equal(version, Game.Sent<C2A_Login>().uVersion);
    }

    [Fact]
    public void BilibiliLogsInThroughTheChannelFirst()
    {
        Game.StartServer();
        // This channel's own login packet must go out before C2A_Login; the order is taken from
        // the indexes in the recorded list.
        Game.Start("CH", "BILIBILI", "0");
        Game.Login();
        C2A_BSGameLogin bs = Game.Sent<C2A_BSGameLogin>();
        // The channel login is expected with game_id 101 and version "1".
        Assert.Equal(101, bs.game_id);
        Assert.Equal("1", bs.version);
        Assert.True(Game.Net.Sent.IndexOf(bs) < Game.Net.Sent.IndexOf(Game.Sent<C2A_Login>()));
    }

    [Theory]
    [InlineData(C2A_Login.TYPE.NEWTYPE, "A new version is out. Please update the app.")]
    [InlineData(C2A_Login.TYPE.MAINTAIN, "The server is under maintenance.")]
    [InlineData(C2A_Login.TYPE.NEWVERSION, "A new version is being prepared.")]
    [InlineData((C2A_Login.TYPE)0, "Login failed.")]
    public void EachRefusalShowsItsAlertAndReturnsToTheTitle(C2A_Login.TYPE type, string text)
    {
        // No server is started; each refusal is posted straight to the title task, and a uAct of 0
        // gives the general failure text.
        Game.Start();
        Game.Until(() => Game.Shown("TitleWnd"), "title");
        GData.PostMessage(FY.Tasks.Base.TaskType.TitleTask, TitleTask.Message_Protocol, new A2C_Login { uAct = (uint)type });
        Assert.Equal(text, Game.Text("AlertWnd/m_Text"));
        Host.Frames(1);
        Assert.True(Game.Shown("TitleWnd/m_Pages#3"));
    }

    [Fact]
    public void AnOldVersionIsRefusedByTheServerAndItsAlertOpensTheUpdatePage()
    {
        Game.StartServer();
        // Platform "7" is refused by the server as an old version.
        Game.Start("TW", "NONE", "7");
        Game.Until(() => Game.Shown("TitleWnd/m_LoginBtn"), "title");
        Game.Run("click TitleWnd/m_LoginBtn");
        Game.Until(() => Game.Shown("AlertWnd"), "alert");
        Host.Frames(1);
        Assert.Equal("A new version is out. Please update the app.", Game.Text("AlertWnd/m_Text"));
        System.IO.TextWriter old = Console.Out;
        System.IO.StringWriter console = new System.IO.StringWriter();
        Console.SetOut(console);
        // The OK button writes an OpenURL line to the console. Console.Out is swapped to capture
        // it and is put back in finally even if the click fails.
        try { Game.Run("click AlertWnd/m_OK"); } finally { Console.SetOut(old); }
        Assert.Contains("[OpenURL] http://127.0.0.1/update", console.ToString());
    }

    [Fact]
    public void AnAccountWithTwoPlayersShowsThePickerAndThePickLogsIn()
    {
        // The account is added before the server starts; the prefs below select server index 1 and
        // that account's token before the login button is pressed.
        Game.StartServer(s => s.AddAccount("two-players", "Knight", "Mage"));
        Game.Start();
        PlayerPrefs.SetInt("ESTSServerIndex", 1);
        PlayerPrefs.SetString("ESTSAccountToken1", "two-players");
        Game.Until(() => Game.Shown("TitleWnd/m_LoginBtn"), "title");
        Game.Run("click TitleWnd/m_LoginBtn");
        Game.Until(() => Game.Shown("m_MergePlayerGrid") && Host.Find("m_MergePlayerGrid").transform.childCount == 2, "picker");
        GameObject mage = Host.Find("m_MergePlayerGrid").transform.GetChild(1).gameObject;
        // The second child of the picker is the Mage, labelled with its name and level.
        Assert.Equal("Mage Lv30", mage.GetComponent<UILabel>().text);
        Game.Run("click m_MergePlayerGrid/" + mage.name);
        Game.Until(() => MainTask.m_MainTask != null && GData.PlayerParams.m_Heros.Count > 0, "main screen");
        Assert.Equal("Mage", Game.Text("MainScreen/m_NameLabel"));
    }

    [Fact]
    public void JapanShowsTheAgreementOnceAndNotAfterAcceptingIt()
    {
        Game.StartServer();
        Game.Start("JP");
        Game.Until(() => Game.Shown("TitleWnd/m_LoginBtn"), "title");
        Game.Run("click TitleWnd/m_LoginBtn");
        // In JP the first click opens the agreement, and no C2A_Login goes out until it is
        // accepted.
        Assert.StartsWith("Terms of use", Game.Text("AgreementWnd/m_Text"));
        Assert.Null(Game.Sent<C2A_Login>());
        Game.Run("click AgreementWnd/m_AcceptBtn");
        Game.Until(() => MainTask.m_MainTask != null, "main screen");

        // The acceptance stays in the kept prefs, so the second JP login skips the agreement.
        Game.Start("JP", keepPrefs: true);
        Game.Login();
        Assert.False(Game.Shown("AgreementWnd"));
    }

    [Fact]
    public void AFailedMapLoginShowsTheLostConnectionAlert()
    {
        Game.Start();
        Game.Until(() => Game.Shown("TitleWnd"), "title");
        // A failed map login shows the lost-connection alert and never creates the main task.
        GData.PostMessage(FY.Tasks.Base.TaskType.TitleTask, TitleTask.Message_Protocol, new M2C_MapLogin { is_succeeded = false });
        Assert.Equal("The connection was lost.", Game.Text("AlertYesNo/m_Text"));
        Assert.Null(MainTask.m_MainTask);
    }
}
