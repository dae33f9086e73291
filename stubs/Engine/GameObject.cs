// Stand-in for Unity's GameObject, Component and Behaviour: the live object list, activation (Awake/OnEnable/
// OnDisable through the subtree), components, tags and layers, Find, SendMessage, and the reflection-based
// message calls (public or private methods, looked up once per type).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        bool active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            World.all.Add(this);
            bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transform = rect ? new RectTransform() : new Transform();
            transform.go = this;
            this.components.Add(transform);
            if (components != null)
                foreach (var t in components)
                    if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get; private set; }
        /// <summary>
        /// Any string is stored as the tag here, unlike Unity, whose tag setter throws for a tag
        /// not defined in the Tag Manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored here; Unity accepts only layers 0 to 31 and logs an error for others.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => active;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; !(t is null); t = t.parentT)
                    if (!t.go.active) return false;
                return true;
            }
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) World.ActivityChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform))
            {
                if (transform is RectTransform) return transform;
                var old = transform;
                var rt = new RectTransform { go = this };
                rt.TakeOver(old);
                components[components.IndexOf(old)] = rt;
                transform = rt;
                old.destroyed = true;
                return rt;
            }
            if (typeof(Transform).IsAssignableFrom(componentType)) return null;
            Component c;
            World.adding = this;
            // RequireComponent attributes are not read here, so required components are not added
            // as Unity adds them. DisallowMultipleComponent does not stop a second copy either,
            // which Unity refuses.
            try { c = (Component)Activator.CreateInstance(componentType, true); }
            finally { World.adding = null; }
            c.go = this;
            components.Add(c);
            if (activeInHierarchy) World.Wake(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (Alive(c) && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (var c in components)
                if (Alive(c))
                    for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                        if (t.Name == type || t.FullName == type) return c;
            return null;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, typeof(T), includeInactive, list, true);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, typeof(T), includeInactive, list, false);
            return list.ToArray();
        }

        static bool Collect<T>(GameObject g, Type type, bool includeInactive, List<T> list, bool first)
        {
            if (!includeInactive && !g.activeInHierarchy) return false;
            foreach (var c in g.components)
                if (Alive(c) && type.IsInstanceOfType(c))
                {
                    list.Add((T)(object)c);
                    if (first) return true;
                }
            foreach (var child in g.transform.children)
                if (Collect(child.go, type, includeInactive, list, first)) return true;
            return false;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null);

        public void SendMessage(string methodName, object value)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (var c in components.ToArray())
            {
                if (c is Transform || !Alive(c)) continue;
                var m = Messages.ForValue(c.GetType(), methodName, value);
                if (m == null) continue;
                received = true;
                Messages.Call(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            string[] path = name.Trim('/').Split('/');
            foreach (var g in World.all)
            {
                if (!Alive(g) || !g.activeInHierarchy || g.name != path[path.Length - 1]) continue;
                var t = g.transform;
                int i = path.Length - 2;
                for (; i >= 0; i--)
                {
                    t = t.parentT;
                    if (t is null || t.go.name != path[i]) break;
                }
                if (i < 0 && (!name.StartsWith("/") || t.parentT is null)) return g;
            }
            return null;
        }

        /// <summary>
        /// A tag nobody uses just gives an empty array here, while Unity throws for a tag not
        /// defined in the Tag Manager.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            World.all.FindAll(g => Alive(g) && g.activeInHierarchy && g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, started, onEnableSent;

        public Component() { go = World.adding; }

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }

        public bool CompareTag(string tag) => go.tag == tag;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public void SendMessage(string methodName) => go.SendMessage(methodName);
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (go is null || dying || destroyed || !go.activeInHierarchy) return;
                if (value) World.Wake(this);
                else World.Sleep(this);
            }
        }
    }

    // The live objects, their activation and destruction.
    internal static class World
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal static GameObject adding;
        static int building;
        static readonly List<Component> toWake = new List<Component>();

        internal static bool Enabled(Component c) => !(c is Behaviour b) || b.isEnabled;

        internal static void BeginBuild() => building++;

        internal static void EndBuild()
        {
            if (--building > 0) return;
            var list = toWake.ToArray();
            toWake.Clear();
            foreach (var c in list)
                if (Object.Alive(c) && c.go.activeInHierarchy) Wake(c);
        }

        internal static void ResetBuild()
        {
            building = 0;
            toWake.Clear();
        }

        internal static void Wake(Component c)
        {
            if (c is Transform) return;
            if (building > 0)
            {
                if (!toWake.Contains(c)) toWake.Add(c);
                return;
            }
            var m = Messages.Of(c.GetType());
            if (!c.awoken)
            {
                c.awoken = true;
                Messages.Call(c, m.Awake);
                if (!Object.Alive(c) || c.dying || !c.go.activeInHierarchy) return;
            }
            if (Enabled(c) && !c.onEnableSent)
            {
                c.onEnableSent = true;
                Messages.Call(c, m.OnEnable);
            }
        }

        internal static void Sleep(Component c)
        {
            if (!c.onEnableSent) return;
            c.onEnableSent = false;
            Messages.Call(c, Messages.Of(c.GetType()).OnDisable);
        }

        // g and its descendants; with activeOnly, without the subtrees of inactive children.
        static void Subtree(GameObject g, List<GameObject> list, bool activeOnly)
        {
            list.Add(g);
            foreach (var child in g.transform.children)
                if (!activeOnly || child.go.activeSelf) Subtree(child.go, list, activeOnly);
        }

        internal static void ActivityChanged(GameObject g, bool nowActive)
        {
            var list = new List<GameObject>();
            Subtree(g, list, true);
            foreach (var o in list)
                foreach (var c in o.components.ToArray())
                {
                    if (!Object.Alive(c) || c.dying) continue;
                    if (nowActive)
                    {
                        if (o.activeInHierarchy) Wake(c);
                    }
                    else
                    {
                        Sleep(c);
                        if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                    }
                }
        }

        internal static void DestroyGameObject(GameObject g)
        {
            var list = new List<GameObject>();
            Subtree(g, list, false);
            foreach (var o in list) o.dying = true;
            foreach (var o in list)
                foreach (var c in o.components.ToArray())
                {
                    c.dying = true;
                    Sleep(c);
                }
            foreach (var o in list)
                foreach (var c in o.components.ToArray())
                    Ended(c);
            foreach (var o in list)
            {
                foreach (var c in o.components) c.destroyed = true;
                o.destroyed = true;
                all.Remove(o);
            }
            g.transform.parentT?.children.Remove(g.transform);
            g.transform.parentT = null;
        }

        internal static void DestroyComponent(Component c)
        {
            c.dying = true;
            Sleep(c);
            Ended(c);
            c.go.components.Remove(c);
            c.destroyed = true;
        }

        static void Ended(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                mb.CancelInvoke();
            }
            if (c.awoken) Messages.Call(c, Messages.Of(c.GetType()).OnDestroy);
        }

        internal static void Send(string message, object arg)
        {
            foreach (var g in all.ToArray())
            {
                if (!Object.Alive(g) || !g.activeInHierarchy) continue;
                foreach (var c in g.components.ToArray())
                {
                    if (c is Transform || !Object.Alive(c)) continue;
                    var m = Messages.Find(c.GetType(), message, arg == null ? 0 : 1);
                    if (m != null) Messages.Call(c, m, arg == null ? null : new[] { arg });
                }
            }
        }
    }

    // Message methods found by name on the class or its base classes, public or private, cached per type.
    internal static class Messages
    {
        internal sealed class Set
        {
            internal MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy;
        }

        static readonly Dictionary<Type, Set> sets = new Dictionary<Type, Set>();
        static readonly Dictionary<(Type, string, int), MethodInfo> found = new Dictionary<(Type, string, int), MethodInfo>();

        internal static Set Of(Type type)
        {
            if (sets.TryGetValue(type, out var s)) return s;
            s = new Set
            {
                Awake = Find(type, "Awake", 0), OnEnable = Find(type, "OnEnable", 0), Start = Find(type, "Start", 0),
                Update = Find(type, "Update", 0), LateUpdate = Find(type, "LateUpdate", 0), OnGUI = Find(type, "OnGUI", 0),
                OnDisable = Find(type, "OnDisable", 0), OnDestroy = Find(type, "OnDestroy", 0)
            };
            sets[type] = s;
            return s;
        }

        // parameterCount -1: any count.
        internal static MethodInfo Find(Type type, string name, int parameterCount)
        {
            var key = (type, name, parameterCount);
            if (found.TryGetValue(key, out var m)) return m;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; m == null && t != null && t != typeof(Component); t = t.BaseType)
                foreach (var candidate in t.GetMethods(flags))
                    if (candidate.Name == name && !candidate.IsGenericMethodDefinition
                        && (parameterCount < 0 || candidate.GetParameters().Length == parameterCount))
                    {
                        m = candidate;
                        break;
                    }
            found[key] = m;
            return m;
        }

        // The method SendMessage or StartCoroutine(name, value) calls: one taking the value, else one without parameters.
        internal static MethodInfo ForValue(Type type, string name, object value)
        {
            var one = Find(type, name, 1);
            if (one != null && (value == null ? !one.GetParameters()[0].ParameterType.IsValueType
                                              : one.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                return one;
            return Find(type, name, 0) ?? one;
        }

        internal static object Call(Component c, MethodInfo m, object[] args = null)
        {
            if (m == null) return null;
            try
            {
                return m.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.ToString());
                return null;
            }
            catch (ArgumentException e)
            {
                Debug.LogError("Failed to call function " + m.Name + " of class " + c.GetType().Name + ": " + e.Message);
                return null;
            }
        }
    }
}
