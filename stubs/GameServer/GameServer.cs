// Stand-in for the game's account and map servers: a console program that listens on 127.0.0.1
// and answers each request the client sends with the reply the client's code handles, built from
// the request and a small in-memory player record. Prices and items come from the game's own
// data files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using TELRELIN.Network;
using TELRELIN.Network.Protocols;
using TELRELIN.Network.Protocols.GameClient.GameServer;

/// <summary>
/// Serves the client's account and map requests from memory, with one listener thread per port and
/// one thread per connection, and each decoded frame is answered under a single lock. An account
/// login hands out a verify string that the later map login must show. Shop, PvP, PvE and billing
/// requests take currency from the player record and add items or heroes, with prices and effects
/// read from the JSON tables loaded in the constructor.
/// </summary>
public class Player
{
    public long login_id;
    public PlayerDBData Self;
    public Dictionary<uint, int> Items = new Dictionary<uint, int>();
    public List<DB_HERO_DATA> Heros = new List<DB_HERO_DATA>();
    public DB_SHOP_FLAG ShopFlag;
    public PVP_BATTLE_DATA PvP = new PVP_BATTLE_DATA { iPvPPoint = 100 };
    public PVE_DATA PvE = new PVE_DATA { iPvEPoint = 100 };
}

public class Account
{
    public long id;
    public string token;
    public List<Player> Players = new List<Player>();
}

public class GameServer
{
    public readonly int AccountPort;
    public readonly int MapPort;
    public bool Maintenance;
    public long SystemSwitch = 0xFF;
    public int Level = 30;                  // new players' level
    public int FriendCanPushCount;          // friends a player can push
    public string Host = "127.0.0.1";
    /// <summary>Continue codes: code, and the account token it moves.</summary>
    public Dictionary<string, string> ContinueCodes = new Dictionary<string, string>();
    private readonly HashSet<string> m_UsedCodes = new HashSet<string>();
    private readonly HashSet<string> m_Credited = new HashSet<string>();     // receipt tokens

    private readonly Dictionary<string, Account> m_Accounts = new Dictionary<string, Account>();
    private readonly Dictionary<long, string> m_Verify = new Dictionary<long, string>();
    private long m_NextID = 1000;
    private int m_TradeNo = 1;
    private readonly object m_Lock = new object();
    private readonly List<TcpListener> m_Listeners = new List<TcpListener>();
    private readonly Dictionary<uint, JsonElement> m_Shop = new Dictionary<uint, JsonElement>();
    private readonly Dictionary<uint, JsonElement> m_Special = new Dictionary<uint, JsonElement>();
    private readonly Dictionary<string, JsonElement> m_Iab = new Dictionary<string, JsonElement>();

    public GameServer(int accountPort, int mapPort)
    {
        AccountPort = accountPort;
        MapPort = mapPort;
        string dir = Path.Combine(AppContext.BaseDirectory, "GameData");
        foreach (JsonElement e in Read(dir, "SHOPDATA")) m_Shop[e.GetProperty("id").GetUInt32()] = e;
        foreach (JsonElement e in Read(dir, "SPECIALITEMDATA")) m_Special[e.GetProperty("id").GetUInt32()] = e;
        foreach (JsonElement e in Read(dir, "IAB")) m_Iab[e.GetProperty("pSku").GetString()] = e;
    }

    static IEnumerable<JsonElement> Read(string dir, string name)
    {
        return JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, name + ".json"))).RootElement.EnumerateArray().ToList();
    }

    public static string Token(long id)
    {
        return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(id.ToString())).Select(b => b.ToString("x2")));
    }

    /// <summary>An account with the given players' names; the first makes no merge choice.</summary>
    public Account AddAccount(string token, params string[] names)
    {
        lock (m_Lock)
        {
            Account acc = new Account { id = ++m_NextID };
            acc.token = token ?? Token(acc.id);
            foreach (string name in names) acc.Players.Add(NewPlayer(name));
            m_Accounts[acc.token] = acc;
            return acc;
        }
    }

    Player NewPlayer(string name)
    {
        return new Player
        {
            login_id = ++m_NextID,
            Self = new PlayerDBData { pName = name, nLevel = Level, nPoints = 200, nFreePoints = 50, nCharms = 100, uHeroLimit = 50, uItemLimit = 100, uNewHandFlag = 1 },
            Items = { [101] = 1, [102] = 0, [103] = 2 },
            Heros = { new DB_HERO_DATA { lUniqID = ++m_NextID, uXID = 1, nLevel = 5, uWeapon = 401, uArmor = 402 }, new DB_HERO_DATA { lUniqID = ++m_NextID, uXID = 2, nLevel = 3 } },
            ShopFlag = new DB_SHOP_FLAG { lGetFlag = 2, uBlessingPoint = 12, uItemIDs = new uint[] { 5001, 5002, 5003 }, lCloseTime = DateTime.Now.AddHours(5).Ticks },
        };
    }

    public void Start()
    {
        foreach (int port in new[] { AccountPort, MapPort })
        {
            TcpListener l = new TcpListener(IPAddress.Parse(Host), port);
            l.Start();
            m_Listeners.Add(l);
            new Thread(() => Accept(l)) { IsBackground = true }.Start();
        }
        Console.WriteLine("[server] account " + Host + ":" + AccountPort + ", map " + Host + ":" + MapPort + (Maintenance ? ", in maintenance" : ""));
    }

    public void Stop()
    {
        foreach (TcpListener l in m_Listeners) l.Stop();
        lock (m_Clients) foreach (TcpClient c in m_Clients) c.Close();
    }

    private readonly List<TcpClient> m_Clients = new List<TcpClient>();

    void Accept(TcpListener l)
    {
        try
        {
            while (true)
            {
                TcpClient c = l.AcceptTcpClient();
                lock (m_Clients) m_Clients.Add(c);
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }
        catch (Exception) { }
    }

    void Serve(TcpClient c)
    {
        Session s = new Session { Stream = c.GetStream() };
        FrameReader reader = new FrameReader();
        byte[] buf = new byte[8192];
        try
        {
            int n;
            while ((n = s.Stream.Read(buf, 0, buf.Length)) > 0)
                foreach (ProtocolBase p in reader.Feed(buf, n))
                {
                    Console.WriteLine("[server] <- " + Enum.GetName(typeof(ProtocolID), p.ID));
                    lock (m_Lock) if (!Handle(s, p)) { c.Close(); return; }
                }
        }
        catch (Exception) { }
        c.Close();
    }

    class Session
    {
        public NetworkStream Stream;
        public Player Player;
    }

    static void Send(Session s, ProtocolBase p)
    {
        Console.WriteLine("[server] -> " + Enum.GetName(typeof(ProtocolID), p.ID));
        byte[] f = p.ToFrame();
        s.Stream.Write(f, 0, f.Length);
    }

    static T Read<T>(ProtocolBase p) where T : ProtocolBase, new()
    {
        T t = new T();
        t.Unpack(p.Data);
        return t;
    }

    static bool ValidVersion(uint v)
    {
        uint[] channels = { 0, ALL_DEFINE.VERSION_CODE_CH_BILIBILI, ALL_DEFINE.VERSION_CODE_CH_SHAREJOY, ALL_DEFINE.VERSION_CODE_CH_UC, ALL_DEFINE.VERSION_CODE_CH_BAIDU, ALL_DEFINE.VERSION_CODE_CH_MI, ALL_DEFINE.VERSION_CODE_CH_CH360, ALL_DEFINE.VERSION_CODE_CH_CH178, ALL_DEFINE.VERSION_CODE_CH_SINA, ALL_DEFINE.VERSION_CODE_CH_LJ, ALL_DEFINE.VERSION_CODE_CH_CH766, ALL_DEFINE.VERSION_CODE_CH_PTBUS, ALL_DEFINE.VERSION_CODE_CH_WDJ };
        foreach (uint ch in channels)
            if (v == ALL_DEFINE.VERSION_CODE_ANDROID + ch || v == ALL_DEFINE.VERSION_CODE_IOS + ch) return true;
        return false;
    }

    /// <summary>Answers one request; false closes the connection.</summary>
    bool Handle(Session s, ProtocolBase p)
    {
        switch (p.ID)
        {
            case C2A_Login.Protocol_ID:
                {
                    C2A_Login req = Read<C2A_Login>(p);
                    if (!ValidVersion(req.uVersion)) { Send(s, new A2C_Login { uAct = (uint)C2A_Login.TYPE.NEWTYPE }); break; }
                    if (Maintenance) { Send(s, new A2C_Login { uAct = (uint)C2A_Login.TYPE.MAINTAIN }); break; }
                    // A login that shows what this server handed out at entry enters that player again.
                    Player known = Verified(req.login_id, req.pVerify);
                    if (known != null) { EntryWorld(s, m_Accounts.Values.First(a => a.Players.Contains(known)), known); break; }
                    Account acc;
                    if (string.IsNullOrEmpty(req.pAccount) || !m_Accounts.TryGetValue(req.pAccount, out acc))
                        acc = AddAccount(string.IsNullOrEmpty(req.pAccount) ? null : req.pAccount, "Player" + (m_NextID + 1));
                    Player player = acc.Players.Find(x => x.login_id == req.login_id);
                    if (player == null && acc.Players.Count > 1)
                    {
                        Send(s, new A2C_MergePlayerSelect { cMergePlayers = acc.Players.Select(x => new MergePlayer { login_id = x.login_id, pName = x.Self.pName, nLevel = x.Self.nLevel }).ToArray() });
                        break;
                    }
                    EntryWorld(s, acc, player ?? acc.Players[0]);
                    break;
                }
            case C2A_ChooseMergePlayer.Protocol_ID:
                {
                    C2A_ChooseMergePlayer req = Read<C2A_ChooseMergePlayer>(p);
                    Account acc = m_Accounts.Values.FirstOrDefault(a => a.Players.Exists(x => x.login_id == req.login_id));
                    if (acc == null) Send(s, new A2C_EntryWorld());
                    else EntryWorld(s, acc, acc.Players.Find(x => x.login_id == req.login_id));
                    break;
                }
            case C2A_BSGameLogin.Protocol_ID:
                Send(s, new A2C_BSGameLogin { msg = "0" });
                break;
            case CMD_Disconnect.Protocol_ID:
                return false;
            case C2A_InputContinueCode.Protocol_ID:
                {
                    C2A_InputContinueCode req = Read<C2A_InputContinueCode>(p);
                    string token;
                    if (m_UsedCodes.Contains(req.pPassword)) Send(s, new A2C_InputContinueCode { cResult = 2, pPassword = req.pPassword });
                    else if (!ContinueCodes.TryGetValue(req.pPassword, out token)) Send(s, new A2C_InputContinueCode { cResult = 1, pPassword = req.pPassword });
                    else
                    {
                        if (!m_Accounts.ContainsKey(token)) AddAccount(token, "Moved" + token.Substring(0, Math.Min(4, token.Length)));
                        Send(s, new A2C_InputContinueCode { cResult = 0, Account = token, pPassword = req.pPassword, lContinueID = m_Accounts[token].id });
                    }
                    break;
                }
            case C2A_CheckContinueCode.Protocol_ID:
                {
                    C2A_CheckContinueCode req = Read<C2A_CheckContinueCode>(p);
                    foreach (KeyValuePair<string, string> kv in ContinueCodes)
                        if (kv.Value == req.Account) m_UsedCodes.Add(kv.Key);
                    break;
                }
            case C2M_MapLogin.Protocol_ID:
                {
                    C2M_MapLogin req = Read<C2M_MapLogin>(p);
                    Player player = Verified(req.login_id, req.pVerify);
                    if (player == null) { Send(s, new M2C_MapLogin { is_succeeded = false }); break; }
                    s.Player = player;
                    Send(s, new M2C_MapLogin { is_succeeded = true, pAnnounce = "Welcome back, " + player.Self.pName + ".", SelfData = player.Self, is_daily_first = true, lSystemSwitch = SystemSwitch });
                    break;
                }
            case C2M_LoadMainWndData.Protocol_ID:
                if (s.Player == null) break;
                Send(s, new M2C_LoadMainWndData { SelfData = s.Player.Self, lServerTime = DateTime.Now.Ticks, cItems = Items(s.Player), cHeros = s.Player.Heros.ToArray(), ShopFlag = s.Player.ShopFlag, PvPData = s.Player.PvP, PvEData = s.Player.PvE, nFriendCanPushCount = FriendCanPushCount });
                break;
            case C2M_BuyShopItem.Protocol_ID:
                if (s.Player != null) BuyShopItem(s, Read<C2M_BuyShopItem>(p));
                break;
            case C2M_BuyPvPArticle.Protocol_ID:
                {
                    C2M_BuyPvPArticle req = Read<C2M_BuyPvPArticle>(p);
                    if (s.Player == null) break;
                    int price = Price((uint)req.iArticleID) * req.iCount;
                    byte result = (byte)(price > s.Player.PvP.iPvPPoint || req.iCount <= 0 ? 1 : 0);
                    if (result == 0) { s.Player.PvP.iPvPPoint -= price; Give(s, (uint)req.iArticleID, req.iCount); }
                    Send(s, new M2C_BuyPvPArticle { cResult = result, PvPData = s.Player.PvP, cItems = Items(s.Player) });
                    break;
                }
            case C2M_BuyPvEArticle.Protocol_ID:
                {
                    C2M_BuyPvEArticle req = Read<C2M_BuyPvEArticle>(p);
                    if (s.Player == null) break;
                    int price = Price((uint)req.iArticleID) * req.iCount;
                    byte result = (byte)(price > s.Player.PvE.iPvEPoint || req.iCount <= 0 ? 1 : 0);
                    if (result == 0) { s.Player.PvE.iPvEPoint -= price; Give(s, (uint)req.iArticleID, req.iCount); }
                    Send(s, new M2C_BuyPvEArticle { cResult = result, PvEData = s.Player.PvE, cItems = Items(s.Player) });
                    break;
                }
            case C2M_InAppBilling.Protocol_ID:
                {
                    // Each receipt names its product and its token; its points are credited once.
                    C2M_InAppBilling req = Read<C2M_InAppBilling>(p);
                    if (s.Player == null) break;
                    foreach (string json in req.pJson)
                    {
                        JsonElement iab;
                        JsonElement receipt = JsonDocument.Parse(json).RootElement;
                        if (!m_Iab.TryGetValue(receipt.GetProperty("productId").GetString(), out iab) || !m_Credited.Add(receipt.GetProperty("purchaseToken").GetString())) continue;
                        s.Player.Self.nPoints += iab.GetProperty("nPoint").GetInt32();
                        s.Player.Self.nBuyPoints += iab.GetProperty("nPoint").GetInt32();
                    }
                    Send(s, new M2C_InAppBilling { SelfData = s.Player.Self });
                    break;
                }
            case C2M_BSGameBilling.Protocol_ID:
                Send(s, new M2C_BSGameBilling { iabSku = Read<C2M_BSGameBilling>(p).iabSku, out_trade_no = "T" + (m_TradeNo++).ToString("D6") });
                break;
            case C2M_BSGameCheckConnect.Protocol_ID:
                break;
            case C2M_GetPvPReview.Protocol_ID:
                {
                    if (s.Player == null) break;
                    // One attack with its battle, one defence without.
                    PVP_CREATE_BATTLE battle = new PVP_CREATE_BATTLE { cPlayerHeros = s.Player.Heros.ToArray(), cDefenderHeros = new[] { new DB_HERO_DATA { uXID = 3, nLevel = 7, uWeapon = 401 } }, uPlayerTechDataIDs = new uint[] { 1 }, uDefenderTechDataIDs = new uint[] { 2 }, nSeed = 4242 };
                    Send(s, new M2C_GetPvPReview { cReviews = new[] {
                        new PVP_REVIEW_DATA { lTime = DateTime.Now.AddMinutes(-181).Ticks, sNameString = "Rival", bResult = true, iRankingInt = 12, pBattle = Convert.ToBase64String(battle.Pack()), uMainHeroID = 3 },
                        new PVP_REVIEW_DATA { lTime = DateTime.Now.AddMinutes(-2 * 24 * 60 - 1).Ticks, sNameString = "Raider", bResult = false, iRankingInt = 4, pBattle = string.Empty, uMainHeroID = 2 } } });
                    break;
                }
            case C2M_LoadLevelRankTable.Protocol_ID:
                {
                    if (s.Player == null) break;
                    Send(s, new M2C_LoadLevelRankTable { cRanks = new[] {
                        new RANKING_DATA { uHeroID = 3, pName = "Champion", nLevel = 80 },
                        new RANKING_DATA { uHeroID = 2, pName = "Runner", nLevel = 75 },
                        new RANKING_DATA { uHeroID = s.Player.Heros[0].uXID, pName = s.Player.Self.pName, nLevel = s.Player.Self.nLevel } } });
                    break;
                }
        }
        return true;
    }

    void EntryWorld(Session s, Account acc, Player player)
    {
        string verify = Guid.NewGuid().ToString("N").Substring(0, 8);
        m_Verify[player.login_id] = verify;
        Send(s, new A2C_EntryWorld { id = acc.id, login_id = player.login_id, pIP = Host, wPort = (ushort)MapPort, pVerify = verify, m_Marquees = new[] { "Welcome to the local server" } });
    }

    Player Verified(long login_id, string pVerify)
    {
        string verify;
        return m_Verify.TryGetValue(login_id, out verify) && verify == pVerify ? FindPlayer(login_id) : null;
    }

    Player FindPlayer(long login_id)
    {
        foreach (Account a in m_Accounts.Values)
            foreach (Player pl in a.Players)
                if (pl.login_id == login_id) return pl;
        return null;
    }

    static DB_ITEM_DATA[] Items(Player pl)
    {
        return pl.Items.Select(kv => new DB_ITEM_DATA { uXID = kv.Key, nCount = kv.Value }).ToArray();
    }

    int Price(uint id)
    {
        JsonElement e;
        return m_Shop.TryGetValue(id, out e) ? e.GetProperty("uPrice").GetInt32() : int.MaxValue / 1000;
    }

    /// <summary>Pays in the request's currency, then gives the entry's effect.</summary>
    void BuyShopItem(Session s, C2M_BuyShopItem req)
    {
        PlayerDBData self = s.Player.Self;
        DB_SHOP_FLAG flag = s.Player.ShopFlag;
        int count = (int)req.uCount;
        int price = Price(req.uShopID) * count;
        bool paid = false;
        switch (req.cCurrency)
        {
            case 1: case 5: case 6:
                if (req.cCurrency == 5 && (flag.lGetFlag & (1L << (int)req.uIndex)) != 0) break;     // sold out
                if (count > 0 && price <= self.nPoints + self.nFreePoints)
                {
                    int fromFree = Math.Min(price, self.nFreePoints);
                    self.nFreePoints -= fromFree;
                    self.nPoints -= price - fromFree;
                    paid = true;
                }
                break;
            case 2:
                if (count > 0 && price <= self.nCharms) { self.nCharms -= price; paid = true; }
                break;
            case 7:
                if (flag.uBlessingPoint >= 30) { flag.uBlessingPoint -= 30; paid = true; }
                break;
        }
        if (paid && req.cCurrency == 5)
        {
            flag.lGetFlag |= 1L << (int)req.uIndex;
            flag.uBlessingPoint += 10;
        }
        if (paid) Give(s, req.uShopID, count);
        Send(s, new M2C_BuyShopItem { cResult = (byte)(paid ? 0 : 1), uShopID = req.uShopID, SelfData = self, cItems = Items(s.Player), ShopFlag = flag });
    }

    /// <summary>An entry's effect: an item, a slot limit, or a hero (answered with M2C_DrawCard).</summary>
    void Give(Session s, uint shopID, int count)
    {
        JsonElement e;
        if (!m_Shop.TryGetValue(shopID, out e)) return;
        int effect = e.GetProperty("Effect").GetInt32();
        uint add = (uint)e.GetProperty("nEffectAdd").GetInt32();
        PlayerDBData self = s.Player.Self;
        if (shopID == 201) { self.uHeroLimit += (uint)(5 * count); self.uShopAddHeroLimit += (uint)count; return; }
        if (shopID == 211) { self.uItemLimit += (uint)(5 * count); self.uShopAddItemLimit += (uint)count; return; }
        JsonElement special;
        if (effect == 4 && m_Special.TryGetValue(add, out special))
        {
            List<DB_HERO_DATA> drawn = new List<DB_HERO_DATA>();
            for (int i = 0; i < count; i++)
                drawn.Add(new DB_HERO_DATA { lUniqID = ++m_NextID, lAccID = s.Player.login_id, uXID = (uint)special.GetProperty("nItem")[0].GetInt32(), nLevel = 1 });
            s.Player.Heros.AddRange(drawn);
            Send(s, new M2C_DrawCard { cHeros = drawn.ToArray() });
            return;
        }
        int have;
        s.Player.Items.TryGetValue(add, out have);
        s.Player.Items[add] = have + count;
    }
}

public static class Program
{
    /// <summary>
    /// GameServer [ACCOUNT_PORT [MAP_PORT]] [--maintenance] [--code CODE=TOKEN]... [--merge TOKEN]...
    ///            [--switch HEX] [--level N] [--friends N]
    /// </summary>
    public static void Main(string[] args)
    {
        List<int> ports = new List<int>();
        List<string> merges = new List<string>();
        Dictionary<string, string> codes = new Dictionary<string, string>();
        bool maintenance = false;
        long systemSwitch = 0xFF;
        int level = 30, friends = 0;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--maintenance") maintenance = true;
            else if (args[i] == "--code") { string[] kv = args[++i].Split('='); codes[kv[0]] = kv[1]; }
            else if (args[i] == "--merge") merges.Add(args[++i]);
            else if (args[i] == "--switch") systemSwitch = Convert.ToInt64(args[++i], 16);
            else if (args[i] == "--level") level = int.Parse(args[++i]);
            else if (args[i] == "--friends") friends = int.Parse(args[++i]);
            else ports.Add(int.Parse(args[i]));
        }
        GameServer server = new GameServer(ports.Count > 0 ? ports[0] : 17001, ports.Count > 1 ? ports[1] : 17002);
        server.Maintenance = maintenance;
        server.SystemSwitch = systemSwitch;
        server.Level = level;
        server.FriendCanPushCount = friends;
        server.ContinueCodes = codes;
        foreach (string token in merges) server.AddAccount(token, "Knight", "Mage");
        server.Start();
        Thread.Sleep(Timeout.Infinite);
    }
}
