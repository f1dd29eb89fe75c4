// Stand-in for the Unity engine (UnityEngine): objects, GameObjects, components and the Transform
// tree (positions, Z rotations and scales), with the MonoBehaviour lifecycle driven one frame at a time
// by EngineLoop.Tick. No rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { HideAndDontSave = 61 }

    public partial class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object other ? this == other : (o == null && destroyed); }
        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// GetInstanceID is the object's runtime hash code in this stub, which need not be unique;
        /// Unity gives each live object a distinct ID.
        /// </summary>
        public int GetInstanceID() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object o) { Destroy(o, 0f); }
        public static void Destroy(Object o, float delay)
        {
            if (ReferenceEquals(o, null)) return;
            if (delay > 0f) { EngineLoop.Later(delay, () => Destroy(o)); return; }
            // A zero delay destroys at once in this stub, and a Transform is removed like any
            // other component; Unity delays destruction until after the current Update loop and
            // refuses to destroy a Transform.
            if (o is GameObject go) go.DestroyNow();
            else if (o is Component c) c.gameObject.RemoveComponent(c);
            else if (o is ScriptableObject so && !so.destroyed) { so.Message("OnDisable"); so.Message("OnDestroy"); so.destroyed = true; }
            else o.destroyed = true;
        }
        public static void DestroyImmediate(Object o) { Destroy(o); }
        /// <summary>Keeps the object's root GameObject through Single scene loads.</summary>
        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o is Component c ? c.gameObject : o as GameObject;
            if (go != null) go.transform.root.gameObject.keptOnLoad = true;
        }
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> _messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        /// <summary>The parameterless method, private or inherited, that a message of this name calls on the type; null if none.</summary>
        internal static MethodInfo FindMessage(Type type, string method)
        {
            var key = new KeyValuePair<Type, string>(type, method);
            MethodInfo m;
            if (!_messages.TryGetValue(key, out m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                _messages[key] = m;
            }
            return m;
        }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // This stub only finds components on active GameObjects, so GameObjects themselves and
            // ScriptableObjects are never returned; Unity's FindObjectsOfType also finds those.
            return GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.Components).OfType<T>().ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        /// <summary>Like Unity's, runs the new object's Awake and OnEnable.</summary>
        public static ScriptableObject CreateInstance(Type t)
        {
            var o = (ScriptableObject)Activator.CreateInstance(t, true);
            o.name = t.Name;
            o.Message("Awake");
            o.Message("OnEnable");
            return o;
        }
        internal void Message(string method)
        {
            MethodInfo m = FindMessage(GetType(), method);
            if (m != null) m.Invoke(this, null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get { return gameObject != null ? gameObject.name : base.name; } set { if (gameObject != null) gameObject.name = value; else base.name = value; } }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy && this is MonoBehaviour mb)
                    mb.Message(value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        internal bool _active = true;
        internal bool keptOnLoad;
        public Transform transform { get; private set; }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public GameObject gameObject { get { return this; } }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            All.Add(this);
            transform = new Transform();
            transform.gameObject = this;
            Components.Add(transform);
            foreach (Type t in components) AddComponent(t);
        }

        public bool activeSelf { get { return _active; } }
        public bool activeInHierarchy { get { return _active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public void SetActive(bool value)
        {
            if (_active == value) return;
            bool was = activeInHierarchy;
            _active = value;
            if (was != activeInHierarchy) transform.BroadcastActive(activeInHierarchy);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        /// <summary>Adds the components <paramref name="t"/> requires first; a RectTransform replaces the Transform.</summary>
        public Component AddComponent(Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t))
            {
                if (!t.IsInstanceOfType(transform)) transform.ReplaceBy((Transform)NewComponent(t));
                return transform;
            }
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.Type) == null) AddComponent(r.Type);
            Component c = NewComponent(t);
            Components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Awaken();
            return c;
        }
        internal Component NewComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t, true);
            c.gameObject = this;
            Serialised.FillDefaults(c);
            return c;
        }
        internal void SetTransform(Transform t) { transform = t; Components[Components.IndexOf(Components.First(x => x is Transform))] = t; }
        internal void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour mb && !mb.destroyed)
            {
                if (activeInHierarchy && mb.enabled && mb.awoken) mb.Message("OnDisable");
                // OnDestroy runs here even on a behaviour that never woke; Unity calls it only on
                // behaviours whose GameObject has been active.
                mb.Message("OnDestroy");
            }
            c.destroyed = true;
            Components.Remove(c);
        }
        internal void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in transform.Children.ToList()) child.gameObject.DestroyNow();
            foreach (Component c in Components.ToList()) RemoveComponent(c);
            destroyed = true;
            if (transform.parent != null) transform.parent.Children.Remove(transform);
            All.Remove(this);
        }

        public T GetComponent<T>() { return Components.OfType<T>().FirstOrDefault(); }
        public Component GetComponent(Type t) { return Components.FirstOrDefault(t.IsInstanceOfType); }
        public T[] GetComponents<T>() { return Components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return new T[0];
            return Components.OfType<T>().Concat(transform.Children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }

        /// <summary>
        /// This stub matches the whole name only; Unity's GameObject.Find also accepts a path of
        /// names separated by slashes.
        /// </summary>
        public static GameObject Find(string name) { return All.FirstOrDefault(g => g.activeInHierarchy && g.name == name); }
        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag) { return All.FirstOrDefault(g => g.activeInHierarchy && g.tag == tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return All.Where(g => g.activeInHierarchy && g.tag == tag).ToArray(); }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new List<Transform>();
        Transform _parent;
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }
        /// <summary>
        /// eulerAngles here read and write the local rotation; in Unity, eulerAngles is the world
        /// rotation and localEulerAngles the local one.
        /// </summary>
        public Vector3 eulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return eulerAngles; } set { eulerAngles = value; } }
        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
            set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }
        public Vector3 lossyScale { get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); } }
        /// <summary>
        /// The matrix carries only the scale in this stub; Unity's also includes the world position
        /// and rotation.
        /// </summary>
        public Matrix4x4 localToWorldMatrix { get { return Matrix4x4.Scale(lossyScale); } }
        public Transform parent { get { return _parent; } set { SetParent(value); } }
        public int childCount { get { return Children.Count; } }
        public Transform root { get { return _parent == null ? this : _parent.root; } }

        static Vector3 Inverse(Vector3 s) { return new Vector3(s.x == 0 ? 0 : 1 / s.x, s.y == 0 ? 0 : 1 / s.y, s.z == 0 ? 0 : 1 / s.z); }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            Vector3 world = position;
            if (_parent != null) _parent.Children.Remove(this);
            _parent = p;
            if (p != null) p.Children.Add(this);
            if (worldPositionStays) position = world;
            if (was != gameObject.activeInHierarchy) BroadcastActive(gameObject.activeInHierarchy);
        }
        public Transform GetChild(int i) { return Children[i]; }
        internal void ReplaceBy(Transform t)
        {
            t.localPosition = localPosition; t.localRotation = localRotation; t.localScale = localScale;
            t._parent = _parent;
            if (_parent != null) _parent.Children[_parent.Children.IndexOf(this)] = t;
            foreach (Transform c in Children) { c._parent = t; t.Children.Add(c); }
            Children.Clear();
            _parent = null;
            destroyed = true;
            gameObject.SetTransform(t);
        }
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.Children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string path) { return Find(path); }
        public void SetAsLastSibling() { if (_parent != null) { _parent.Children.Remove(this); _parent.Children.Add(this); } }
        public void SetAsFirstSibling() { if (_parent != null) { _parent.Children.Remove(this); _parent.Children.Insert(0, this); } }
        public int GetSiblingIndex() { return _parent == null ? 0 : _parent.Children.IndexOf(this); }
        public void SetSiblingIndex(int index) { if (_parent != null) { _parent.Children.Remove(this); _parent.Children.Insert(Math.Min(index, _parent.Children.Count), this); } }
        public void Rotate(Vector3 eulers) { localRotation = localRotation * Quaternion.Euler(eulers); }
        public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
        public Vector3 InverseTransformPoint(Vector3 p) { return Vector3.Scale(Inverse(lossyScale), Quaternion.Inverse(rotation) * (p - position)); }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t._parent) if (t == p) return true; return false; }
        public IEnumerator GetEnumerator() { return Children.ToList().GetEnumerator(); }

        internal void BroadcastActive(bool active)
        {
            foreach (MonoBehaviour mb in gameObject.Components.OfType<MonoBehaviour>().ToList())
            {
                if (active && !mb.awoken) mb.Awaken();
                else if (mb.enabled && mb.awoken) mb.Message(active ? "OnEnable" : "OnDisable");
            }
            foreach (Transform c in Children.ToList())
                if (c.gameObject.activeSelf) c.BroadcastActive(active);
        }
    }

    /// <summary>The rect is its sizeDelta placed around the pivot (anchors are kept but do not stretch it).</summary>
    public class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        /// <summary>
        /// rect can be set in this stub; Unity's RectTransform.rect is read-only.
        /// </summary>
        public Rect rect { get; set; }
        public Vector2 pivot { get { return _pivot; } set { _pivot = value; sizeDelta = sizeDelta; } }
        Vector2 _pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get { return rect.size; } set { rect = new Rect(-value.x * _pivot.x, -value.y * _pivot.y, value.x, value.y); } }
        public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, _pivot); }
            set { Vector2 max = offsetMax; sizeDelta = max - value; anchoredPosition = value + Vector2.Scale(sizeDelta, _pivot); }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - _pivot); }
            set { Vector2 min = offsetMin; sizeDelta = value - min; anchoredPosition = min + Vector2.Scale(sizeDelta, _pivot); }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
        }
    }
}
