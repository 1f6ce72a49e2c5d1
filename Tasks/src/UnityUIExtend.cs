using UnityEngine;

/// <summary>
/// UISprite 延伸: icons are placeholder art here; setting one sets the atlas and sprite name, and a
/// load callback gets its parameter once the icon is "loaded".
/// </summary>
public static class UnityUIExtend
{
    public static void SetIconEx(this UISprite sprite, string pSprite, string pAtlas, string pPath, bool bPixelPerfect = false)
    {
        GameObject atlas = Resources.Load(pPath + pAtlas) as GameObject;
        sprite.atlas = atlas == null ? null : atlas.GetComponent<UIAtlas>();
        sprite.spriteName = pSprite;
        if (bPixelPerfect)
            sprite.MakePixelPerfect();
    }

    public static void LoadAndSetIconEx(this UISprite sprite, string pSprite, string pAtlas, string pPath, bool bPixelPerfect = false, bool bResetScale = false)
    {
        LoadAndSetIconEx(sprite, pSprite, pAtlas, pPath, null, null, bPixelPerfect, bResetScale);
    }

    public static void LoadAndSetIconEx(this UISprite sprite, string pSprite, string pAtlas, string pPath, WWWResLoader.LoadResBack callback, object param, bool bPixelPerfect, bool bResetScale)
    {
        SetIconEx(sprite, pSprite, pAtlas, pPath, bPixelPerfect);
        if (bResetScale)
            sprite.transform.localScale = Vector3.one;
        if (callback != null)
            callback(param);
    }
}

/// <summary>
/// 網路資源: files fetched from the front-start address (here the game's own Resources folder,
/// unless the settings name another).
/// </summary>
public class WWWResLoader
{
    public delegate void LoadResBack(object param);

    public static string WWW_FRONTSTART_URL = "file://" + Application.dataPath + "/Resources/";
    public static WWW m_Agreement;

    public static void LoadAgreement()
    {
        m_Agreement = new WWW(WWW_FRONTSTART_URL + "agreement.txt");
    }
}
