/*
 * Builds the figures a hero fights with from its saved record, its hero and equipment table rows
 * and the tech bonus, so the game-data tables must be loaded first. A missing row adds nothing.
 */
using TELRELIN.Network.Protocols.GameClient.GameServer;
using FY.GameData;

namespace FY.Battle
{
    /// <summary>
    /// 科技加成
    /// </summary>
    public class TechBonus
    {
        public int nHP;
        public int nATK;
        public int nDEF;
    }

    /// <summary>
    /// 戰鬥英雄數值
    /// </summary>
    public class CHeroData
    {
        public uint uXID;
        public string pName;
        public int nLevel;
        public int nHP;
        public int nATK;
        public int nDEF;
        public int iniType;
    }

    public static class BattleCalc
    {
        /// <summary>
        /// 隊伍: 0 for the attacking player, 1 for the defender.
        /// </summary>
        public static int TeamIndex(bool bDefender)
        {
            return bDefender ? 1 : 0;
        }
    }

    /// <summary>
    /// A hero's battle figures: its table stats, the base figures of its weapon and armour with
    /// their reinforcement, and the tech bonus.
    /// </summary>
    public class CHero
    {
        private CHeroData m_Data = new CHeroData();

        /// <summary>
        /// Example: table HP 100, weapon HP 10, armour row missing, reinforcements 3 and 2 and tech
        /// 5 give nHP 120. With no table row, pName stays null and the base figures start at 0.
        /// techBonus must not be null.
        /// </summary>
        public CHero(DB_HERO_DATA hero, TechBonus techBonus, int iniType, int teamIndex)
        {
            _HERODATA_ table = _HERODATA_.GetData(hero.uXID);
            m_Data.uXID = hero.uXID;
            m_Data.nLevel = hero.nLevel;
            m_Data.iniType = iniType;
            if (table != null)
            {
                m_Data.pName = table.pName;
                m_Data.nHP = table.nHP;
                m_Data.nATK = table.nATK;
                m_Data.nDEF = table.nDEF;
            }
            foreach (uint equip in new uint[] { hero.uWeapon, hero.uArmor })
            {
                _EQUIPDATA_ e = _GAMEDATA_<uint, _EQUIPDATA_>.GetData(equip);
                if (e == null)
                    continue;
                m_Data.nHP += e.nHP;
                m_Data.nATK += e.nATK;
                m_Data.nDEF += e.nDEF;
            }
            m_Data.nHP += (int)(hero.uWReinHP + hero.uAReinHP) + techBonus.nHP;
            m_Data.nATK += (int)(hero.uWReinATK + hero.uAReinATK) + techBonus.nATK;
            m_Data.nDEF += (int)(hero.uWReinDEF + hero.uAReinDEF) + techBonus.nDEF;
        }

        public CHeroData GetCHeroData
        {
            // Returns the live object, not a copy, so a caller's changes alter this hero.
            get { return m_Data; }
        }
    }
}
