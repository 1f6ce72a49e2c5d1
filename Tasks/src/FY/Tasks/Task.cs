/// <summary>
/// 每幀處理: what a task runs from its LateUpdate.
/// </summary>
public delegate void delegateMethod();

namespace FY.Tasks.Base
{
    public enum TaskType
    {
        NetworkTask,
        TitleTask,
        MainTask,
    }

    /// <summary>
    /// 任務訊息
    /// </summary>
    public class Message
    {
        public int ID;
        public object Param;

        public Message(int id, object param)
        {
            ID = id;
            Param = param;
        }
    }

    /// <summary>
    /// 任務: GData runs every added task each frame, lowest priority value first.
    /// </summary>
    public abstract class Task
    {
        public readonly TaskType m_Type;
        public readonly int m_nPriority;
        public bool m_bReleased;

        protected Task(TaskType type, int priority)
        {
            m_Type = type;
            m_nPriority = priority;
        }

        public virtual void OnAddTask() { }
        public virtual void OnRelease() { }
        public virtual void Update() { }
        public virtual void LateUpdate() { }
        public virtual object HandleMessage(Message msg) { return null; }
    }
}
