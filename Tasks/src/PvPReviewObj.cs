/*
 * Builds and fills one arena battle-report row from a PVP_REVIEW_DATA record. Create loads the row
 * prefab, stores the record, wires the detail button and then calls Init, which sets the name,
 * elapsed time, win/loss and rank icons, and hero portrait, and parses the embedded battle string
 * into m_PvPBattle. When the detail button is pressed, ShowReviewBtn turns the parsed hero lists
 * into battle hero data and passes them, with the tech IDs, seed and result, to the main screen's
 * PvP battle window. If the battle string is empty or fails to parse, the button is hidden.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using TELRELIN.Network.Protocols.GameClient.GameServer;
using FY.GameData;
using FY.Battle;

/// <summary>
/// 用于显示玩家单场竞技场战报的信息
/// </summary>
public class PvPReviewObj : MonoBehaviour
{
    #region UI control
    /// <summary>
    /// 玩家名字
    /// </summary>
    public UILabel m_PlayerName;
    /// <summary>
    /// 在此之前
    /// </summary>
    public UILabel m_BeforeTime;
    /// <summary>
    /// 此次进攻的结果
    /// </summary>
    public UILabel m_RankChangeLabel;
    /// <summary>
    /// 排名上下的箭头
    /// </summary>
    public UISprite m_RankChangeSprite;
    /// <summary>
    /// 显示胜负状态的图标
    /// </summary>
    public UISprite m_ResultSprite;
    /// <summary>
    /// 英雄显示
    /// </summary>
    public UISprite m_HeroFace;
    public UISprite m_HeroCase;
    /// <summary>
    /// 战报类型的图标
    /// </summary>
    public UISprite m_StatusSprite;
    /// <summary>
    /// 为查询此条战报详细内容的查询按钮
    /// </summary>
    public GameObject m_ShowReviewBtn;
    #endregion

    PVP_REVIEW_DATA m_ReviewData;

    /// <summary>
    /// Created at construction, so it is never null even when the row has no replay; Init replaces
    /// it with a fresh empty instance whenever parsing is skipped or fails.
    /// </summary>
    PVP_CREATE_BATTLE m_PvPBattle = new PVP_CREATE_BATTLE();

    /// <summary>
    /// 创造一个新的战报条
    /// </summary>
    /// <param name="parent">父亲节点</param>
    /// <param name="pos">位置</param>
    /// <param name="cReviewData">战报数据</param>
    /// <returns>返回的生成对象</returns>
    public static PvPReviewObj Create(Transform parent, Vector3 pos, TELRELIN.Network.Protocols.GameClient.GameServer.PVP_REVIEW_DATA cReviewData)
    {
        PvPReviewObj newObject = GData.dataLoadManager.LoadObject("PvPReviewObj", "ResGUI/MapWnd/").GetComponent<PvPReviewObj>();

        newObject.transform.parent = parent;
        newObject.transform.localPosition = pos;

        newObject.m_ReviewData = cReviewData;

        // Route the detail button's clicks to this row's ShowReviewBtn, so each row replays its
        // own battle.
        UIEventListener.Get(newObject.m_ShowReviewBtn).onClick = newObject.ShowReviewBtn;

        newObject.gameObject.AddComponent<UIDragPanelContents>();

        NGUITools.SetActive(newObject.gameObject, true);

        // Later times give smaller numbers, for example lTime 100 gives long.MaxValue - 100, so
        // newer rows get names that come earlier in ascending order.
        long id = (long.MaxValue - cReviewData.lTime);

        newObject.name = id.ToString();

        // Must run after m_ReviewData is assigned above, because Init reads every field of it.
        newObject.Init();
        return newObject;
    }
    /// <summary>
    /// 当查询战报细节的按钮被按下是调用的函数
    /// </summary>
    /// <param name="obj">按键所在的gameobject</param>
    public void ShowReviewBtn(GameObject obj)
    {
        // Both lists are filled from m_PvPBattle, which holds data only if Init parsed the battle
        // string; otherwise the button is hidden and this handler is not reached.
        List<CHeroData> PlayerHero = new List<CHeroData>();
        List<CHeroData> DefenderHero = new List<CHeroData>();

        FY.Battle.CHero tempCHero;
        foreach (DB_HERO_DATA playerHero in m_PvPBattle.cPlayerHeros)
        {
            // The flag bits are tested in a fixed priority order and the first set bit picks
            // iniType; with none of these bits set it stays 0.
            int iniType = 0;
            if ((playerHero.uFlag & 128u) != 0)
            {
                iniType = 0;
            }
            else if ((playerHero.uFlag & 256u) != 0)
            {
                iniType = 2;
            }
            else if ((playerHero.uFlag & 512u) != 0)
            {
                iniType = 1;
            }
            else if ((playerHero.uFlag & 1024u) != 0)
            {
                iniType = 3;
            }

            // Attackers use TeamIndex(false) and the player's tech bonus, while defenders below
            // use TeamIndex(true) and the defender's tech IDs.
            tempCHero = new FY.Battle.CHero(playerHero, _WORKSHOPDATA_.GetTechBonus(m_PvPBattle.uPlayerTechDataIDs), iniType, BattleCalc.TeamIndex(false));

            PlayerHero.Add(tempCHero.GetCHeroData);
        }

        foreach (DB_HERO_DATA defenderHero in m_PvPBattle.cDefenderHeros)
        {
            int iniType = 0;
            if ((defenderHero.uFlag & 128u) != 0)
            {
                iniType = 0;
            }
            else if ((defenderHero.uFlag & 256u) != 0)
            {
                iniType = 2;
            }
            else if ((defenderHero.uFlag & 512u) != 0)
            {
                iniType = 1;
            }
            else if ((defenderHero.uFlag & 1024u) != 0)
            {
                iniType = 3;
            }

            tempCHero = new FY.Battle.CHero(defenderHero, _WORKSHOPDATA_.GetTechBonus(m_PvPBattle.uDefenderTechDataIDs), iniType, BattleCalc.TeamIndex(true));

            DefenderHero.Add(tempCHero.GetCHeroData);
        }

        MainScreen.self.BeforeOpenPvPBattleWnd(PlayerHero.ToArray(), DefenderHero.ToArray(), m_PvPBattle.uPlayerTechDataIDs, m_PvPBattle.uDefenderTechDataIDs, m_PvPBattle.nSeed, m_ReviewData.bResult, m_ReviewData.iRankingInt);
    }

    public void Init()
    {
        m_PlayerName.text = m_ReviewData.sNameString;

        // lTime is used as DateTime ticks and compared with the server time, so the client clock
        // plays no part.
        DateTime nowTime = new DateTime(m_ReviewData.lTime);
        TimeSpan interval = new DateTime(GData.PlayerParams.GetServerTimeTicks()) - nowTime;

        // Units are tried from days down to seconds and the first positive whole count is shown,
        // so the label uses a single unit.
        if (FY.Utility.ToInt(interval.TotalDays) > 0)
        {
            m_BeforeTime.text = string.Format(_STRINGDATA_.GetString(5269u), FY.Utility.ToInt(interval.TotalDays));
        }
        else if (FY.Utility.ToInt(interval.TotalHours) > 0)
        {
            m_BeforeTime.text = string.Format(_STRINGDATA_.GetString(5268u), FY.Utility.ToInt(interval.TotalHours));
        }
        else if (FY.Utility.ToInt(interval.TotalMinutes) > 0)
        {
            m_BeforeTime.text = string.Format(_STRINGDATA_.GetString(5267u), FY.Utility.ToInt(interval.TotalMinutes));
        }
        else if (FY.Utility.ToInt(interval.TotalSeconds) > 0)
        {
            m_BeforeTime.text = string.Format(_STRINGDATA_.GetString(5266u), FY.Utility.ToInt(interval.TotalSeconds));
        }
        else
        {
            // A zero or negative interval, such as a record stamped later than the server time,
            // falls through to the seconds format with 0.
            m_BeforeTime.text = string.Format(_STRINGDATA_.GetString(5266u), 0);
        }

        if (m_ReviewData.bResult)
        {
            m_RankChangeLabel.text = m_ReviewData.iRankingInt.ToString();
            // On a win the rank number sits at y -12 beside the up arrow; on a loss it moves to y
            // 12 beside the down arrow.
            m_RankChangeLabel.gameObject.transform.localPosition = new Vector3(-2, -12, -1);
            m_RankChangeSprite.SetIconEx("RankUpTip", "ui09", "ResDATA/ATLAS/");
            m_ResultSprite.SetIconEx("WinTip", "ui09", "ResDATA/ATLAS/");
        }
        else
        {
            m_RankChangeLabel.text = m_ReviewData.iRankingInt.ToString();
            m_RankChangeLabel.gameObject.transform.localPosition = new Vector3(-2, 12, -1);
            m_RankChangeSprite.SetIconEx("RankDownTip", "ui09", "ResDATA/ATLAS/");
            m_ResultSprite.SetIconEx("LoseTip", "ui09", "ResDATA/ATLAS/");
        }

        // An empty battle string marks the row as a defense record with nothing to replay, so the
        // button is hidden.
        if (m_ReviewData.pBattle == string.Empty)
        {
            m_ShowReviewBtn.SetActive(false);
            m_PvPBattle = new PVP_CREATE_BATTLE();
            m_StatusSprite.SetIconEx("Defense", "ui09", "ResDATA/ATLAS/");
        }
        else
        {
            // If parsing fails, the button is hidden and the battle is reset, but the row still
            // shows the attack icon.
            if (!m_PvPBattle.Parse(m_ReviewData.pBattle))
            {
                m_ShowReviewBtn.SetActive(false);
                m_PvPBattle = new PVP_CREATE_BATTLE();
            }
            m_StatusSprite.SetIconEx("Attack", "ui09", "ResDATA/ATLAS/");

        }
        FY.GameData._HERODATA_ tempHeroData = _GAMEDATA_<uint, _HERODATA_>.GetData(m_ReviewData.uMainHeroID);
        // An unknown hero ID leaves the portrait and its frame unchanged.
        if (tempHeroData == null)
            return;
        m_HeroFace.transform.localScale = new Vector3(0, 0, 1);
        m_HeroFace.LoadAndSetIconEx(tempHeroData.uPicid.ToString(), "ball_1", "ResDATA/MERC_BALL/");
        m_HeroCase.spriteName = TransData.AttribBallName(tempHeroData.cAttrib);
    }
}
