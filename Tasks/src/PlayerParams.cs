/*
 * Holds the client's copy of the player's server data and the channel settings. Task handlers fill
 * it through the Load and Set methods, and windows read it through the getters. Server time is
 * kept as the last tick value the server sent plus the real time elapsed since it was set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FY.GameData;
using TELRELIN.Network.Protocols.GameClient.GameServer;

/// <summary>
/// 玩家資料: what the servers send of the player, and the channel settings.
/// </summary>
public class PlayerParams
{
    // 渠道設定 (from Resources/Settings.json)
    public string m_AppId = "0";
    public string m_MerchantId = "0";
    public string m_ServerId = "0";
    public string m_AppKey = string.Empty;
    public string m_AccessToken = string.Empty;
    public string m_Uid = string.Empty;             // the channel account's numeric uid (BILIBILI, SHAREJOY)
    public string m_BSGameName = string.Empty;

    public string pAnnounce = string.Empty;
    public long m_lSystemSwitch;
    public PlayerDBData m_SelfData = new PlayerDBData();
    public PVP_BATTLE_DATA m_MyPvPBattleData = new PVP_BATTLE_DATA();
    public PVE_DATA m_MyPvEBattleData = new PVE_DATA();
    public DB_SHOP_FLAG m_DBShopFlag = new DB_SHOP_FLAG();
    public Dictionary<uint, int> m_Items = new Dictionary<uint, int>();
    public List<DB_HERO_DATA> m_Heros = new List<DB_HERO_DATA>();
    public int m_nFriendCanPushCount;

    /// <summary>
    /// Until SetServerTime runs, GetServerTimeTicks gives the local time at construction plus the
    /// seconds since startup, because m_fServerTimeAt starts at 0.
    /// </summary>
    private long m_lServerTime = DateTime.Now.Ticks;
    private float m_fServerTimeAt;
    /// <summary>
    /// Starts far in the past so that the first CanClickBtn call passes.
    /// </summary>
    private float m_fLastClick = -1000f;

    public void LoadSelfData(PlayerDBData data)
    {
        // A null record keeps the previous data.
        if (data != null)
            m_SelfData = data;
    }

    public void LoadItems(DB_ITEM_DATA[] items)
    {
        // Merges by uXID: items absent from the array keep their old count, and a count of 0 is
        // stored rather than removed.
        foreach (DB_ITEM_DATA item in items)
            m_Items[item.uXID] = item.nCount;
    }

    public void SetServerTime(long ticks)
    {
        m_lServerTime = ticks;
        m_fServerTimeAt = Time.realtimeSinceStartup;
    }

    public long GetServerTimeTicks()
    {
        // Example: SetServerTime(T) at 100.0 s of real time; at 102.5 s this returns T + 2.5 ×
        // 10,000,000 = T + 25,000,000 ticks.
        return m_lServerTime + (long)((Time.realtimeSinceStartup - m_fServerTimeAt) * TimeSpan.TicksPerSecond);
    }

    public int GetPoints()
    {
        return m_SelfData.nPoints + m_SelfData.nFreePoints;
    }

    public int GetItemNum(uint uXID)
    {
        int n;
        return m_Items.TryGetValue(uXID, out n) ? n : 0;
    }

    public uint GetHeroLimit() { return m_SelfData.uHeroLimit; }
    public uint GetItemLimit() { return m_SelfData.uItemLimit; }
    public uint GetShopItemAddHeroLimit() { return m_SelfData.uShopAddHeroLimit; }
    public uint GetShopItemAddItemLimit() { return m_SelfData.uShopAddItemLimit; }

    public bool CheckSystemSwitchFlag(A2M_SNSwitch.SYSTEM_SWITCH_FLAG flag)
    {
        // A flag made of several bits is true when any one of them is set.
        return (m_lSystemSwitch & (long)flag) != 0;
    }

    public bool CheckNewHandFlag(PlayerDBData.NEW_HAND_FLAG flag)
    {
        return (m_SelfData.uNewHandFlag & (uint)flag) != 0;
    }

    public int GetFriendCanPushCount()
    {
        return m_nFriendCanPushCount;
    }

    /// <summary>
    /// False when the last accepted click was less than the given seconds ago.
    /// </summary>
    public bool CanClickBtn(float fSeconds)
    {
        // A rejected click does not move m_fLastClick. With 0.5 s, clicks at 10.0, 10.3 and 10.6
        // are accepted, rejected and accepted.
        if (Time.realtimeSinceStartup - m_fLastClick < fSeconds)
            return false;
        m_fLastClick = Time.realtimeSinceStartup;
        return true;
    }

    /// <summary>
    /// The highest VIP level whose points the player has bought.
    /// </summary>
    public int GetVIPLevel()
    {
        int level = 0;
        // Table order does not matter. If id 1 needs 100 and id 2 needs 500, then 300 bought
        // points give level 1, and meeting no level gives 0.
        foreach (_VIPDATA_ vip in _GAMEDATA_<uint, _VIPDATA_>.GetDataList())
            if (m_SelfData.nBuyPoints >= vip.nNeedPoint && vip.id > level)
                level = (int)vip.id;
        return level;
    }

    public int GetNeedNextVIPLevelPoint()
    {
        _VIPDATA_ next = _GAMEDATA_<uint, _VIPDATA_>.GetData((uint)(GetVIPLevel() + 1));
        // No data for the next id yields 0. With the table above and 300 points, the player is
        // level 1, and level 2 needs 500 − 300 = 200 more.
        return next == null ? 0 : next.nNeedPoint - m_SelfData.nBuyPoints;
    }
}
