// Stand-in for Unity's UnityEngine.Object: identity, names, destroyed-equals-null, Destroy (end of frame),
// DestroyImmediate, Instantiate (hierarchy copy with references re-pointed at the copies), DontDestroyOnLoad
// and FindObjectOfType over the live, active objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        internal static readonly List<(Object obj, float at)> pendingDestroys = new List<(Object, float)>();

        int id = ++lastId;
        string objectName = "";
        internal bool destroyed;
        internal bool dying;

        public virtual string name { get => objectName; set => objectName = value; }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        protected internal virtual Object CloneObject() => (Object)MemberwiseClone();

        internal static bool Alive(Object o) => !(o is null) && !o.destroyed;

        static bool Same(Object a, Object b)
        {
            if (a is null && b is null) return true;
            if (b is null) return a.destroyed;
            if (a is null) return b.destroyed;
            return a.id == b.id;
        }

        public static bool operator ==(Object a, Object b) => Same(a, b);
        public static bool operator !=(Object a, Object b) => !Same(a, b);
        public static implicit operator bool(Object o) => Alive(o);

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return Same(this, other as Object);
        }

        public override int GetHashCode() => id;

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj) || obj.dying) return;
            pendingDestroys.Add((obj, Time.time + t));
        }

        public static void DestroyObject(Object obj) => Destroy(obj, 0f);

        public static void DestroyImmediate(Object obj) => DestroyNow(obj);

        internal static void DestroyNow(Object obj)
        {
            if (!Alive(obj) || obj.dying) return;
            if (obj is GameObject g) World.DestroyGameObject(g);
            else if (obj is Transform tr)
                Debug.LogError("Can't destroy Transform component of '" + tr.gameObject.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead. Destroying the transform component is not allowed.");
            else if (obj is Component c) World.DestroyComponent(c);
            else obj.destroyed = true;
        }

        internal static void DestroyDue()
        {
            if (pendingDestroys.Count == 0) return;
            var due = pendingDestroys.FindAll(p => p.at <= Time.time);
            pendingDestroys.RemoveAll(p => p.at <= Time.time);
            foreach (var p in due) DestroyNow(p.obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target as GameObject ?? (target as Component)?.gameObject;
            if (g is null) return;
            g.transform.Root.gameObject.keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type)
        {
            foreach (var o in Live(type)) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in Live(typeof(T))) list.Add((T)o);
            return list.ToArray();
        }

        static IEnumerable<Object> Live(Type type)
        {
            foreach (var g in World.all.ToArray())
            {
                if (!Alive(g) || !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.components.ToArray())
                    if (Alive(c) && type.IsInstanceOfType(c)) yield return c;
            }
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null);

        static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3 pos, Quaternion rot)? place)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                var copy = original.CloneObject();
                copy.id = ++lastId;
                copy.destroyed = copy.dying = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = null;
            PlayerLoop.Build(() =>
            {
                root = CopyTree(source, map);
                root.name = source.name + "(Clone)";
                foreach (var pair in map)
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
                Transform from = source.transform, to = root.transform;
                if (place.HasValue)
                {
                    to.position = place.Value.pos;
                    to.rotation = place.Value.rot;
                }
                else if (parent is null || worldPositionStays)
                {
                    to.position = from.position;
                    to.rotation = from.rotation;
                }
                if (!(parent is null)) to.SetParent(parent, worldPositionStays);
            });
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : null);
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.SetActive(src.activeSelf);
            dst.transform.CopyLocal(src.transform);
            map[src] = dst;
            map[src.transform] = dst.transform;
            foreach (var c in src.components)
                if (!(c is Transform) && Alive(c)) map[c] = dst.AddComponent(c.GetType());
            foreach (var child in src.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(dst.transform, false);
            return dst;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(flags))
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
            if (src is Behaviour b) ((Behaviour)dst).isEnabled = b.isEnabled;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var copy) ? copy : o;
                case Array a:
                    var arr = (Array)a.Clone();
                    if (!a.GetType().GetElementType().IsValueType)
                        for (int i = 0; i < arr.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                    return arr;
            }
            var type = v.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly && depth < 7
                && !typeof(Delegate).IsAssignableFrom(type))
            {
                var clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(clone, CopyValue(f.GetValue(v), map, depth + 1));
                return clone;
            }
            return v;
        }
    }
}
