// Engine stand-in (not Unity itself): UnityEngine.Object, which compares equal to null once destroyed,
// Instantiate / Destroy / FindObjectOfType, and ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string m_Name = "";
        internal bool destroyed;

        public string name
        {
            get => this is Component c ? c.gameObject.name : m_Name;
            set { if (this is Component c) c.gameObject.name = value; else m_Name = value; }
        }

        private static bool Dead(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object x, Object y) => Dead(x) ? Dead(y) : ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Destroyed at the end of the frame, like the engine.</summary>
        public static void Destroy(Object obj)
        {
            if (obj && !Engine.doomed.Contains(obj)) Engine.doomed.Add(obj);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var g in Engine.objects)
                if (g.activeInHierarchy && g.GetComponent<T>() is T t) return t;
            return null;
        }

        /// <summary>Clones the whole hierarchy of the original's GameObject under parent (local values kept).</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var src = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var root = Build(src, null, map);
            foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            root.transform.SetParent(parent, false);
            root.SetActive(src.activeSelf);
            return (T)map[original];
        }

        private static GameObject Build(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(parent == null ? src.name + "(Clone)" : src.name) { tag = src.tag };
            g.activeSelf = false;
            g.transform.SetParent(parent, false);
            g.transform.localPosition = src.transform.localPosition;
            g.transform.localRotation = src.transform.localRotation;
            g.transform.localScale = src.transform.localScale;
            map[src] = g;
            map[src.transform] = g.transform;
            foreach (var c in src.components)
                if (!(c is Transform)) map[c] = g.Attach(c.GetType());
            foreach (var child in src.transform.children)
                Build(child.gameObject, g.transform, map);
            if (parent != null) g.activeSelf = src.activeSelf;
            return g;
        }

        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            // A null field whose type is a serializable class stays null in the clone here.
            // Unity's serializer gives such a field a fresh default instance; null strings become
            // empty, as in Unity.
            for (var t = src.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Storable(f.FieldType))
                        f.SetValue(dst, Copy(f.GetValue(src), map) ?? (f.FieldType == typeof(string) ? "" : null));
        }

        /// <summary>
        /// An array or list whose elements are themselves arrays or lists passes this check and is
        /// copied here. Unity's serializer skips such nested collections.
        /// </summary>
        private static bool Storable(Type t) =>
            t.IsArray ? Storable(t.GetElementType())
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? Storable(t.GetGenericArguments()[0])
            : t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
              || t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;

        private static object Copy(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case string _: return v;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(Copy(a.GetValue(i), map), i);
                    return array;
                case IList l:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) list.Add(Copy(x, map));
                    return list;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || t.IsValueType && t.Assembly == typeof(Object).Assembly) return v;
            (v as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            var n = Activator.CreateInstance(t, true);
            CopyFields(v, n, map);
            (n as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return n;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// This only constructs the object. Unity's CreateInstance also calls the new object's
        /// Awake and OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
