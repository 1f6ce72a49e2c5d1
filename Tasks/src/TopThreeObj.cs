/*
 * Fills one ranked entry with a hero portrait and four text labels. SetData clears the labels,
 * then looks up the hero and its picture group through uPicid. It positions the sprite by the
 * group's vertical offset and loads the portrait from the group's path. CreateFakeHero builds a
 * level-1 DB_HERO_DATA from static hero data.
 */
using UnityEngine;
using FY.GameData;
using TELRELIN.Network.Protocols.GameClient.GameServer;

public class TopThreeObj : MonoBehaviour
{
    public UISprite m_PicSprite;
    public UILabel m_NameLabel;
    public UILabel m_LevelLabel;
    public UILabel m_ConditionLabel;
    public UILabel m_ConditionValueLabel;
    private _HEROGROUPDATA_ m_GroupData;

    public void SetData(uint uHeroID, string sName, string sLevel, string sCondition, string sConditionValue)
    {
        // Clearing first means an early return leaves blank labels instead of a previous entry's
        // text.
        Reset();
        
        _HERODATA_ hero = _GAMEDATA_<uint, _HERODATA_>.GetData(uHeroID);
        _HEROGROUPDATA_ group = new _HEROGROUPDATA_();
        // If the hero is unknown, group stays a default-constructed instance and its default
        // offset and path are used. If the hero exists but its group is missing, the id is logged
        // and the labels stay blank.
        if (null != hero)
        {
            group = _GAMEDATA_<uint, _HEROGROUPDATA_>.GetData(hero.uPicid);
            if (null == group)
            {
                Debug.Log(uHeroID);
                return;
            }
        }
        m_GroupData = group;
        // For example, an nOffsetY of 20 places the sprite at y = -88.
        m_PicSprite.gameObject.transform.localPosition = new Vector3(0f, -m_GroupData.nOffsetY - 68, -3f);
        m_PicSprite.LoadAndSetIconEx(m_GroupData.uSDPicID.ToString() + "w-00", m_GroupData.pPicPath, "ResDATA/MERC_PIC/" + m_GroupData.pPicPath + "/", false, true);
        m_NameLabel.text = sName;
        m_LevelLabel.text = sLevel;
        m_ConditionLabel.text = sCondition;
        m_ConditionValueLabel.text = sConditionValue;
    }

    private void Reset()
    {
        m_NameLabel.text = string.Empty;
        m_LevelLabel.text = string.Empty;
        m_ConditionLabel.text = string.Empty;
        m_ConditionValueLabel.text = string.Empty;
    }

    private DB_HERO_DATA CreateFakeHero(uint uHeroID)
    {
        _HERODATA_ heroData = _GAMEDATA_<uint, _HERODATA_>.GetData(uHeroID);
        // Returns null when the id has no static hero data.
        if (null == heroData)
        {
            return null;
        }
        DB_HERO_DATA hero = new DB_HERO_DATA();

        // Gets a fresh unique id. Weapon and armor come from static data, and every other stat and
        // reinforcement is zero.
        hero.lUniqID = TELRELIN.Utility.lUnique;
        hero.nLevel = 1;
        hero.lAccID = 0;
        hero.lExp = 0;
        hero.uFlag = 0;
        hero.uXID = uHeroID;
        hero.lDeleteTime = 0;
        hero.uGP = 0;
        hero.uWeapon = heroData.uWeapon;
        hero.uWReinHP = 0;
        hero.uWReinATK = 0;
        hero.uWReinDEF = 0;
        hero.uWReinCRIT = 0;
        hero.uArmor = heroData.uArmor;
        hero.uAReinHP = 0;
        hero.uAReinATK = 0;
        hero.uAReinDEF = 0;
        hero.uAReinCRIT = 0;
        return hero;
    }
}
