// Stand-in for the PvP battle window: the battle simulation is not in this code and would outgrow
// its one caller, so the window shows what it is given.
using System.Collections.Generic;

/// <summary>
/// Both teams' figures, the result and the rank change.
/// </summary>
public class PvPBattleWnd : GeneralWnd<PvPBattleWnd>
{
    public UILabel m_PlayerTeam;
    public UILabel m_DefenderTeam;
    public UILabel m_Result;

    public void SetData(FY.Battle.CHeroData[] players, FY.Battle.CHeroData[] defenders, int nSeed, bool bResult, int nRankChange)
    {
        m_PlayerTeam.text = TeamText(players);
        m_DefenderTeam.text = TeamText(defenders);
        m_Result.text = (bResult ? "WIN " : "LOSE ") + nRankChange + " (seed " + nSeed + ")";
    }

    static string TeamText(FY.Battle.CHeroData[] team)
    {
        List<string> lines = new List<string>();
        foreach (FY.Battle.CHeroData h in team)
            lines.Add(h.pName + " Lv" + h.nLevel + " HP" + h.nHP + " ATK" + h.nATK + " DEF" + h.nDEF + " pos" + h.iniType);
        return string.Join("\n", lines.ToArray());
    }
}
