/*
 * Holds the sprite that CharmChara fills with a hero portrait.
 */
using FY.GameData;
using UnityEngine;

public class CharmCharaObj : MonoBehaviour {
    public UISprite m_HeroStand;
}
