/*
 * Holds the game's static tables, read from JSON under Resources with LitJson and looked up by key
 * or by position. Each closed _GAMEDATA_<K, T> type keeps its own static dictionary and list, so a
 * table is shared by every caller for the whole run. GameDataLoader.LoadAll must run before any
 * lookup; until then every GetData returns null and every list is empty. The row classes are the
 * JSON shapes, and some carry helpers that read their table, such as the shop lists of _SHOPDATA_
 * and the tech sum of _WORKSHOPDATA_ used in battle.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace FY.GameData
{
    /// <summary>
    /// 遊戲資料表: the rows of one table by key, in the order of its data file.
    /// </summary>
    public static class _GAMEDATA_<K, T> where T : class
    {
        /// <summary>
        /// Load replaces these collections rather than clearing them, so a list handed out earlier
        /// keeps the old rows.
        /// </summary>
        private static Dictionary<K, T> m_Data = new Dictionary<K, T>();
        private static List<T> m_List = new List<T>();

        /// <summary>
        /// Reads Resources/GameData/name.json, an array of rows.
        /// </summary>
        public static void Load(string name, Func<T, K> key)
        {
            TextAsset asset = Resources.Load("GameData/" + name) as TextAsset;
            // Both collections are reset before the asset check, so a failed load leaves an empty
            // table rather than the previous one.
            m_Data = new Dictionary<K, T>();
            m_List = new List<T>();
            if (asset == null)
            {
                Debug.LogError("No game data " + name);
                return;
            }
            // A repeated key overwrites the earlier row in the dictionary, but both rows stay in
            // the list, so GetDataList and GetByIndex can show rows that GetData never returns.
            foreach (T row in JsonMapper.ToObject<T[]>(asset.text))
            {
                m_Data[key(row)] = row;
                m_List.Add(row);
            }
        }

        public static T GetData(K key)
        {
            T row;
            // A null key, possible for string-keyed tables, returns null instead of throwing.
            return key != null && m_Data.TryGetValue(key, out row) ? row : null;
        }

        public static List<T> GetDataList()
        {
            return m_List;
        }

        public static T GetByIndex(int i)
        {
            // An out-of-range index, negative included, gives null.
            return i >= 0 && i < m_List.Count ? m_List[i] : null;
        }
    }

    /// <summary>
    /// The one-key form: tables keyed by their uint id.
    /// </summary>
    public static class _GAMEDATA_<T> where T : class
    {
        /// <summary>
        /// Reaches only tables loaded with uint keys, so the string-keyed _IAB_ rows cannot be
        /// found through it.
        /// </summary>
        public static T GetData(uint key)
        {
            return _GAMEDATA_<uint, T>.GetData(key);
        }
    }

    /// <summary>
    /// Loads every table at start.
    /// </summary>
    public static class GameDataLoader
    {
        public static void LoadAll()
        {
            // Each call fills an independent table, so the order here does not matter. The lambda
            // picks the row field that GetData looks up.
            _GAMEDATA_<uint, _STRINGDATA_>.Load("STRINGDATA", x => x.id);
            _GAMEDATA_<uint, _SHOPDATA_>.Load("SHOPDATA", x => x.id);
            _GAMEDATA_<uint, _HERODATA_>.Load("HERODATA", x => x.id);
            _GAMEDATA_<uint, _HEROGROUPDATA_>.Load("HEROGROUPDATA", x => x.id);
            _GAMEDATA_<uint, _SPECIALITEMDATA_>.Load("SPECIALITEMDATA", x => x.id);
            _GAMEDATA_<uint, _ITEMDATA_>.Load("ITEMDATA", x => x.id);
            _GAMEDATA_<uint, _EQUIPDATA_>.Load("EQUIPDATA", x => x.id);
            _GAMEDATA_<string, _IAB_>.Load("IAB", x => x.pSku);
            _GAMEDATA_<uint, _CONNECTION_>.Load("CONNECTION", x => x.id);
            _GAMEDATA_<uint, _VIPDATA_>.Load("VIPDATA", x => x.id);
            _GAMEDATA_<uint, _WORKSHOPDATA_>.Load("WORKSHOPDATA", x => x.id);
        }
    }

    public class _STRINGDATA_
    {
        public uint id;
        public string pString;

        public static string GetString(uint id)
        {
            _STRINGDATA_ data = _GAMEDATA_<uint, _STRINGDATA_>.GetData(id);
            // An unknown id gives an empty string rather than null.
            return data == null ? string.Empty : data.pString;
        }
    }

    public class _SHOPDATA_
    {
        public enum PageType
        {
            NORMAL = 0,         //點數商店
            MALL = 1,           //新品
            PVP = 2,
            PVE = 3,
            CHARM = 4,          //魅力道具
            CHARM_CHARA = 5,    //魅力英雄
            RANDOM = 6,         //每日商店
            SYSTEM = 7,         //AP, 格子, 祝福禮 (not listed in a shop page)
        }

        public enum EffectType
        {
            NONE = 0,
            VIEW = 1,           //選數量
            SOUL = 2,           //戰魂裝備
            ADD_ITEM = 3,
            ADD_HERO = 4,       //抽英雄
            ADD_LIMIT = 5,
        }

        /// <summary>
        /// The currency a shop hands on; one value may carry several names.
        /// </summary>
        public enum Currency : byte
        {
            /// <summary>
            /// Several names share each value, so Enum.GetName or ToString on a Currency may return
            /// any of them.
            /// </summary>
            POINT = 1,
            CSJ = 1,
            CURRENCY_POINT = 1,
            SILVER_GAIN = 1,
            CHARM = 2,
            CHARM_GAIN = 2,
            PvPPOINT = 3,
            PVPPOINT = 3,
            PVP_GAIN = 3,
            PvEPOINT = 4,
            PVE_GAIN = 4,
            CURRENCY_ALWAYS = 5,
            FORTUNE_SPEND = 5,
            POINTPACK = 6,
        }

        public uint id;
        public string pName;
        public string pComment;
        public string pIcon;
        public uint uPrice;
        public int nNumLimit;
        public int nEffectAdd;
        public PageType Page;
        public EffectType Effect;
        /// <summary>
        /// Empty means no start limit. A non-empty value must parse with DateTime.Parse, or
        /// RefreshTimeShop throws.
        /// </summary>
        public string pSTTime = string.Empty;    //開賣時間
        public string pEDTime = string.Empty;    //結束時間

        /// <summary>
        /// Static lists shared by every caller. RefreshTimeShop clears and refills them in place,
        /// so references already held stay valid.
        /// </summary>
        public static List<_SHOPDATA_> g_ShowList = new List<_SHOPDATA_>();
        public static List<_SHOPDATA_> g_PVPList = new List<_SHOPDATA_>();
        public static List<_SHOPDATA_> g_PVEList = new List<_SHOPDATA_>();
        public static List<_SHOPDATA_> g_CharmList = new List<_SHOPDATA_>();
        public static List<_SHOPDATA_> g_CharmCharaList = new List<_SHOPDATA_>();
        public static List<_SHOPDATA_> g_RandomShopList = new List<_SHOPDATA_>();

        /// <summary>
        /// Rebuilds the shop lists from each entry's page, leaving out entries outside their sale
        /// window at the server time given.
        /// </summary>
        public static void RefreshTimeShop(long serverTicks)
        {
            g_ShowList.Clear();
            g_PVPList.Clear();
            g_PVEList.Clear();
            g_CharmList.Clear();
            g_CharmCharaList.Clear();
            g_RandomShopList.Clear();
            foreach (_SHOPDATA_ data in _GAMEDATA_<uint, _SHOPDATA_>.GetDataList())
            {
                // The window includes its start and excludes its end: with start 10:00 and end
                // 12:00, 10:00 is shown and 12:00 is not. serverTicks is compared with DateTime
                // ticks.
                if (!string.IsNullOrEmpty(data.pSTTime) && serverTicks < DateTime.Parse(data.pSTTime).Ticks)
                    continue;
                if (!string.IsNullOrEmpty(data.pEDTime) && serverTicks >= DateTime.Parse(data.pEDTime).Ticks)
                    continue;
                // NORMAL and MALL share g_ShowList, while SYSTEM and any other page go into no
                // list; entries keep the data-file order.
                switch (data.Page)
                {
                    case PageType.NORMAL:
                    case PageType.MALL:
                        g_ShowList.Add(data);
                        break;
                    case PageType.PVP:
                        g_PVPList.Add(data);
                        break;
                    case PageType.PVE:
                        g_PVEList.Add(data);
                        break;
                    case PageType.CHARM:
                        g_CharmList.Add(data);
                        break;
                    case PageType.CHARM_CHARA:
                        g_CharmCharaList.Add(data);
                        break;
                    case PageType.RANDOM:
                        g_RandomShopList.Add(data);
                        break;
                }
            }
        }
    }

    public class _HERODATA_
    {
        public uint id;
        public string pName;
        public uint uPicid;
        public int cRank;
        public int cAttrib;
        public int nHP;
        public int nATK;
        public int nDEF;
        public uint uWeapon;
        public uint uArmor;

        public static _HERODATA_ GetData(uint id)
        {
            return _GAMEDATA_<uint, _HERODATA_>.GetData(id);
        }
    }

    public class _HEROGROUPDATA_
    {
        public uint id;
        public int nOffsetY;
        public uint uSDPicID;
        public string pPicPath;
        public int nCenterX;
        public int nCenterY;
    }

    public class _SPECIALITEMDATA_
    {
        public uint id;
        public int[] nItem;

        public static _SPECIALITEMDATA_ GetData(uint id)
        {
            return _GAMEDATA_<uint, _SPECIALITEMDATA_>.GetData(id);
        }
    }

    public class _ITEMDATA_
    {
        public enum _TYPE
        {
            NORMAL = 0,
            EQUIP = 1,
        }
        public uint id;
        public string pName;
        public string pIcon;
        public int cType;
        public int nSPVal;
    }

    public class _EQUIPDATA_
    {
        public enum _TYPE
        {
            WEAPON = 0,
            AMOUR = 1,
        }
        public uint id;
        public int cType;
        public int cAttrib;
        public uint uATKCap;
        public uint uDEFCap;
        public uint uHPCap;
        public uint uCRITCap;
        public int nATK;
        public int nDEF;
        public int nHP;
    }

    public enum _GAME_DEFINE_UNITFIGHT_CHAR_ATTR_
    {
        CHAR_ATTR_MARTIAL = 0,
        CHAR_ATTR_AGILE = 1,
        CHAR_ATTR_INTELLI = 2,
    }

    /// <summary>
    /// 儲值商品, keyed by SKU.
    /// </summary>
    public class _IAB_
    {
        public enum Type
        {
            _POINT_ = 0,
            _OTHER_ = 1,
        }
        public Type type;
        public string pSku;
        public string pName;
        public uint nPrice;
        public int nPoint;
    }

    public class _CONNECTION_
    {
        public uint id;
        public string pName;
        public string pIP;
        public ushort wPort;

        /// <summary>
        /// 最新的伺服器: the highest id.
        /// </summary>
        public static _CONNECTION_ GetNewsetConnection()
        {
            // Ties keep the first row found, and an empty table gives null.
            _CONNECTION_ newest = null;
            foreach (_CONNECTION_ c in _GAMEDATA_<uint, _CONNECTION_>.GetDataList())
                if (newest == null || c.id > newest.id)
                    newest = c;
            return newest;
        }
    }

    /// <summary>
    /// VIP等級: the points bought that reach each level.
    /// </summary>
    public class _VIPDATA_
    {
        public uint id;
        public int nNeedPoint;
    }

    /// <summary>
    /// 工坊科技: what each researched tech adds to a hero's figures.
    /// </summary>
    public class _WORKSHOPDATA_
    {
        public uint id;
        public int nHP;
        public int nATK;
        public int nDEF;

        /// <summary>
        /// Sums HP, ATK and DEF over the ids. A null array gives a zero bonus, unknown ids are
        /// skipped, and a repeated id counts each time, so {1, 1} with nATK 5 gives 10.
        /// </summary>
        public static FY.Battle.TechBonus GetTechBonus(uint[] ids)
        {
            FY.Battle.TechBonus bonus = new FY.Battle.TechBonus();
            if (ids == null)
                return bonus;
            foreach (uint id in ids)
            {
                _WORKSHOPDATA_ data = _GAMEDATA_<uint, _WORKSHOPDATA_>.GetData(id);
                if (data == null)
                    continue;
                bonus.nHP += data.nHP;
                bonus.nATK += data.nATK;
                bonus.nDEF += data.nDEF;
            }
            return bonus;
        }
    }
}
