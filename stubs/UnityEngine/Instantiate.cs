// Stand-in for the Unity engine (UnityEngine): Object.Instantiate and the serialised state it copies.
// A clone of a GameObject (or of a component's GameObject) gets the same components and children,
// with the serialised fields copied (public or [SerializeField], of serialisable types; the stand-in's
// own engine components copy all their fields but the [NonSerialized] run-time ones); references into
// the cloned hierarchy point at the clone's objects; then Awake/OnEnable run as for a new object.
// Listeners added at run time to UnityEvents are not copied, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine.Events;

namespace UnityEngine
{
    public partial class Object
    {
        public static Object Instantiate(Object original) { return Serialised.Clone(original, null); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Serialised.Clone(original, Tuple.Create(position, rotation)); }
    }

    internal static class Serialised
    {
        /// <summary>
        /// Nested serialisable classes are copied only seven levels deep here, past which the clone
        /// shares the original's object; Unity's serialiser allows ten levels.
        /// </summary>
        const int MaxDepth = 7;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Type[] EngineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(GameObject) };

        internal static Object Clone(Object original, Tuple<Vector3, Quaternion> placement)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is Component oc ? oc.gameObject : original as GameObject;
            if (source == null) return CloneAsset(original);

            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
                CopyFields(pair.Key, pair.Value, map, 0);
            if (placement != null) { clone.transform.localPosition = placement.Item1; clone.transform.localRotation = placement.Item2; }
            if (clone.activeInHierarchy) clone.transform.BroadcastActive(true);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go._active = source._active;
            map[source] = go;
            if (source.transform.GetType() != typeof(Transform)) go.AddComponent(source.transform.GetType());
            CopyFields(source.transform, go.transform, map, 0);
            map[source.transform] = go.transform;
            foreach (Component c in source.Components.Where(c => !(c is Transform)))
            {
                Component copy = go.NewComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy)._enabled = b._enabled;
                go.Components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.Children)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static Object CloneAsset(Object original)
        {
            Object copy;
            if (original is Material m) copy = new Material(m);
            else if (original is ScriptableObject)
            {
                copy = ScriptableObject.CreateInstance(original.GetType());
                CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
            }
            else
            {
                copy = (Object)FormatterServices.GetUninitializedObject(original.GetType());
                CopyFields(original, copy, new Dictionary<Object, Object>(), 0, true);
            }
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static bool IsEngine(Type t) { return t.Namespace != null && t.Namespace.StartsWith("UnityEngine"); }

        /// <summary>Copies the serialised fields of <paramref name="from"/> into <paramref name="to"/> (every field for the stand-in's engine types).</summary>
        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth, bool allFields = false)
        {
            if (from is ISerializationCallbackReceiver before) before.OnBeforeSerialize();
            for (Type t = from.GetType(); t != null && t != typeof(object) && (allFields || !EngineBases.Contains(t)); t = t.BaseType)
            {
                bool engine = allFields || IsEngine(t);
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType) || (t == typeof(Transform) && f.FieldType != typeof(Vector3) && f.FieldType != typeof(Quaternion))) continue;
                    if (f.IsNotSerialized || (!engine && !IsSerialised(f))) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, depth, engine));
                }
            }
            if (to is ISerializationCallbackReceiver after) after.OnAfterDeserialize();
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth, bool engine)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) { Object mapped; return map.TryGetValue(o, out mapped) ? mapped : o; }
            if (v is UnityEventBase) return Activator.CreateInstance(v.GetType());
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth, engine), i);
                return copy;
            }
            Type t = v.GetType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) copy.Add(CopyValue(e, map, depth, engine));
                return copy;
            }
            if (v is IDictionary && engine) return Activator.CreateInstance(t, v);
            // A serialisable struct of a game type is returned as it stands, so Object references
            // inside it still point into the original hierarchy, unlike Unity, which remaps them
            // to the clone.
            if (t.IsValueType || engine || depth >= MaxDepth || !t.IsDefined(typeof(SerializableAttribute), false)) return v;
            object obj = FormatterServices.GetUninitializedObject(t);
            CopyFields(v, obj, map, depth + 1);
            return obj;
        }

        static bool IsSerialised(FieldInfo f)
        {
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly && IsSerialisable(f.FieldType);
        }

        static bool IsSerialisable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Arrays or lists whose elements are themselves arrays or lists count as serialisable
            // here and are copied, unlike Unity, which does not serialise nested collections.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerialisable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerialisable(t.GetGenericArguments()[0]);
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && IsEngine(t));
        }

        /// <summary>Like the Unity serialiser, gives a new component's null serialised fields their empty values
        /// (strings, arrays, lists, serialisable classes; no cycles).</summary>
        internal static void FillDefaults(object target) { FillDefaults(target, new List<Type>()); }
        static void FillDefaults(object target, List<Type> chain)
        {
            if (chain.Count >= MaxDepth) return;
            chain.Add(target.GetType());
            for (Type t = target.GetType(); t != null && t != typeof(object) && !EngineBases.Contains(t) && !IsEngine(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields).Where(f => IsSerialised(f) && f.GetValue(target) == null))
                {
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(target, "");
                    else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (typeof(Object).IsAssignableFrom(ft) || chain.Contains(ft)) continue;
                    else if (ft.IsClass && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        object v = Activator.CreateInstance(ft);
                        f.SetValue(target, v);
                        if (!(v is IList)) FillDefaults(v, chain);
                    }
                }
            chain.RemoveAt(chain.Count - 1);
        }
    }
}
