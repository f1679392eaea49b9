// Stand-in for Unity's Object, GameObject, Component, Transform, Behaviour and MonoBehaviour (engine, not rebuilt).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent(Type type) : Attribute { public Type m_Type0 = type; }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }

    public class Object
    {
        static int nextId;
        int id = ++nextId;
        string nm;
        internal static readonly Dictionary<int, Object> loaded = [];
        public Object() => loaded[id] = this;
        internal bool dead;
        Object Owner => this is Component c && c.go is not null ? c.go : this;
        public string name { get => Owner.nm; set => Owner.nm = value; }
        public override string ToString() => $"{name} ({GetType().FullName})";
        public override int GetHashCode() => id;
        public override bool Equals(object o) => o is Object x ? this == x : o is null && dead;
        static bool Dead(Object o) => o is null || o.dead;
        public static implicit operator bool(Object o) => !Dead(o);
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Plain copy for assets (materials, sprites, …); GameObjects copy their hierarchy.</summary>
        internal virtual Object Copy() { var o = (Object)MemberwiseClone(); o.id = ++nextId; loaded[o.id] = o; return o; }

        public static T Instantiate<T>(T original) where T : Object => (T)Make(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Make(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Make(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Make(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Make(original, parent, false, position, rotation);

        static Object Make(Object original, Transform parent, bool stays, Vector3? pos, Quaternion? rot)
        {
            if (original is not (GameObject or Component))
            {
                var o = original.Copy(); o.dead = false; o.nm = original.nm + "(Clone)"; return o;
            }
            var src = original as GameObject ?? ((Component)original).go;
            var map = Clone.Tree(src);
            var root = (GameObject)map[src];
            root.name = src.name + "(Clone)";
            var t = root.transform;
            if (parent != null) t.Link(parent);
            if (pos is { } p) { t.position = p; t.rotation = rot.Value; }
            else if (stays || parent == null) { t.position = src.transform.position; t.rotation = src.transform.rotation; }
            EngineLoop.Activate(root);
            return map[original];
        }

        /// <summary>Deferred to the end of the frame (or <paramref name="t"/> seconds later), as in Unity.</summary>
        public static void Destroy(Object obj, float t = 0f) { if (obj is not null) EngineLoop.QueueDestroy(obj, t); }
        public static void DestroyImmediate(Object obj)
        {
            if (Dead(obj)) return;
            if (obj is GameObject g) g.Kill();
            else if (obj is Transform tr) tr.go.Kill();
            else if (obj is Component c) c.Kill();
            else obj.Forget();
        }
        internal void Forget() { dead = true; loaded.Remove(id); }
        /// <summary>
        /// Empty body in this stub, unlike Unity, which keeps the target alive when a new scene
        /// loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = [];
        internal bool active = true, asset;
        /// <summary>
        /// Any int is stored, unlike Unity, which only accepts layers 0 to 31 and logs an error
        /// otherwise.
        /// </summary>
        public int layer;
        public Transform transform => (Transform)comps[0];
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(new Transform());
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, Transform t) { this.name = name; Attach(t); }
        internal void Attach(Component c) { c.go = this; comps.Add(c); }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !dead && !asset && (transform.p is null || transform.p.go.activeInHierarchy);
        public void SetActive(bool value) { if (active == value) return; active = value; EngineLoop.Activate(this); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            if (type == typeof(RectTransform) && transform is not RectTransform) return transform.Upgrade();
            var single = type.GetCustomAttributes(typeof(DisallowMultipleComponent), true).Length > 0 ? type : null;
            while (single?.BaseType?.IsDefined(typeof(DisallowMultipleComponent), true) == true) single = single.BaseType;
            if (single != null && GetComponent(single) != null) { Debug.LogError($"Can't add component '{type.Name}' to {name} because such a component is already added to the game object!"); return null; }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour && activeInHierarchy) EngineLoop.Activate(this);
            return c;
        }

        IEnumerable<Component> Live => comps.Where(c => !c.dead);
        public T GetComponent<T>() => Live.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => Live.FirstOrDefault(type.IsInstanceOfType);
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T[] GetComponents<T>() => Live.OfType<T>().ToArray();

        internal IEnumerable<GameObject> Tree(bool inactive)
        {
            if (!inactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var k in transform.kids.ToArray()) foreach (var g in k.go.Tree(inactive)) yield return g;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        IEnumerable<GameObject> Up(bool inactive) { for (var t = transform; t is not null; t = t.p) if (inactive || t.go.activeInHierarchy) yield return t.go; }
        public T GetComponentInParent<T>(bool includeInactive) => Up(includeInactive).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

        internal void Kill()
        {
            if (dead) return;
            foreach (var k in transform.kids.ToArray()) k.go.Kill();
            bool was = activeInHierarchy;
            active = false;
            if (was) EngineLoop.Activate(this);
            transform.Link(null);
            foreach (var c in comps.ToArray()) c.Kill(false);
            Forget();
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public T GetComponent<T>() => go.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);
        internal void Kill(bool detach = true)
        {
            if (dead) return;
            if (this is MonoBehaviour m) EngineLoop.Remove(m);
            if (detach) go.comps.Remove(this);
            Forget();
        }
    }

    public partial class Transform : Component, IEnumerable
    {
        internal Transform p;
        internal readonly List<Transform> kids = [];
        [SerializeField] internal Vector3 lp;
        public virtual Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>Turns this Transform into a RectTransform in place of it, as Unity does for UI objects.</summary>
        internal RectTransform Upgrade()
        {
            var r = new RectTransform { localPosition = localPosition, localRotation = localRotation, localScale = localScale, p = p, go = go };
            r.kids.AddRange(kids);
            foreach (var k in kids) k.p = r;
            if (p is not null) p.kids[p.kids.IndexOf(this)] = r;
            go.comps[0] = r;
            Forget();
            return r;
        }
        internal void Link(Transform parent) { p?.kids.Remove(this); p = parent; parent?.kids.Add(this); }

        public Transform parent => p;
        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale; var rot = rotation;
            Link(parent);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = parent?.lossyScale ?? Vector3.one;
                localScale = new(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            EngineLoop.Activate(go);
        }
        public Transform root => p is null ? this : p.root;
        public int childCount => kids.Count;
        public Transform GetChild(int index) => kids[index];
        public int GetSiblingIndex() => p?.kids.IndexOf(this) ?? 0;
        public void SetSiblingIndex(int index) { if (p is null) return; p.kids.Remove(this); p.kids.Insert(Mathf.Clamp(index, 0, p.kids.Count), this); }
        public bool IsChildOf(Transform parent) { for (var t = this; t is not null; t = t.p) if (t == parent) return true; return false; }
        /// <summary>Path of child names separated by '/'; inactive children are found too.</summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/')) if ((t = t.kids.FirstOrDefault(k => k.name == part)) is null) return null;
            return t;
        }
        public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();

        public Vector3 position { get => p is null ? localPosition : p.TransformPoint(localPosition); set => localPosition = p is null ? value : p.InverseTransformPoint(value); }
        public Quaternion rotation { get => p is null ? localRotation : p.rotation * localRotation; set => localRotation = p is null ? value : Quaternion.Inverse(p.rotation) * value; }
        public Vector3 lossyScale => p is null ? localScale : Vector3.Scale(p.lossyScale, localScale);
        public void Rotate(float x, float y, float z) => localRotation *= Quaternion.Euler(x, y, z);
        /// <summary>
        /// Setter only in this stub, unlike Unity, where the local Euler angles can also be read
        /// back.
        /// </summary>
        public Vector3 localEulerAngles { set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 TransformPoint(Vector3 v) { var l = localPosition + localRotation * Vector3.Scale(localScale, v); return p is null ? l : p.TransformPoint(l); }
        public Vector3 InverseTransformPoint(Vector3 w)
        {
            var l = Quaternion.Inverse(localRotation) * ((p is null ? w : p.InverseTransformPoint(w)) - localPosition);
            return new(l.x / localScale.x, l.y / localScale.y, l.z / localScale.z);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool on = true;
        public bool enabled { get => on; set { if (on == value) return; on = value; if (this is MonoBehaviour) EngineLoop.Activate(go); } }
        public bool isActiveAndEnabled => on && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoke, running, started;
        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.Start(this, routine);
        public void Invoke(string methodName, float time) => EngineLoop.Schedule(this, methodName, time, -1);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.Schedule(this, methodName, time, repeatRate);
        public void CancelInvoke(string methodName) => EngineLoop.Cancel(this, methodName);
    }
}
