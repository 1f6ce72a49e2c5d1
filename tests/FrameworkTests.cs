/*
 * Checks the task framework's message routing and release, PostPacket callbacks on a reply and on
 * time-out, the MD5 helper, and lookups in the data tables together with the shop lists built for
 * a given time. Dispose also puts the static packet time-out back to 10 seconds, because one test
 * shortens it and later tests would otherwise keep the short value.
 */
using System;
using System.Collections.Generic;
using FY.GameData;
using FY.NetworkTasks;
using FY.Tasks.Base;
using Oblefen.Tasks;
using TELRELIN.Network;
using TELRELIN.Network.Protocols.GameClient.GameServer;
using Xunit;

public class FrameworkTests : IDisposable
{
    public void Dispose() { Game.StopServer(); NetworkTask.m_fPacketTimeout = 10f; }

    /// <summary>
    /// Probe records the ID of every message it handles and returns its parameter. Its Update
    /// releases it, so a single GData.Update removes it from the framework.
    /// </summary>
    class Probe : Task
    {
        public List<int> Got = new List<int>();
        public Probe(TaskType type) : base(type, 10) { }
        public override object HandleMessage(Message msg) { Got.Add(msg.ID); return msg.Param; }
        public override void Update() { GData.ReleaseTask(this); }
    }

    [Fact]
    public void MessagesReachTheirTaskAndStopWhenItIsReleased()
    {
        // Releasing all tasks first makes the probe the only main task and leaves the TitleTask
        // slot empty.
        Game.ReleaseAllTasks();
        Probe main = new Probe(TaskType.MainTask);
        GData.AddTask(main);
        Assert.Equal("p", GData.PostMessage(TaskType.MainTask, 7, "p"));
        // A message for a task type with no task returns null and reaches no other task.
        Assert.Null(GData.PostMessage(TaskType.TitleTask, 8, null));
        Assert.Equal(new[] { 7 }, main.Got);
        // The probe releases itself here; after that, posts to its type return null and Got keeps
        // only the first ID.
        GData.Update();
        Assert.Null(GData.GetTask(TaskType.MainTask));
        Assert.Null(GData.PostMessage(TaskType.MainTask, 9, null));
        Assert.Equal(new[] { 7 }, main.Got);
    }

    [Fact]
    public void PostPacketCallsBackWithTheReplyOrFalseOnTimeOut()
    {
        Game.LoggedIn();
        List<string> calls = new List<string>();
        // The callback gets true and a reply whose ID is M2C_BuyShopItem's, and the request no
        // longer sits in the backup list afterwards.
        NetworkTask.PostPacket(new C2M_BuyShopItem { uShopID = 101, uCount = 1, cCurrency = 1 }, (ok, reply) => calls.Add(ok + " " + ((ProtocolBase)reply).ID));
        Game.Until(() => calls.Count == 1, "the answer");
        Assert.Equal("True " + M2C_BuyShopItem.Protocol_ID, calls[0]);
        Assert.Empty(NetworkTask.m_C2M_BackupList);

        // A request the server never answers.
        NetworkTask.m_fPacketTimeout = 0.2f;
        // With the 0.2 second time-out and no answer, the callback gets false and a null reply,
        // which the concatenation turns into an empty string. The request is also dropped from the
        // backup list.
        NetworkTask.PostPacket(new C2M_BSGameCheckConnect(), (ok, reply) => calls.Add(ok + " " + reply));
        Game.Until(() => calls.Count == 2, "the time-out");
        Assert.Equal("False ", calls[1]);
        Assert.Empty(NetworkTask.m_C2M_BackupList);
    }

    [Fact]
    public void MD5HashIsLowerCaseHex()
    {
        // The expected value is the MD5 of "abc" written as lower-case hex.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", FY.Utility.GetMD5Hash("abc"));
    }

    [Fact]
    public void TablesGiveRowsByKeyAndIndexAndShopListsFollowTheSaleWindow()
    {
        Game.Start();
        // A key that is not in the table gives a null row, and GetString gives an empty string
        // rather than null.
        Assert.Null(_GAMEDATA_<uint, _STRINGDATA_>.GetData(999999));
        Assert.Equal(string.Empty, _STRINGDATA_.GetString(999999));
        // The one-parameter and two-parameter table accessors must return the very same row
        // object.
        Assert.Same(_GAMEDATA_<uint, _STRINGDATA_>.GetData(4923), _GAMEDATA_<_STRINGDATA_>.GetData(4923));
        Assert.Same(_HERODATA_.GetData(2), _GAMEDATA_<uint, _HERODATA_>.GetData(2));
        Assert.Equal(GData.GetSting(25), _STRINGDATA_.GetString(25));
        int n = _GAMEDATA_<string, _IAB_>.GetDataList().Count;
        // GetByIndex accepts indexes 0 to Count-1 and gives null, not an exception, one past the
        // end.
        Assert.NotNull(_GAMEDATA_<string, _IAB_>.GetByIndex(n - 1));
        Assert.Null(_GAMEDATA_<string, _IAB_>.GetByIndex(n));
        Assert.Equal(100u, _GAMEDATA_<string, _IAB_>.GetData("point_100").nPrice);

        // With a 2030 time, row 1004 is on show and 1005 is not; with a 2000 time it is the other
        // way round, so the show list follows each row's sale window. Row 101 is never shown in
        // the 2030 list.
        _SHOPDATA_.RefreshTimeShop(new DateTime(2030, 1, 1).Ticks);
        Assert.Contains(_SHOPDATA_.g_ShowList, x => x.id == 1004);
        Assert.Contains(_SHOPDATA_.g_ShowList, x => x.Page == _SHOPDATA_.PageType.MALL);
        Assert.DoesNotContain(_SHOPDATA_.g_ShowList, x => x.id == 1005);
        Assert.Equal(new uint[] { 2001, 2002 }, _SHOPDATA_.g_PVPList.ConvertAll(x => x.id));
        Assert.Equal(new uint[] { 2101 }, _SHOPDATA_.g_PVEList.ConvertAll(x => x.id));
        Assert.Equal(new uint[] { 4001, 4002, 4003 }, _SHOPDATA_.g_CharmCharaList.ConvertAll(x => x.id));
        Assert.Equal(3, _SHOPDATA_.g_RandomShopList.Count);
        Assert.DoesNotContain(_SHOPDATA_.g_ShowList, x => x.id == 101);

        _SHOPDATA_.RefreshTimeShop(new DateTime(2000, 6, 1).Ticks);
        Assert.Contains(_SHOPDATA_.g_ShowList, x => x.id == 1005);
        Assert.DoesNotContain(_SHOPDATA_.g_ShowList, x => x.id == 1004);
    }
}
