// Stand-in for the Unity engine: GameObject and Transform, a tree of plain objects.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_Active = true;
        internal bool m_Placeholder;
        internal bool m_Asset;
        private Transform m_Transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            m_Asset = asset;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!asset) Engine.s_Roots.Add(this);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_Active; } }
        public bool activeInHierarchy
        {
            get { return m_Active && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            m_Active = value;
            if (value && activeInHierarchy) Engine.AwakeTree(this);
        }

        public Collider collider { get { return GetComponent<Collider>(); } }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type t)
        {
            Component c = (Component)Activator.CreateInstance(t, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (m_Placeholder) Placeholder.FillFields(c, 0);
            if (!m_Asset && activeInHierarchy) Engine.Awake(c);
            return c;
        }

        public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }

        /// <summary>On a blank placeholder prefab the component asked for is added the first time.</summary>
        public Component GetComponent(Type t)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && t.IsInstanceOfType(c)) return c;
            // Unity's GetComponent never adds a component and gives null when none matches. Here,
            // on a placeholder prefab, any concrete component type asked for is added, filled and
            // returned.
            if (m_Placeholder && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract) return AddComponent(t);
            return null;
        }

        /// <summary>The components of that type the object holds (never adds one).</summary>
        public T[] GetComponents<T>() where T : class
        {
            List<T> list = new List<T>();
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && c is T) list.Add(c as T);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() where T : class
        {
            T found = Find<T>(this);
            if (found == null && m_Placeholder) return GetComponent<T>();
            return found;
        }

        private static T Find<T>(GameObject go) where T : class
        {
            if (!go.activeInHierarchy) return null;
            foreach (Component c in go.m_Components)
                if (!c.m_Destroyed && c is T) return c as T;
            for (int i = 0; i < go.transform.childCount; i++)
            {
                T t = Find<T>(go.transform.GetChild(i).gameObject);
                if (t != null) return t;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() where T : class
        {
            List<T> list = new List<T>();
            Collect(this, list);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, List<T> list) where T : class
        {
            // Unlike Unity's GetComponentsInChildren, whose default skips inactive objects, this
            // walk also takes components from inactive objects.
            foreach (Component c in go.m_Components)
                if (!c.m_Destroyed && c is T) list.Add(c as T);
            for (int i = 0; i < go.transform.childCount; i++) Collect(go.transform.GetChild(i).gameObject, list);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (Component c in m_Components.ToArray())
            {
                if (c.m_Destroyed || !(c is MonoBehaviour)) continue;
                MethodInfo m = Engine.FindMethod(c.GetType(), methodName);
                if (m == null) continue;
                received = true;
                ParameterInfo[] ps = m.GetParameters();
                object result = m.Invoke(c, ps.Length == 0 ? null : new object[] { value });
                if (result is System.Collections.IEnumerator) ((MonoBehaviour)c).StartCoroutine((System.Collections.IEnumerator)result);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
        }

        /// <summary>Finds an active object by name, or by a path of names joined with '/'.</summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject root in Engine.s_Roots.ToArray())
            {
                GameObject f = Engine.FindByPath(root, name);
                if (f != null) return f;
            }
            return null;
        }
    }

    public sealed class Transform : Component
    {
        private Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return m_Parent; }
            set
            {
                if (ReferenceEquals(m_Parent, value)) return;
                Vector3 world = position;
                bool wasActive = gameObject.activeInHierarchy;
                if (!ReferenceEquals(m_Parent, null)) m_Parent.m_Children.Remove(this);
                else Engine.s_Roots.Remove(gameObject);
                m_Parent = value;
                if (!ReferenceEquals(value, null)) value.m_Children.Add(this);
                else if (!gameObject.m_Asset) Engine.s_Roots.Add(gameObject);
                position = world;
                if (!wasActive && gameObject.activeInHierarchy && !gameObject.m_Asset) Engine.AwakeTree(gameObject);
            }
        }

        public Vector3 position
        {
            // World position here is only the sum of local positions up the parents. Unity also
            // applies each parent's rotation and scale, and this stub never uses localScale.
            get { return ReferenceEquals(m_Parent, null) ? localPosition : m_Parent.position + localPosition; }
            set { localPosition = ReferenceEquals(m_Parent, null) ? value : value - m_Parent.position; }
        }

        public int childCount { get { return m_Children.Count; } }
        public Transform GetChild(int index) { return m_Children[index]; }

        public void DetachChildren()
        {
            foreach (Transform t in m_Children.ToArray()) t.parent = null;
        }
    }
}
