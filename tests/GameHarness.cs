/*
 * Runs the game in this process for tests. StartServer starts the local GameServer. Start clears
 * the static game state, starts Host with a country, channel and platform, and swaps the game's
 * network task for a RecordingNetworkTask that keeps every packet it sends. Tests then drive the
 * UI with Run, wait with Until, read the screen with Text, Shown and Note, and read the newest
 * packet of a type with Sent. The usual order is StartServer, Start and then Login, and LoggedIn
 * does all three. Because everything is static, the assembly attribute turns off parallel tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using FY.NetworkTasks;
using Oblefen.Tasks;
using TELRELIN.Network;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Records what the game sends, and sends it on as the real task does.</summary>
public class RecordingNetworkTask : NetworkTask
{
    /// <summary>
    /// Packets are kept in the order they were recorded, whether they came from a message with ID 1
    /// or from the outgoing queue.
    /// </summary>
    public List<object> Sent = new List<object>();
    public RecordingNetworkTask() : base(0) { }
    public override object HandleMessage(FY.Tasks.Base.Message msg)
    {
        // The parameter is recorded before the base task handles the message.
        if (msg.ID == 1) Sent.Add(msg.Param);
        return base.HandleMessage(msg);
    }
    public override void Update()
    {
        // Queued packets are recorded only while the task is connected and a main task exists.
        // They are recorded before base.Update runs.
        if (ConnectStatus == ConnectStatus.Connected && MainTask.m_MainTask != null) Sent.AddRange(m_C2M_Queue);
        base.Update();
    }
}

/// <summary>The game started as the example host starts it, in this process, with a fresh scene.</summary>
public static class Game
{
    public static GameServer Server;
    public static RecordingNetworkTask Net;

    public static int FreePort()
    {
        // Binding to port 0 makes the system choose a free loopback port, which is read back and
        // then released.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>A new server stand-in on the port the game's connection data names.</summary>
    public static GameServer StartServer(Action<GameServer> setup = null)
    {
        StopServer();
        Server = new GameServer(17001, FreePort());
        // The setup callback runs before Start, so any accounts it adds exist by the time the game
        // connects.
        if (setup != null) setup(Server);
        Server.Start();
        return Server;
    }

    public static void StopServer()
    {
        if (Server != null) Server.Stop();
        Server = null;
    }

    /// <summary>Releases every running task, as a new start of the player would leave none.</summary>
    public static void ReleaseAllTasks()
    {
        // Keeps releasing while a type still returns a task, so a type holding more than one is
        // emptied.
        foreach (FY.Tasks.Base.TaskType t in Enum.GetValues(typeof(FY.Tasks.Base.TaskType)))
            while (GData.GetTask(t) != null)
                GData.ReleaseTask(GData.GetTask(t));
    }

    public static void Start(string country = "TW", string channel = "NONE", string platform = "0", bool keepPrefs = false)
    {
        // Everything the previous test could have left behind is cleared before Host.Start: tasks,
        // the engine, both packet lists, the login ID, the current connection, the IAB, marquee
        // and shop lists, and the player data.
        ReleaseAllTasks();
        Engine.Reset();
        NetworkTask.m_C2M_Queue.Clear();
        NetworkTask.m_C2M_BackupList.Clear();
        TitleTask.m_lLoginID = 0;
        TitleWnd.m_CurrentConnection = null;
        BuyPointWnd.m_Iabs.Clear();
        MarqueeWnd.m_Marquees.Clear();
        GData.PlayerParams = new PlayerParams();
        foreach (var list in new[] { FY.GameData._SHOPDATA_.g_ShowList, FY.GameData._SHOPDATA_.g_PVPList, FY.GameData._SHOPDATA_.g_PVEList, FY.GameData._SHOPDATA_.g_CharmList, FY.GameData._SHOPDATA_.g_CharmCharaList, FY.GameData._SHOPDATA_.g_RandomShopList })
            list.Clear();
        if (!keepPrefs)
        {
            // A new temporary prefs file means a fresh player with no stored token; keepPrefs
            // reuses the last file, so a second Start acts as a returning player.
            PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".txt");
        }
        Host.FrameSleep = 2;
        // Host takes its arguments in the order country, channel, platform.
        Host.Start(new[] { country, channel, platform });
        Host.Frames(3);
        // Login depends on the agreement text, so Start waits until it has loaded.
        Until(() => WWWResLoader.m_Agreement.isDone, "the agreement text");
        // The network task the game created is released and the recording one takes its place.
        GData.ReleaseTask(GData.GetTask(FY.Tasks.Base.TaskType.NetworkTask));
        Net = new RecordingNetworkTask();
        GData.AddTask(Net);
        Host.Frames(2);
    }

    public static void Run(string line)
    {
        StringWriter w = new StringWriter();
        Host.Execute(line, w);
        // Any output from a command fails the test, and that output becomes the failure message.
        Assert.True(w.ToString() == string.Empty, w.ToString());
    }

    /// <summary>Runs frames until the condition holds (fails after about five seconds).</summary>
    public static void Until(Func<bool> condition, string what)
    {
        // 2500 single frames at a FrameSleep of 2 give the five seconds the summary names. The
        // condition is checked once more afterwards, so success on the last frame still counts.
        for (int i = 0; i < 2500 && !condition(); i++) Host.Frames(1);
        if (condition()) return;
        NetworkTask net = (NetworkTask)GData.GetTask(FY.Tasks.Base.TaskType.NetworkTask);
        // The failure message reports which tasks exist, the connection state, the queue and
        // backup counts, and the type names of the packets sent so far.
        Assert.Fail("never: " + what + " (title " + (GData.GetTask(FY.Tasks.Base.TaskType.TitleTask) != null) + ", main " + (MainTask.m_MainTask != null)
            + ", net " + (net == null ? "none" : net.ConnectStatus.ToString()) + ", queue " + NetworkTask.m_C2M_Queue.Count + ", backups " + NetworkTask.m_C2M_BackupList.Count + ", sent " + (Net == null ? "" : string.Join(",", Net.Sent.ConvertAll(x => x.GetType().Name))) + ")");
    }

    public static string Text(string path)
    {
        GameObject go = Host.Find(path);
        // A missing object fails with its path rather than a null reference.
        Assert.True(go != null, "no " + path);
        return go.GetComponent<UILabel>().text;
    }

    public static bool Shown(string path)
    {
        return Host.Find(path) != null;
    }

    public static T Sent<T>() where T : class
    {
        // Searches from the end, so the most recent packet of type T is returned; null when none
        // of that type was sent.
        for (int i = Net.Sent.Count - 1; i >= 0; i--)
            if (Net.Sent[i] is T) return (T)Net.Sent[i];
        return null;
    }

    public static void LoggedIn(string country = "TW", string channel = "NONE", Action<GameServer> setup = null)
    {
        StartServer(setup);
        Start(country, channel);
        // For JP and JPT, the hash of the agreement text is stored as accepted, so Login does not
        // stop at the agreement window.
        if (country == "JP" || country == "JPT")
            PlayerPrefs.SetString("ESTSAgreement", FY.Utility.GetMD5Hash(WWWResLoader.m_Agreement.text));
        Login();
    }

    /// <summary>The text of the newest note on the screen.</summary>
    public static string Note()
    {
        GameObject note = Host.Find("Panel/NoteObj");
        // Returns null when no note is on screen.
        return note == null ? null : note.GetComponent<UILabel>().text;
    }

    /// <summary>Logs in from the title window's button and waits for the main screen.</summary>
    public static void Login()
    {
        Until(() => Shown("TitleWnd/m_LoginBtn"), "title window");
        Run("click TitleWnd/m_LoginBtn");
        // Waits until both the main task exists and the hero list is filled.
        Until(() => MainTask.m_MainTask != null && GData.PlayerParams.m_Heros.Count > 0, "main screen with the player's data");
    }
}
