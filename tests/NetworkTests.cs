/*
 * Tests the protocol layer without the game: the Pack and Unpack round trip, AsyncTcpClient
 * against a plain TcpListener, frames that arrive whole or split, the peer closing, and connects
 * that are refused or time out. Client wires the client's events into shared lists and an
 * AutoResetEvent. The callbacks run on other threads, so every list write takes a lock and each
 * event sets the signal, which the test thread waits on before it reads the lists.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TELRELIN.Network;
using TELRELIN.Network.Protocols.GameClient.GameServer;
using Xunit;

public class NetworkTests
{
    [Fact]
    public void SerializerRoundTripsNestedRecordsArraysAndStrings()
    {
        // The record mixes a non-ASCII string, a negative number, a long, a record array and a
        // nested record holding a uint array.
        M2C_LoadMainWndData sent = new M2C_LoadMainWndData
        {
            SelfData = new PlayerDBData { pName = "勇者", nLevel = 12, nPoints = -3 },
            lServerTime = 638000000000000000,
            cItems = new[] { new DB_ITEM_DATA { uXID = 101, nCount = 2 }, new DB_ITEM_DATA { uXID = 103, nCount = 9 } },
            ShopFlag = new DB_SHOP_FLAG { lGetFlag = 5, uItemIDs = new uint[] { 7, 8 } },
        };
        M2C_LoadMainWndData got = new M2C_LoadMainWndData();
        // Wrapping the packed bytes in ProtocolBase and taking back Data copies what a received
        // packet would go through.
        got.Unpack(new ProtocolBase(sent.ID, sent.Pack()).Data);

        Assert.Equal((uint)ProtocolID.M2C_LoadMainWndData, sent.ID);
        Assert.Equal("勇者", got.SelfData.pName);
        Assert.Equal(-3, got.SelfData.nPoints);
        Assert.Equal(sent.lServerTime, got.lServerTime);
        Assert.Equal(new uint[] { 101, 103 }, Array.ConvertAll(got.cItems, i => i.uXID));
        Assert.Equal(9, got.cItems[1].nCount);
        Assert.Equal(new uint[] { 7, 8 }, got.ShopFlag.uItemIDs);
        // PvPData was never set on the sender, yet after unpacking it is a record with zero
        // points.
        Assert.Equal(0, got.PvPData.iPvPPoint);
        // Three bytes are too few for this record, so Unpack throws EndOfStreamException.
        Assert.Throws<System.IO.EndOfStreamException>(() => got.Unpack(new byte[3]));
    }

    static AsyncTcpClient Client(List<string> log, List<ProtocolBase> received, AutoResetEvent signal)
    {
        AsyncTcpClient c = new AsyncTcpClient();
        // Each log entry is the connect result followed by the remote port.
        c.Connected += (s, e) => { lock (log) log.Add(e.result + " " + e.remoteEndPoint.Port); signal.Set(); };
        c.Disconnected += (s, e) => { lock (log) log.Add("closed"); signal.Set(); };
        c.Received += p => { lock (received) received.Add(p); signal.Set(); };
        return c;
    }

    [Fact]
    public void ClientConnectsReadsSplitFramesAndSeesThePeerClose()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        List<string> log = new List<string>();
        List<ProtocolBase> received = new List<ProtocolBase>();
        AutoResetEvent signal = new AutoResetEvent(false);
        AsyncTcpClient client = Client(log, received, signal);

        client.Connect("127.0.0.1", port, 3f);
        using (TcpClient peer = listener.AcceptTcpClient())
        {
            Assert.True(signal.WaitOne(3000));
            Assert.Equal("Success " + port, log[0]);
            Assert.True(client.Send(new C2M_BuyShopItem { uShopID = 201, uCount = 1 }));
            FrameReader reader = new FrameReader();
            byte[] buf = new byte[256];
            List<ProtocolBase> got = new List<ProtocolBase>();
            while (got.Count == 0) got.AddRange(reader.Feed(buf, peer.GetStream().Read(buf, 0, buf.Length)));
            C2M_BuyShopItem buy = new C2M_BuyShopItem();
            buy.Unpack(got[0].Data);
            Assert.Equal(201u, buy.uShopID);

            // Two frames written in three pieces, one split inside its header.
            byte[] both = new byte[0];
            foreach (ProtocolBase p in new ProtocolBase[] { new A2C_Login { uAct = 2 }, new A2C_BSGameLogin { msg = "0" } })
            {
                byte[] f = p.ToFrame();
                Array.Resize(ref both, both.Length + f.Length);
                f.CopyTo(both, both.Length - f.Length);
            }
            // Each pair is an offset and a length: bytes 0 to 3, 3 to 13, then the rest. The first
            // frame's header is cut between the first two writes.
            foreach (int[] cut in new[] { new[] { 0, 3 }, new[] { 3, 10 }, new[] { 13, both.Length - 13 } })
            {
                peer.GetStream().Write(both, cut[0], cut[1]);
                peer.GetStream().Flush();
                // The 50 ms pause makes each piece arrive as a separate read on the client.
                Thread.Sleep(50);
            }
            while (received.Count < 2) Assert.True(signal.WaitOne(3000));
            Assert.Equal(A2C_Login.Protocol_ID, received[0].ID);
            A2C_BSGameLogin bs = new A2C_BSGameLogin();
            bs.Unpack(received[1].Data);
            Assert.Equal("0", bs.msg);
        }
        while (log.Count < 2) Assert.True(signal.WaitOne(3000));
        Assert.Equal("closed", log[1]);
        Assert.False(client.IsConnected);
        listener.Stop();
    }

    [Fact]
    public void ClientReportsRefusedAndTimedOut()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // Stopping the listener right away leaves a port that refuses connections.
        listener.Stop();
        List<string> log = new List<string>();
        AutoResetEvent signal = new AutoResetEvent(false);
        Client(log, new List<ProtocolBase>(), signal).Connect("127.0.0.1", port, 3f);
        Assert.True(signal.WaitOne(5000));
        Assert.Equal("Refused " + port, log[0]);

        // A listener whose queue is full drops new connects, so they wait until the time-out.
        listener = new TcpListener(IPAddress.Loopback, 0);
        // With a backlog of 1, filler clients connect until one does not finish within 300 ms, and
        // by then the queue is full.
        listener.Start(1);
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        List<TcpClient> fillers = new List<TcpClient>();
        for (int i = 0; i < 16; i++)
        {
            TcpClient filler = new TcpClient();
            fillers.Add(filler);
            if (!filler.ConnectAsync("127.0.0.1", port).Wait(300)) break;
        }
        // A 0.5 second time-out makes the client give up; its result is log[1] because the log is
        // shared with the first connect.
        Client(log, new List<ProtocolBase>(), signal).Connect("127.0.0.1", port, 0.5f);
        Assert.True(signal.WaitOne(5000));
        Assert.Equal("TimedOut " + port, log[1]);
        fillers.ForEach(f => f.Close());
        listener.Stop();
    }
}
