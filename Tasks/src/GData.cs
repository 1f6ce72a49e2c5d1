using System.Collections.Generic;
using UnityEngine;
using FY.Tasks.Base;
using TELRELIN.Network.Protocols.GameClient.GameServer;

/// <summary>
/// 全域資料: the running tasks, the UI root, the managers and the player's data.
/// </summary>
public static class GData
{
    private static List<Task> m_Tasks = new List<Task>();

    public static GameMainObject gameMainObject;
    public static UIPanel m_MainPanel;
    public static DataLoadManager dataLoadManager = new DataLoadManager();
    public static SoundManager soundManager = new SoundManager();
    public static PlayerParams PlayerParams = new PlayerParams();
    public static DB_NotifyToken g_NotifyToken = new DB_NotifyToken();
    public static bool g_NeedUnload = false;

    public static void AddTask(Task task)
    {
        task.m_bReleased = false;
        m_Tasks.Add(task);
        // Stable order: tasks of one priority keep the order they were added in.
        List<Task> sorted = new List<Task>(m_Tasks);
        m_Tasks.Clear();
        foreach (Task t in sorted)
        {
            int i = m_Tasks.FindLastIndex(x => x.m_nPriority <= t.m_nPriority);
            m_Tasks.Insert(i + 1, t);
        }
        task.OnAddTask();
    }

    public static void ReleaseTask(Task task)
    {
        if (task == null || !m_Tasks.Remove(task))
            return;
        task.m_bReleased = true;
        task.OnRelease();
    }

    public static Task GetTask(TaskType type)
    {
        return m_Tasks.Find(x => x.m_Type == type);
    }

    /// <summary>
    /// Hands the message to the running task of that type at once; null when there is none.
    /// </summary>
    public static object PostMessage(TaskType type, int id, object param)
    {
        Task task = GetTask(type);
        if (task == null)
            return null;
        return task.HandleMessage(new Message(id, param));
    }

    public static void Update()
    {
        foreach (Task t in m_Tasks.ToArray())
            if (!t.m_bReleased)
                t.Update();
    }

    public static void LateUpdate()
    {
        foreach (Task t in m_Tasks.ToArray())
            if (!t.m_bReleased)
                t.LateUpdate();
    }

    public static GameMainObject.Country GetCountry()
    {
        return gameMainObject.m_Country;
    }

    public static GameMainObject.Channels GetChannels()
    {
        return gameMainObject.m_Channels;
    }

    public static string GetSting(uint id)
    {
        return FY.GameData._STRINGDATA_.GetString(id);
    }
}
