/*
 * Builds a shop card that shows a hero portrait. Create loads and places the card object, then
 * SetData must be called: it follows the shop entry to a special item and then to a hero, and
 * starts an async portrait load. The load's callback positions the sprite and adds the face
 * effect.
 */
using FY.GameData;
using UnityEngine;

public class CharmChara : MonoBehaviour {
    public CharmCharaObj m_Base;
    public _SHOPDATA_ m_ShopData;
    public _SPECIALITEMDATA_ m_SpecialItemData;
    public _HERODATA_ m_HeroData;

    public static CharmChara Create(Transform Parent, Vector3 Pos, _SHOPDATA_ ShopData)
    {
        // Create does not call SetData; here ShopData only sets the object's name to its id.
        CharmChara pCharmChara = GData.dataLoadManager.LoadObject("CharmCharaObj", "ResGUI/CharmShopWnd/").AddComponent<CharmChara>();
        pCharmChara.name = ShopData.id.ToString();
        pCharmChara.transform.parent = Parent;
        pCharmChara.transform.localPosition = Pos;
        NGUITools.SetActive(pCharmChara.gameObject, true);
        return pCharmChara;
    }

    public void SetData(_SHOPDATA_ ShopData)
    {
        m_Base = base.GetComponent<CharmCharaObj>();
        m_ShopData = ShopData;
        m_SpecialItemData = _GAMEDATA_<uint, _SPECIALITEMDATA_>.GetData((uint)m_ShopData.nEffectAdd);
        // The hero id is the first element of the special item's nItem array.
        m_HeroData = _GAMEDATA_<uint, _HERODATA_>.GetData((uint)m_SpecialItemData.nItem[0]);

        ProtoHero protoHero = new ProtoHero(m_HeroData.id, 1, CTeamPos.CTP_MAIN);
        WWWResLoader.LoadResBack pCallback = new WWWResLoader.LoadResBack(SetChangeHeroStandIcon);
        m_Base.m_HeroStand.LoadAndSetIconEx("large", "face", "ResDATA/MERC/" + m_HeroData.uPicid + "/", pCallback, protoHero, false, false);
    }

    void SetChangeHeroStandIcon(object obj)
    {
        ProtoHero pHero = obj as ProtoHero;
        if (pHero != null)
        {
            m_Base.m_HeroStand.pivot = UIWidget.Pivot.TopLeft;
            // Moves the sprite by the group center from -525 on the y axis, e.g. a center of (10,
            // 20) gives (10, -505, 0).
            m_Base.m_HeroStand.transform.localPosition = new Vector3(0f, -525f, 0f) + new Vector3(pHero.GroupData.nCenterX, pHero.GroupData.nCenterY, 0f);
            HeroDetailWnd.SetFaceEffect(_GAMEDATA_<uint, _HERODATA_>.GetData(pHero.uXID), m_Base.m_HeroStand.transform.parent, new Vector3(0, -125f, -110f), true);
        }
    }
}
