using UnityEngine;

/// <summary>
/// 資源載入
/// </summary>
public class DataLoadManager
{
    /// <summary>
    /// A prefab from Resources, instantiated into the scene.
    /// </summary>
    public GameObject LoadObject(string pName, string pPath)
    {
        Object prefab = Resources.Load(pPath + pName);
        if (prefab == null)
            return null;
        GameObject obj = (GameObject)Object.Instantiate(prefab);
        obj.name = pName;
        return obj;
    }
}

/// <summary>
/// 音效: no audio device here, each sound is a line in the log.
/// </summary>
public class SoundManager
{
    public void PlaySound(string pName, string pPath = "ResDATA/SOUND", bool bLoop = false)
    {
        Debug.Log("[sound] " + pPath + "/" + pName);
    }

    public void PlayBgm(string pName, string pPath = "ResDATA/BGM", bool bLoop = true)
    {
        Debug.Log("[bgm] " + pPath + "/" + pName);
    }
}
