// Stand-in for the Unity engine: Object, GameObject, Component, Transform and the object registry.
// Only the members Assets/src uses, plus a few marked player helpers for the console player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId;
        internal int _id = System.Threading.Interlocked.Increment(ref _nextId);
        internal string _name = "";
        internal bool _destroyed;

        public string name
        {
            get => this is Component c && c._go is not null ? c._go._name : _name;
            set { if (this is Component c && c._go is not null) c._go._name = value; else _name = value; }
        }

        public int GetInstanceID() => _id;

        static bool IsNull(Object o) => o is null || o._destroyed;
        public static bool operator ==(Object x, Object y) => IsNull(x) || IsNull(y) ? IsNull(x) && IsNull(y) : ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !IsNull(exists);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && IsNull(this);
        public override int GetHashCode() => _id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        // ---- finding ----
        public static T FindObjectOfType<T>() where T : Object => Live<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Live<T>().ToArray();

        static IEnumerable<T> Live<T>() where T : Object
        {
            foreach (var go in GameObject._live.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) yield return g;
                foreach (var c in go.AllComponents()) if (c is T t) yield return t;
            }
        }

        // ---- destroying (immediate, unlike Unity's end-of-frame destruction) ----
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    go.transform.Attach(null, false);
                    MarkDestroyed(go);
                    break;
                case Transform: break; // Unity refuses to destroy a Transform
                case Component c:
                    c._go?._components.Remove(c);
                    c._destroyed = true;
                    break;
                default: obj._destroyed = true; break;
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            go._destroyed = true;
            GameObject._live.Remove(go);
            foreach (var c in go.AllComponents()) c._destroyed = true;
            foreach (var child in go.transform._children.ToArray()) MarkDestroyed(child.gameObject);
        }

        // ---- instantiating ----
        public static Object Instantiate(Object original) => CloneAny(original, null);
        public static Object Instantiate(Object original, Transform parent) => CloneAny(original, parent);
        public static T Instantiate<T>(T original) where T : Object => (T)CloneAny(original, null);

        static Object CloneAny(Object original, Transform parent)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject || original is Component)
            {
                var srcGo = original as GameObject ?? ((Component)original)._go;
                var map = new Dictionary<Object, Object>();
                var pending = new List<(Component, Component)>();
                var root = CloneTree(srcGo, map, pending);
                root._name = srcGo._name + "(Clone)";
                foreach (var (src, dst) in pending) CopyFields(src, dst, map);
                if (parent is not null) root.transform.Attach(parent, false);
                return map[original];
            }
            // Any other Object, such as a ScriptableObject, is copied field by field, private
            // fields included and lists shared with the original, where Unity copies only its
            // serialised fields and gives the clone its own lists.
            var copy = (Object)original.MemberwiseClone();
            copy._id = System.Threading.Interlocked.Increment(ref _nextId);
            copy._name = original._name + "(Clone)";
            return copy;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pending)
        {
            var dst = new GameObject(src._name) { _activeSelf = src._activeSelf, _tag = src._tag };
            var t = (Transform)Activator.CreateInstance(src.transform.GetType(), true);
            t._go = dst;
            dst._transform = t;
            CopyFields(src.transform, t, map);
            t._parent = null;
            t._children = new List<Transform>();
            map[src] = dst;
            map[src.transform] = t;
            foreach (var c in src._components)
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n._go = dst;
                dst._components.Add(n);
                map[c] = n;
                pending.Add((c, n));
            }
            foreach (var child in src.transform._children)
                CloneTree(child.gameObject, map, pending).transform.Attach(t, false);
            return dst;
        }

        // Like Unity: engine components keep all their state; game scripts get a fresh instance (field
        // initialisers run) with their public, non-readonly, serialisable fields copied. References to
        // objects inside the cloned hierarchy are remapped to the clones; arrays and lists are copied.
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            var engine = typeof(Object).Assembly;
            for (var type = src.GetType(); type != typeof(Component); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private fields of game scripts are never copied here, so one marked
                    // SerializeField keeps its initialiser value in the clone, where Unity copies
                    // it.
                    bool copy = type.Assembly == engine
                        || (f.IsPublic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                            && !(f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Dictionary<,>)));
                    if (copy) f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Events.UnityEventBase e:
                    // Listeners wired to the copied hierarchy's own scripts (as a prefab wires them)
                    // follow to the copies; others keep their target.
                    var ev = (Events.UnityEventBase)Activator.CreateInstance(e.GetType(), true);
                    foreach (var d in e._listeners)
                        ev._listeners.Add(d.Target is Object t && map.TryGetValue(t, out var n) ? Delegate.CreateDelegate(d.GetType(), n, d.Method) : d);
                    return ev;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in l) list.Add(CopyValue(item, map));
                    return list;
                // Any other reference, such as an instance of a Serializable plain class, is
                // shared by original and clone, where Unity's serialisation gives the clone its
                // own copy.
                default: return v;
            }
        }
    }

    public class Component : Object
    {
        internal GameObject _go;
        public GameObject gameObject => _go;
        public Transform transform => _go?.transform;

        /// <summary>Tag of the GameObject (the setter is also what the player uses to tag objects).</summary>
        public string tag { get => _go?._tag; set { if (_go is not null) _go._tag = value; } }

        public T GetComponent<T>() => _go.GetComponent<T>();
        public T GetComponentInChildren<T>() => _go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => _go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        /// <summary>
        /// Setting enabled only stores the flag; unlike Unity, no OnEnable or OnDisable is called.
        /// </summary>
        public bool enabled { get => _enabled; set => _enabled = value; }
    }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object { }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> _live = new List<GameObject>();

        /// <summary>Player helper: every live (not destroyed, not asset) GameObject, in creation order.</summary>
        public static IReadOnlyList<GameObject> AllLive => _live;

        internal Transform _transform;
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            _name = name;
            _transform = new Transform { _go = this };
            _live.Add(this);
        }

        public Transform transform => _transform;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (_transform._parent is null || _transform._parent._go.activeInHierarchy);
        /// <summary>
        /// Only the flag changes: unlike Unity, no Awake, OnEnable or OnDisable runs on the scripts
        /// of the object or its children.
        /// </summary>
        public void SetActive(bool value) => _activeSelf = value;

        internal IEnumerable<Component> AllComponents() => _components.Prepend(_transform);

        /// <summary>Adds a component. AddComponent&lt;RectTransform&gt;() (or adding any UI component or a Canvas)
        /// turns the Transform into a RectTransform, as a UI object has in Unity.</summary>
        public T AddComponent<T>() where T : Component
        {
            if (typeof(Transform).IsAssignableFrom(typeof(T)))
            {
                if (typeof(T) == typeof(RectTransform)) MakeRect();
                return _transform as T;
            }
            if (typeof(EventSystems.UIBehaviour).IsAssignableFrom(typeof(T)) || typeof(T) == typeof(Canvas)) MakeRect();
            // The new component is made without a call to Awake or OnEnable, which Unity runs at
            // once on an active object.
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c._go = this;
            _components.Add(c);
            return c;
        }

        void MakeRect()
        {
            if (_transform is RectTransform) return;
            var old = _transform;
            var rt = new RectTransform
            {
                _go = this, _parent = old._parent, _children = old._children,
                localPosition = old.localPosition, localScale = old.localScale, localRotation = old.localRotation
            };
            if (old._parent is not null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
            foreach (var child in rt._children) child._parent = rt;
            old._destroyed = true;
            _transform = rt;
        }

        public T GetComponent<T>()
        {
            foreach (var c in AllComponents()) if (c is T t) return t;
            return default;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            // Like Unity, the object itself is searched even when inactive; its children only
            // when active, unless includeInactive.
            var found = new List<T>();
            Collect(this, includeInactive, found, true);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found, bool self = false)
        {
            if (!self && !includeInactive && !go._activeSelf) return;
            foreach (var c in go.AllComponents()) if (c is T t) found.Add(t);
            foreach (var child in go._transform._children) Collect(child._go, includeInactive, found);
        }

        public T GetComponentInParent<T>()
        {
            // Inactive parents are searched too, where Unity's GetComponentInParent without
            // includeInactive skips inactive GameObjects.
            for (var t = _transform; t is not null; t = t._parent)
            {
                var c = t._go.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>Finds an active live object by name, or by a "a/b/c" path whose first part is an object's name.</summary>
        public static GameObject Find(string name)
        {
            // A leading slash is dropped, so "/a" matches an active object named a at any depth,
            // where Unity limits a path starting with a slash to root objects.
            var parts = name.TrimStart('/').Split('/', 2);
            foreach (var go in _live.ToArray())
            {
                if (go._name != parts[0] || !go.activeInHierarchy) continue;
                if (parts.Length == 1) return go;
                var t = go._transform.Find(parts[1]);
                if (t is not null && t._go.activeInHierarchy) return t._go;
            }
            return null;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform() { }
        internal Transform _parent;
        internal List<Transform> _children = new List<Transform>();
        Vector3 _localPosition;
        Vector3 _localScale = Vector3.one;
        Quaternion _localRotation = Quaternion.identity;

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }

        /// <summary>World position: local position plus the parent's world position (scale and rotation are ignored).</summary>
        public Vector3 position
        {
            get => _parent is null ? _localPosition : _parent.position + _localPosition;
            set => _localPosition = _parent is null ? value : value - _parent.position;
        }

        public Transform parent => _parent;
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public void SetParent(Transform parent) => Attach(parent, true);
        /// <summary>
        /// Only subtracts this transform's world position; Unity also undoes its rotation and
        /// scale.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 position) => position - this.position;

        internal void Attach(Transform parent, bool worldPositionStays)
        {
            var world = position;
            _parent?._children.Remove(this);
            _parent = parent;
            parent?._children.Add(this);
            if (worldPositionStays) position = world;
        }

        /// <summary>Finds a child by name (inactive children included), or a descendant by "a/b" path.</summary>
        public Transform Find(string n)
        {
            var cur = this;
            foreach (var part in n.Split('/'))
            {
                cur = cur._children.FirstOrDefault(c => c._go._name == part);
                if (cur is null) return null;
            }
            return cur;
        }

        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }
        Vector2 _sizeDelta = new Vector2(100, 100);
        Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f);

        /// <summary>Size is sizeDelta (anchors are not taken into account).</summary>
        public Rect rect => new Rect(_sizeDelta.x, _sizeDelta.y);
        public Vector2 sizeDelta { get => _sizeDelta; set => _sizeDelta = value; }
        public Vector2 anchorMin { get => _anchorMin; set => _anchorMin = value; }
        public Vector2 anchorMax { get => _anchorMax; set => _anchorMax = value; }

        /// <summary>The x/y of localPosition.</summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        /// <summary>
        /// Only assets given to Register are found; unlike Unity, nothing is read from Resources
        /// folders.
        /// </summary>
        public static Object Load(string path) => _assets.TryGetValue(path, out var a) ? a : null;

        /// <summary>Player helper: makes Resources.Load(path) return asset (null removes it). A GameObject
        /// registered here becomes an asset (a prefab): it leaves the live registry, so Find and
        /// FindObjectOfType no longer see it, and Instantiate makes live copies of it.</summary>
        public static void Register(string path, Object asset)
        {
            if (asset is null) { _assets.Remove(path); return; }
            _assets[path] = asset;
            if (asset is GameObject go) Unlist(go);
        }

        static void Unlist(GameObject go)
        {
            GameObject._live.Remove(go);
            foreach (var child in go.transform._children) Unlist(child.gameObject);
        }
    }
}
