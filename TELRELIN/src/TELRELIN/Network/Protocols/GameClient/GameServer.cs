/*
 * Declares the messages exchanged with the account and map servers, and the data records nested
 * inside them, each as a ProtocolBase subclass. A class's public fields, in source order, are its
 * wire body, so adding, removing or reordering a field changes the format both ends must agree on.
 * The Protocol_ID constant, taken from ProtocolID, is what ProtocolBase's constructor reads to tag
 * the frame. Array fields start empty so a new message packs with zero-length arrays; record
 * fields left null are packed as default records, and nested enums carry no bytes.
 */
using System;
using System.Collections.Generic;

namespace TELRELIN.Network.Protocols.GameClient.GameServer
{
    #region 資料
    /// <summary>
    /// 玩家資料
    /// </summary>
    public class PlayerDBData : ProtocolBase
    {
        /// <summary>
        /// Read by the ProtocolBase constructor. A record nested in another message still gets this
        /// ID, but the ID is never written inside the outer body.
        /// </summary>
        public const uint Protocol_ID = (uint)ProtocolID.PlayerDBData;
        /// <summary>
        /// The enum is not a field, so only the plain uint uNewHandFlag goes on the wire; SHOP_BTN
        /// is bit 0.
        /// </summary>
        public enum NEW_HAND_FLAG : uint
        {
            SHOP_BTN = 0x00000001,
        }
        /// <summary>
        /// Packs to 52 bytes plus the UTF-8 length of pName: 8 for lAccID, 4 plus the string bytes
        /// for pName, then ten 4-byte integers.
        /// </summary>
        public long lAccID;
        public string pName;
        public int nLevel;
        public int nPoints;                 //付費點數
        public int nFreePoints;             //免費點數
        public int nCharms;                 //魅力值
        public int nBuyPoints;              //累積購買點數(VIP)
        public uint uHeroLimit;             //英雄格子
        public uint uItemLimit;             //背包格子
        public uint uShopAddHeroLimit;      //商店已購買英雄格子
        public uint uShopAddItemLimit;      //商店已購買背包格子
        public uint uNewHandFlag;           //新手旗標
    }

    public class DB_HERO_DATA : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.DB_HERO_DATA;
        /// <summary>
        /// Every field has a fixed size, so each hero packs to 88 bytes and an array of n heroes to
        /// 4 + 88n.
        /// </summary>
        public long lUniqID;
        public long lAccID;
        public uint uXID;
        public int nLevel;
        public long lExp;
        public uint uFlag;
        public long lDeleteTime;
        public uint uGP;
        /// <summary>
        /// CHero adds the base figures of uWeapon and uArmor and the HP, ATK and DEF reinforcements
        /// below; it does not read the CRIT reinforcements.
        /// </summary>
        public uint uWeapon;
        public uint uWReinHP;
        public uint uWReinATK;
        public uint uWReinDEF;
        public uint uWReinCRIT;
        public uint uArmor;
        public uint uAReinHP;
        public uint uAReinATK;
        public uint uAReinDEF;
        public uint uAReinCRIT;
    }

    public class DB_ITEM_DATA : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.DB_ITEM_DATA;
        public uint uXID;
        public int nCount;
    }

    /// <summary>
    /// 每日商店: 各格子的道具ID, 已購買旗標(第n格為第n位元), 祝福點數, 關閉時間
    /// </summary>
    public class DB_SHOP_FLAG : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.DB_SHOP_FLAG;
        /// <summary>
        /// For example, slots 0 and 2 bought give 5.
        /// </summary>
        public long lGetFlag;
        public long lCloseTime;
        public uint uBlessingPoint;
        /// <summary>
        /// The only variable-length field, packed last after 20 bytes of fixed fields.
        /// </summary>
        public uint[] uItemIDs = new uint[0];
    }

    public class PVP_BATTLE_DATA : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.PVP_BATTLE_DATA;
        public int iPvPPoint;
    }

    public class PVE_DATA : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.PVE_DATA;
        public int iPvEPoint;
    }

    public class DB_NotifyToken : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.DB_NotifyToken;
        public byte platform;               //0:Android 1:Android 2:iOS
        public string pToken;
    }

    public class MergePlayer : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.MergePlayer;
        public long login_id;
        public string pName;
        public int nLevel;
    }

    public class PVP_REVIEW_DATA : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.PVP_REVIEW_DATA;
        public long lTime;
        public string sNameString;
        public bool bResult;
        public int iRankingInt;
        public string pBattle;
        public uint uMainHeroID;
    }

    public class PVP_CREATE_BATTLE : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.PVP_CREATE_BATTLE;
        /// <summary>
        /// Wire order is both hero arrays, then both tech ID arrays, then nSeed; Parse fills them
        /// in the same order.
        /// </summary>
        public DB_HERO_DATA[] cPlayerHeros = new DB_HERO_DATA[0];
        public DB_HERO_DATA[] cDefenderHeros = new DB_HERO_DATA[0];
        public uint[] uPlayerTechDataIDs = new uint[0];
        public uint[] uDefenderTechDataIDs = new uint[0];
        public int nSeed;

        /// <summary>
        /// 戰報文字: the packed battle in base64. False, with whatever was read so far, on bad text.
        /// </summary>
        public bool Parse(string pText)
        {
            // Catches the FormatException from bad base64, and the exceptions thrown when the body
            // runs short or carries a bad length.
            try
            {
                // Unpack leaves the stored body unset, so Data and ToFrame afterwards repack the
                // fields rather than return the decoded bytes.
                Unpack(Convert.FromBase64String(pText));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class RANKING_DATA : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.RANKING_DATA;
        public uint uHeroID;
        public string pName;
        public int nLevel;
    }

    public class A2M_SNSwitch : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.A2M_SNSwitch;
        /// <summary>
        /// 系統開關: each flag is one bit of the lSystemSwitch word.
        /// </summary>
        public enum SYSTEM_SWITCH_FLAG : long
        {
            /// <summary>
            /// Example: ENERGY and PVPSHOP both on give lSystemSwitch 0x42.
            /// </summary>
            SYSTEM_SWITCH_FREE_PAY_ON = 0x00000001,
            ENERGY = 0x00000002,
            SSF_VIP = 0x00000004,
            SSF_ADVERTISEMENT = 0x00000008,
            BUYPOINT = 0x00000010,
            CHARM = 0x00000020,
            PVPSHOP = 0x00000040,
            PVESHOP = 0x00000080,
        }
        public long lSystemSwitch;
    }
    #endregion

    #region 帳號伺服器
    public class C2A_Login : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.C2A_Login;
        /// <summary>
        /// A2C_Login.uAct: why a login was refused.
        /// </summary>
        public enum TYPE : uint
        {
            NEWTYPE = 1,        //需要更新
            MAINTAIN = 2,       //維護中
            NEWVERSION = 3,     //新版本
        }
        public uint uVersion;
        public string pAccount;
        public string pTime;
        public string pTicket;
        public byte cSubSet;
        public long login_id;
        public string pVerify;
        public bool bReconnect;
        /// <summary>
        /// A null string here is still sent, as a zero length.
        /// </summary>
        public string pMobileAccount;
    }

    public class A2C_Login : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.A2C_Login;
        /// <summary>
        /// The value arrives as a raw uint: cast it to C2A_Login.TYPE. Numbers outside 1 to 3 have
        /// no name there.
        /// </summary>
        public uint uAct;
    }

    public class A2C_MergePlayerSelect : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.A2C_MergePlayerSelect;
        /// <summary>
        /// Each MergePlayer packs inline as login_id, pName and nLevel, with no ID of its own.
        /// </summary>
        public MergePlayer[] cMergePlayers = new MergePlayer[0];
    }

    public class C2A_ChooseMergePlayer : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.C2A_ChooseMergePlayer;
        public long login_id;
        public string pVerify;
    }

    public class A2C_EntryWorld : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.A2C_EntryWorld;
        /// <summary>
        /// login_id and pVerify have the same types as the pair that C2M_MapLogin sends.
        /// </summary>
        public long id;
        public long login_id;
        public string pIP;
        public ushort wPort;
        public string pVerify;
        /// <summary>
        /// A count, then each entry with its own length and UTF-8 bytes.
        /// </summary>
        public string[] m_Marquees = new string[0];
    }

    public class C2A_BSGameLogin : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.C2A_BSGameLogin;
        public int game_id;
        public int merchant_id;
        public string version;
        public int server_id;
        public string app_key;
        public string access_token;
    }

    public class A2C_BSGameLogin : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.A2C_BSGameLogin;
        public string msg;
    }

    public class C2A_InputContinueCode : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.C2A_InputContinueCode;
        public string pPassword;
    }

    public class A2C_InputContinueCode : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.A2C_InputContinueCode;
        public byte cResult;                //0:成功 1:無此繼承碼 2:已使用
        public string Account;
        public string pPassword;
        public long lContinueID;
    }

    public class C2A_CheckContinueCode : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.C2A_CheckContinueCode;
        public string Account;
        public long lContinueID;
    }

    public class A2C_ServerError : ProtocolBase
    {
        /// <summary>
        /// No fields, so the body is empty and the whole frame is 8 bytes: a length of 4, then the
        /// ID.
        /// </summary>
        public const uint Protocol_ID = (uint)ProtocolID.A2C_ServerError;
    }

    public class CMD_Disconnect : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.CMD_Disconnect;
    }
    #endregion

    #region 地圖伺服器
    public class C2M_MapLogin : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.C2M_MapLogin;
        public long login_id;
        public string pVerify;
        /// <summary>
        /// Even when left null it is sent as a default token, platform 0 and an empty string, which
        /// is 5 bytes.
        /// </summary>
        public DB_NotifyToken notify_token;
    }

    public class M2C_MapLogin : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.M2C_MapLogin;
        public bool is_succeeded;
        public string pAnnounce;
        /// <summary>
        /// Packed inline at this position; unpacking always gives a non-null PlayerDBData, even if
        /// the sender left it null.
        /// </summary>
        public PlayerDBData SelfData;
        public bool is_daily_first;
        public bool is_weekly_first;
        public byte cSubSet;
        public uint[] accChargeGifts = new uint[0];     //已領取的累積儲值禮
        public long lSystemSwitch;
    }

    public class C2M_LoadMainWndData : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.C2M_LoadMainWndData;
    }

    /// <summary>
    /// 主畫面資料: what the main screen and the shops read of the player.
    /// </summary>
    public class M2C_LoadMainWndData : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.M2C_LoadMainWndData;
        /// <summary>
        /// Read in order: SelfData, lServerTime, items, heroes, shop flag, PvP, PvE, then
        /// nFriendCanPushCount. If an earlier field changes size, every later one shifts.
        /// </summary>
        public PlayerDBData SelfData;
        public long lServerTime;
        public DB_ITEM_DATA[] cItems = new DB_ITEM_DATA[0];
        public DB_HERO_DATA[] cHeros = new DB_HERO_DATA[0];
        public DB_SHOP_FLAG ShopFlag;
        public PVP_BATTLE_DATA PvPData;
        public PVE_DATA PvEData;
        public int nFriendCanPushCount;     //可推送好友數
    }

    public class C2M_BuyShopItem : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.C2M_BuyShopItem;
        public uint uShopID;
        public uint uCount;
        /// <summary>
        /// One byte on the wire, the same width as _SHOPDATA_.Currency.
        /// </summary>
        public byte cCurrency;
        public uint uIndex;
    }

    public class M2C_BuyShopItem : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.M2C_BuyShopItem;
        public byte cResult;                //0:成功
        public uint uShopID;
        public PlayerDBData SelfData;
        public DB_ITEM_DATA[] cItems = new DB_ITEM_DATA[0];
        public DB_SHOP_FLAG ShopFlag;
    }

    public class M2C_DrawCard : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.M2C_DrawCard;
        public DB_HERO_DATA[] cHeros = new DB_HERO_DATA[0];
    }

    public class C2M_BuyPvPArticle : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.C2M_BuyPvPArticle;
        public int iArticleID;
        public int iCount;
        /// <summary>
        /// Packed inline as a 4-byte record holding iPvPPoint.
        /// </summary>
        public PVP_BATTLE_DATA playerPvPData;
    }

    public class M2C_BuyPvPArticle : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.M2C_BuyPvPArticle;
        public byte cResult;
        public PVP_BATTLE_DATA PvPData;
        public DB_ITEM_DATA[] cItems = new DB_ITEM_DATA[0];
    }

    public class C2M_BuyPvEArticle : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.C2M_BuyPvEArticle;
        public int iArticleID;
        public int iCount;
    }

    public class M2C_BuyPvEArticle : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.M2C_BuyPvEArticle;
        public byte cResult;
        public PVE_DATA PvEData;
        public DB_ITEM_DATA[] cItems = new DB_ITEM_DATA[0];
    }

    public class C2M_InAppBilling : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.C2M_InAppBilling;
        /// <summary>
        /// Two separate arrays, each with its own count; nothing in packing makes their lengths
        /// equal.
        /// </summary>
        public string[] pJson = new string[0];
        public string[] pSignature = new string[0];
    }

    public class M2C_InAppBilling : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.M2C_InAppBilling;
        public byte cResult;
        public PlayerDBData SelfData;
    }

    public class C2M_BSGameBilling : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.C2M_BSGameBilling;
        public string iabSku;
    }

    public class M2C_BSGameBilling : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.M2C_BSGameBilling;
        public string iabSku;
        public string out_trade_no;
    }

    public class C2M_BSGameCheckConnect : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.C2M_BSGameCheckConnect;
    }

    public class C2M_GetPvPReview : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.C2M_GetPvPReview;
    }

    public class M2C_GetPvPReview : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.M2C_GetPvPReview;
        /// <summary>
        /// Each review packs as lTime, sNameString, a one-byte bResult, iRankingInt, pBattle and
        /// uMainHeroID, so its size varies with both strings.
        /// </summary>
        public PVP_REVIEW_DATA[] cReviews = new PVP_REVIEW_DATA[0];
    }

    public class C2M_LoadLevelRankTable : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.C2M_LoadLevelRankTable;
    }

    public class M2C_LoadLevelRankTable : ProtocolBase
    {
        public const uint Protocol_ID = (uint)ProtocolID.M2C_LoadLevelRankTable;
        public RANKING_DATA[] cRanks = new RANKING_DATA[0];
    }
    #endregion
}
