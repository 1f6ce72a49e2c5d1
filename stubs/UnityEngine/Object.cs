// Stand-in for the Unity engine (UnityEngine.dll): plain objects with no drawing, physics or audio.
// It keeps the members the game's scripts call, the destroyed-object null rule, the frame loop in
// Engine.cs and the blank placeholder prefabs of Resources.Load.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_Destroyed;
        private string m_Name = string.Empty;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.m_Destroyed;
            bool bNull = ReferenceEquals(b, null) || b.m_Destroyed;
            if (aNull || bNull) return aNull == bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && m_Destroyed); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        /// <summary>Destroyed at the end of the frame, as the engine does.</summary>
        public static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null)) Engine.s_DestroyQueue.Add(obj);
        }
        /// <summary>
        /// The delay t is ignored: the object joins the same end-of-frame queue as Destroy(obj),
        /// while Unity waits t seconds.
        /// </summary>
        public static void Destroy(Object obj, float t) { Destroy(obj); }
        public static void DestroyObject(Object obj) { Destroy(obj); }
        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

        public static Object Instantiate(Object original)
        {
            GameObject go = original as GameObject;
            if (go == null && original is Component) go = ((Component)original).gameObject;
            GameObject copy = Engine.Clone(go, null);
            if (original is Component) return copy.GetComponent(original.GetType());
            return copy;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
        public Collider collider { get { return m_GameObject.collider; } }
        public T GetComponent<T>() where T : class { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(Type t) { return m_GameObject.GetComponent(t); }
        public T GetComponentInChildren<T>() where T : class { return m_GameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() where T : class { return m_GameObject.GetComponentsInChildren<T>(); }
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            m_GameObject.SendMessage(methodName, value, options);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Collider : Behaviour { }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class TextAsset : Object
    {
        public string text;
    }
}
