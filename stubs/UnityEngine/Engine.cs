// Stand-in for the Unity engine: the frame loop that a player runs (Awake, Start, Update,
// coroutines, LateUpdate, deferred Destroy), MonoBehaviour, and the blank placeholder prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs its own frame loop for MonoBehaviour scripts. Frame calls Start once for each
    /// behaviour, then Update, then steps the coroutines, then calls LateUpdate, and last empties
    /// the destroy queue. Clone and the Placeholder helpers build object trees and wake them with
    /// Awake.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;

        /// <summary>
        /// This stub starts the routine even when the GameObject is inactive, whereas Unity refuses
        /// and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine co = new Coroutine(this, routine);
            Engine.s_Coroutines.Add(co);
            co.Step();
            return co;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = Engine.FindMethod(GetType(), methodName);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        private IEnumerator m_Routine;
        private float m_WaitUntil;
        private Coroutine m_WaitFor;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Routine = routine; }

        internal void Step()
        {
            if (m_Done) return;
            // Only a null owner ends the routine, so steps go on while the owner's GameObject is
            // inactive, whereas Unity stops all of an object's coroutines when the GameObject is
            // deactivated.
            if (m_Owner == null) { m_Done = true; return; }
            if (Time.time < m_WaitUntil) return;
            if (m_WaitFor != null && !m_WaitFor.m_Done) return;
            m_WaitFor = null;
            if (!m_Routine.MoveNext()) { m_Done = true; return; }
            object y = m_Routine.Current;
            // WaitForEndOfFrame gets no case of its own, so it waits like any other value until
            // the next frame's step after Update, whereas Unity resumes it at the end of the same
            // frame, after rendering.
            if (y is WaitForSeconds) m_WaitUntil = Time.time + ((WaitForSeconds)y).m_Seconds;
            else if (y is Coroutine) m_WaitFor = (Coroutine)y;
            else if (y is IEnumerator) m_WaitFor = m_Owner.StartCoroutine((IEnumerator)y);
        }
    }

    /// <summary>
    /// The player loop. A host calls Frame() once a frame; everything the scripts see of time,
    /// input and object lifetime follows from it.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> s_Roots = new List<GameObject>();
        internal static readonly List<Object> s_DestroyQueue = new List<Object>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();

        /// <summary>The scene's root objects, in creation order.</summary>
        public static GameObject[] Roots { get { return s_Roots.ToArray(); } }

        /// <summary>Empties the scene (for a fresh start in the same process).</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_Roots.ToArray()) DestroyNow(go);
            s_Roots.Clear();
            s_DestroyQueue.Clear();
            s_Coroutines.Clear();
        }

        /// <summary>
        /// This loop never calls FixedUpdate, whereas Unity calls it on fixed-time steps before
        /// Update.
        /// </summary>
        public static void Frame()
        {
            Time.BeginFrame();
            List<MonoBehaviour> all = new List<MonoBehaviour>();
            foreach (GameObject root in s_Roots.ToArray()) CollectActive(root, all);
            foreach (MonoBehaviour b in all)
                if (b.enabled && !b.m_Destroyed && !b.m_Started && b.gameObject.activeInHierarchy)
                {
                    b.m_Started = true;
                    Call(b, "Start");
                }
            foreach (MonoBehaviour b in all)
                if (b.enabled && !b.m_Destroyed && b.m_Started && b.gameObject.activeInHierarchy) Call(b, "Update");
            foreach (Coroutine co in s_Coroutines.ToArray()) co.Step();
            s_Coroutines.RemoveAll(c => c.m_Done);
            foreach (MonoBehaviour b in all)
                if (b.enabled && !b.m_Destroyed && b.m_Started && b.gameObject.activeInHierarchy) Call(b, "LateUpdate");
            while (s_DestroyQueue.Count > 0)
            {
                Object[] queue = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (Object o in queue) DestroyNow(o);
            }
            Input.EndFrame();
        }

        private static void CollectActive(GameObject go, List<MonoBehaviour> list)
        {
            if (go.m_Destroyed || !go.m_Active) return;
            foreach (Component c in go.m_Components) if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
            foreach (Transform t in go.transform.m_Children.ToArray()) CollectActive(t.gameObject, list);
        }

        internal static void Awake(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b == null || b.m_Awoken) return;
            b.m_Awoken = true;
            Call(b, "Awake");
        }

        internal static void AwakeTree(GameObject go)
        {
            if (!go.m_Active || go.m_Asset) return;
            foreach (Component c in go.m_Components.ToArray()) Awake(c);
            foreach (Transform t in go.transform.m_Children.ToArray()) AwakeTree(t.gameObject);
        }

        internal static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.m_Destroyed) return;
            GameObject go = o as GameObject;
            if (go != null)
            {
                foreach (Transform t in go.transform.m_Children.ToArray()) DestroyNow(t.gameObject);
                foreach (Component c in go.m_Components.ToArray()) if (!(c is Transform)) DestroyNow(c);
                go.m_Destroyed = true;
                go.transform.m_Destroyed = true;
                Transform p = go.transform.parent;
                if (!ReferenceEquals(p, null)) p.m_Children.Remove(go.transform);
                s_Roots.Remove(go);
                return;
            }
            Component comp = o as Component;
            if (comp is Transform) { DestroyNow(comp.gameObject); return; }
            if (comp != null)
            {
                if (comp is MonoBehaviour && ((MonoBehaviour)comp).m_Awoken) Call((MonoBehaviour)comp, "OnDestroy");
                comp.m_Destroyed = true;
                comp.m_GameObject.m_Components.Remove(comp);
                return;
            }
            o.m_Destroyed = true;
        }

        private static void Call(MonoBehaviour b, string name)
        {
            MethodInfo m = FindMethod(b.GetType(), name);
            if (m == null || m.GetParameters().Length != 0) return;
            try
            {
                object r = m.Invoke(b, null);
                // Any message that returns IEnumerator is started as a coroutine here, including
                // Update and LateUpdate, whereas Unity runs Start as a coroutine but reports an
                // error for an Update that returns IEnumerator.
                if (r is IEnumerator) b.StartCoroutine((IEnumerator)r);
            }
            catch (TargetInvocationException e)
            {
                // As the engine does: the script's exception is logged and the frame goes on.
                Debug.LogError(e.InnerException);
            }
        }

        /// <summary>An instance method of the type or its bases, public or not, as the engine finds messages.</summary>
        internal static MethodInfo FindMethod(Type t, string name)
        {
            string key = t.FullName + "::" + name;
            MethodInfo found;
            if (s_Methods.TryGetValue(key, out found)) return found;
            for (Type k = t; k != null && found == null; k = k.BaseType)
                foreach (MethodInfo m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1 && (found == null || m.GetParameters().Length > found.GetParameters().Length))
                        found = m;
            s_Methods[key] = found;
            return found;
        }

        /// <summary>
        /// A '/'-separated path of names, matched against the tail of each object's path; "#N" after
        /// a name picks the Nth object of that name among its siblings.
        /// </summary>
        public static GameObject FindByPath(GameObject root, string path)
        {
            foreach (GameObject go in Walk(root))
                if (PathMatches(go, path.Split('/'))) return go;
            return null;
        }

        public static IEnumerable<GameObject> Walk(GameObject go)
        {
            if (go.m_Destroyed || !go.m_Active) yield break;
            yield return go;
            foreach (Transform t in go.transform.m_Children.ToArray())
                foreach (GameObject c in Walk(t.gameObject)) yield return c;
        }

        /// <summary>The object's name with "#N" where siblings share it.</summary>
        public static string PathName(GameObject go)
        {
            Transform p = go.transform.parent;
            if (ReferenceEquals(p, null)) return go.name;
            int index = 0, count = 0;
            foreach (Transform t in p.m_Children)
            {
                if (t.name != go.name) continue;
                if (ReferenceEquals(t, go.transform)) index = count;
                count++;
            }
            return count > 1 ? go.name + "#" + index : go.name;
        }

        private static bool PathMatches(GameObject go, string[] parts)
        {
            Transform t = go.transform;
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (ReferenceEquals(t, null)) return false;
                string part = parts[i];
                string pathName = PathName(t.gameObject);
                if (part != t.name && part != pathName && !(pathName == t.name && part == t.name + "#0")) return false;
                t = t.parent;
            }
            return true;
        }

        /// <summary>
        /// A deep copy of the tree; references held by the copied components that point into the
        /// copied tree are pointed at the copies.
        /// </summary>
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneTree(original, map);
            foreach (Object o in map.Values)
            {
                Component c = o as Component;
                if (c == null || c is Transform) continue;
                for (Type k = c.GetType(); k != typeof(Component); k = k.BaseType)
                    foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object v = f.GetValue(c);
                        Object mapped;
                        if (v is Object && map.TryGetValue((Object)v, out mapped)) f.SetValue(c, mapped);
                        else if (v is Array && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
                        {
                            Array a = (Array)((Array)v).Clone();
                            for (int i = 0; i < a.Length; i++)
                            {
                                Object e = a.GetValue(i) as Object;
                                if (!ReferenceEquals(e, null) && map.TryGetValue(e, out mapped)) a.SetValue(mapped, i);
                            }
                            f.SetValue(c, a);
                        }
                    }
            }
            if (!ReferenceEquals(parent, null)) copy.transform.parent = parent;
            else MakeSceneObject(copy);
            AwakeTree(copy);
            return copy;
        }

        private static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(original.name, true);
            copy.m_Active = original.m_Active;
            copy.m_Placeholder = original.m_Placeholder;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localScale = original.transform.localScale;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component c in original.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                // The memberwise copy carries every field, private and non-serialized ones too,
                // and it shares any List or non-Object array with the original; Unity's
                // Instantiate copies only serialized fields and gives the copy its own lists.
                Component cc = (Component)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, null);
                cc.m_GameObject = copy;
                if (cc is MonoBehaviour) { ((MonoBehaviour)cc).m_Awoken = false; ((MonoBehaviour)cc).m_Started = false; }
                copy.m_Components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform t in original.transform.m_Children)
            {
                GameObject child = CloneTree(t.gameObject, map);
                child.transform.parent = copy.transform;
                child.transform.localPosition = t.localPosition;
            }
            copy.m_Asset = false;
            return copy;
        }

        internal static void MakeSceneObject(GameObject go)
        {
            go.m_Asset = false;
            if (ReferenceEquals(go.transform.parent, null) && !s_Roots.Contains(go)) s_Roots.Add(go);
        }
    }

    /// <summary>
    /// Blank placeholder prefabs. Engine scenes are not part of this code: a prefab is an object
    /// named after it that holds whatever component its loader asks for, with a blank child for each
    /// public scene-type field of that component.
    /// </summary>
    internal static class Placeholder
    {
        internal const int ARRAY_COUNT = 5;

        internal static void FillFields(Component c, int depth)
        {
            if (depth > 3) return;
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.IsNotSerialized || f.IsInitOnly) continue;
                Type t = f.FieldType;
                if (t.IsArray && IsSceneType(t.GetElementType()))
                {
                    if (f.GetValue(c) != null) continue;
                    Array a = Array.CreateInstance(t.GetElementType(), ARRAY_COUNT);
                    for (int i = 0; i < ARRAY_COUNT; i++) a.SetValue(MakeChild(c, f.Name, t.GetElementType(), depth), i);
                    f.SetValue(c, a);
                }
                else if (IsSceneType(t) && ReferenceEquals(f.GetValue(c), null))
                    f.SetValue(c, MakeChild(c, f.Name, t, depth));
            }
        }

        private static bool IsSceneType(Type t)
        {
            if (t == typeof(GameObject) || t == typeof(Transform)) return true;
            if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract) return false;
            // A window that the code creates itself (a static Create) stays empty, as in a prefab.
            return t.GetMethod("Create", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy) == null;
        }

        private static Object MakeChild(Component owner, string name, Type t, int depth)
        {
            GameObject child = new GameObject(name, true);
            child.m_Placeholder = true;
            child.transform.parent = owner.transform;
            child.m_Asset = owner.gameObject.m_Asset;
            if (t == typeof(GameObject)) return child;
            if (t == typeof(Transform)) return child.transform;
            Component c = (Component)Activator.CreateInstance(t, true);
            c.m_GameObject = child;
            child.m_Components.Add(c);
            FillFields(c, depth + 1);
            if (!child.m_Asset && child.activeInHierarchy) Engine.Awake(c);
            return c;
        }
    }
}
