// Stand-in for UnityEngine: written from this mod's calls, not the library itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed;
        string _name = "";
        public virtual string name { get => _name; set => _name = value ?? ""; }
        public override string ToString() => $"{name} ({GetType().FullName})";
        public static bool operator ==(Object a, Object b) { bool an = a is null || a.destroyed, bn = b is null || b.destroyed; return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
        public override int GetHashCode() => id;

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, true, position, rotation);
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (obj) EngineLoop.destroyQueue.Add((obj, Time.time + t)); }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// The allowDestroyingAssets argument is ignored here, so any live object is destroyed at
        /// once. Unity refuses to destroy an asset unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (obj) obj.DestroyNow(); }
        /// <summary>
        /// This stub ignores the call and does nothing. Unity marks the object so that it survives
        /// loading a new scene, and this stub has no scenes.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) { }

        internal virtual void DestroyNow() => destroyed = true;
        internal virtual Object CloneAsset() { var o = (Object)Cloner.New(GetType()); Cloner.CopyFields(this, o, null); o.name = name; return o; }
    }


    static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return FormatterServices.GetUninitializedObject(t); }
        }

        static FieldInfo[] Fields(Type t)
        {
            if (fieldCache.TryGetValue(t, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (var c = t; c != null && c != typeof(Object) && c != typeof(Component) && c != typeof(Behaviour) && c != typeof(MonoBehaviour) && c != typeof(object) && c != typeof(ValueType); c = c.BaseType)
                foreach (var f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.IsLiteral) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    list.Add(f);
                }
            return fieldCache[t] = list.ToArray();
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in Fields(from.GetType())) { var v = Copy(f.GetValue(from), map, depth); if (v != Skip) f.SetValue(to, v); }
        }

        static readonly object Skip = new object();
        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object u) return map != null && map.TryGetValue(u, out var m) ? m : u;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || depth > 8) return v;
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var e = Copy(a.GetValue(i), map, depth + 1); n.SetValue(e == Skip ? a.GetValue(i) : e, i); }
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) { var c = Copy(e, map, depth + 1); l.Add(c == Skip ? e : c); }
                return l;
            }
            if (t.IsValueType) { object box = v; CopyFields(v, box, map, depth + 1); return box; }
            if (!t.IsSerializable || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t) || (t.Namespace ?? "").StartsWith("System")) return Skip;
            var o = New(t);
            CopyFields(v, o, map, depth + 1);
            return o;
        }

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) return original.CloneAsset();
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            var root = CloneGo(srcGo, map, pairs);
            foreach (var (s, d) in pairs)
            {
                if (d is Transform) continue;
                CopyFields(s, d, map);
                if (s is Behaviour sb) ((Behaviour)d).enabledField = sb.enabledField;
            }
            root.name = srcGo.name + "(Clone)";
            var rt = root.transform; var st = srcGo.transform;
            rt.SetParent(parent, false, false);
            if (pos.HasValue) { rt.position = pos.Value; rt.rotation = rot.Value; }
            else if (parent == null || worldStays) { rt.position = st.position; rt.rotation = st.rotation; }
            root.RefreshActive();
            return map[original];
        }

        static GameObject CloneGo(GameObject s, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(s.name, true) { layer = s.layer, tag = s.tag };
            g.activeSelfField = s.activeSelf;
            map[s] = g;
            var st = s.transform;
            foreach (var c in s.components)
            {
                if (!c) continue;
                Component d;
                if (c is Transform) { d = g.transform; if (c is RectTransform) { } }
                else { d = (Component)New(c.GetType()); g.Attach(d); }
                map[c] = d; pairs.Add((c, d));
            }
            var t = g.transform;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            if (st is RectTransform sr && t is RectTransform dr) sr.CopyTo(dr);
            foreach (var ch in st.children.ToArray())
            {
                if (!ch) continue;
                var cg = CloneGo(ch.gameObject, map, pairs);
                cg.transform.parentField = t; t.children.Add(cg.transform);
            }
            return g;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        Transform _transform;
        public int layer;
        public string tag = "Untagged";
        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { RefreshActive(); }
        public GameObject(string name, params Type[] types) : this(name, types != null && Array.IndexOf(types, typeof(RectTransform)) >= 0)
        {
            foreach (var t in types) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
            RefreshActive();
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            _transform = rect ? new RectTransform() : new Transform();
            Attach(_transform);
        }
        public GameObject gameObject => this;
        public Transform transform => _transform;
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => activeSelfField && !destroyed && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            activeSelfField = value;
            RefreshActive();
        }
        internal void RefreshActive()
        {
            bool act = activeInHierarchy;
            foreach (var c in components.ToArray()) if (c is MonoBehaviour b && b) b.Refresh(act);
            foreach (var ch in _transform.children.ToArray()) if (ch) ch.gameObject.RefreshActive();
        }
        internal void Attach(Component c) { c.go = this; components.Add(c); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (t == typeof(Transform) || t == typeof(RectTransform)) return _transform;
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (rt != null && !GetComponent(rt)) AddComponent(rt);
            var c = (Component)Cloner.New(t);
            Attach(c);
            if (c is MonoBehaviour b) b.Refresh(activeInHierarchy);
            return c;
        }
        public Component GetComponent(Type t) { foreach (var c in components) if (c && t.IsInstanceOfType(c)) return c; return null; }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> l) { l.Clear(); foreach (var c in components) if (c && c is T t) l.Add(t); }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(this, l, includeInactive, true); return l.Count > 0 ? l[0] : default; }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(this, l, includeInactive, false); return l.ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> l) { l.Clear(); Collect(this, l, includeInactive, false); }
        public void GetComponentsInChildren<T>(List<T> l) => GetComponentsInChildren(false, l);
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        /// <summary>
        /// The includeInactive argument is ignored, and the walk up the parents never checks
        /// whether a GameObject is active. With includeInactive false, Unity returns components
        /// only from active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>(bool includeInactive) { for (var t = _transform; t != null; t = t.parent) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; } return default; }
        static bool Collect<T>(GameObject g, List<T> l, bool inactive, bool first, Type type = null)
        {
            if (!g || (!inactive && !g.activeSelfField)) return false;
            foreach (var c in g.components)
                if (c && (type == null ? c is T : type.IsInstanceOfType(c))) { l.Add((T)(object)c); if (first) return true; }
            foreach (var ch in g._transform.children) if (ch && Collect(ch.gameObject, l, inactive, first, type) && first) return true;
            return false;
        }
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            g.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            // The mesh is a new empty Mesh that has only the primitive's name, not Unity's
            // built-in primitive geometry.
            g.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            // Every type except Cube gets a CapsuleCollider here. Unity gives a Sphere a
            // SphereCollider, gives a Capsule or a Cylinder a CapsuleCollider, and gives a Plane
            // or a Quad a MeshCollider.
            if (type == PrimitiveType.Cube) g.AddComponent<BoxCollider>(); else g.AddComponent<CapsuleCollider>();
            return g;
        }
        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (var ch in _transform.children.ToArray()) if (ch) ch.gameObject.DestroyNow();
            bool act = activeInHierarchy;
            foreach (var c in components.ToArray()) if (c is MonoBehaviour b && !b.destroyed) b.Teardown(act);
            foreach (var c in components) c.destroyed = true;
            _transform.SetParent(null, false);
            destroyed = true;
        }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go?.name; set { if (go != null) go.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public void GetComponents<T>(List<T> l) => go.GetComponents(l);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> l) => go.GetComponentsInChildren(includeInactive, l);
        public void GetComponentsInChildren<T>(List<T> l) => go.GetComponentsInChildren(false, l);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);
        internal override void DestroyNow()
        {
            if (destroyed || this is Transform) return;
            if (this is MonoBehaviour b) b.Teardown(go.activeInHierarchy);
            destroyed = true;
            go.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        public bool enabled
        {
            get => enabledField;
            set { if (enabledField == value) return; enabledField = value; if (this is MonoBehaviour b && go != null) b.Refresh(go.activeInHierarchy); }
        }
        public bool isActiveAndEnabled => enabledField && go != null && go.activeInHierarchy && !destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnabled;
        internal int order;
        enum M { Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy }
        static readonly string[] names = Enum.GetNames(typeof(M));
        static readonly Dictionary<Type, (MethodInfo[], int)> cache = new Dictionary<Type, (MethodInfo[], int)>();

        (MethodInfo[] m, int order) Info()
        {
            var t = GetType();
            if (cache.TryGetValue(t, out var r)) return r;
            var ms = new MethodInfo[names.Length];
            for (int i = 0; i < names.Length; i++)
                for (var c = t; c != null && c != typeof(MonoBehaviour) && ms[i] == null; c = c.BaseType)
                    ms[i] = c.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            var a = t.GetCustomAttribute<DefaultExecutionOrder>(true);
            return cache[t] = (ms, a?.order ?? 0);
        }
        void Call(M m)
        {
            var mi = Info().m[(int)m];
            if (mi == null) return;
            try { mi.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
        internal void Refresh(bool goActive)
        {
            if (destroyed) return;
            if (goActive && !awoken) { awoken = true; order = Info().order; EngineLoop.behaviours.Add(this); Call(M.Awake); if (destroyed) return; }
            bool want = goActive && enabledField && awoken;
            if (want && !onEnabled) { onEnabled = true; Call(M.OnEnable); }
            else if (!want && onEnabled) { onEnabled = false; Call(M.OnDisable); }
        }
        internal void Teardown(bool goActive)
        {
            if (onEnabled) { onEnabled = false; Call(M.OnDisable); }
            if (awoken) Call(M.OnDestroy);
        }
        internal void Tick(int phase)
        {
            if (!isActiveAndEnabled || !awoken) return;
            if (!started) { started = true; Call(M.Start); if (!isActiveAndEnabled) return; }
            if (phase >= 0) Call((M)phase);
        }
        internal const int FixedPhase = 3, UpdatePhase = 4, LatePhase = 5;
        public void Invoke(string method, float time) => EngineLoop.invokes.Add((this, method, Time.time + time));
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type t) { var o = (ScriptableObject)Cloner.New(t); o.InvokeMsg("Awake"); o.InvokeMsg("OnEnable"); return o; }
        void InvokeMsg(string n) { for (var c = GetType(); c != null && c != typeof(ScriptableObject); c = c.BaseType) { var m = c.GetMethod(n, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null); if (m != null) { m.Invoke(this, null); return; } } }
    }

    public static class Time
    {
        /// <summary>
        /// Nothing shown here reads timeScale, and Step always advances time and fixedTime by the
        /// full fixedDeltaTime. In Unity, timeScale scales the passage of game time, and a value of
        /// 0 pauses it.
        /// </summary>
        public static float time, fixedTime, fixedDeltaTime = 1f / 60f, timeScale = 1f;
        /// <summary>
        /// Here deltaTime always equals fixedDeltaTime, which is 1/60 by default. In Unity it is
        /// the scaled length of the last frame, and it equals fixedDeltaTime only inside
        /// FixedUpdate.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
    }

    public static class EngineLoop
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<(Object, float)> destroyQueue = new List<(Object, float)>();
        internal static readonly List<(MonoBehaviour, string, float)> invokes = new List<(MonoBehaviour, string, float)>();
        static GameObject assetRoot;
        public static GameObject AssetRoot { get { if (!assetRoot) { assetRoot = new GameObject("AssetRoot"); assetRoot.SetActive(false); } return assetRoot; } }

        // Objects destroyed between steps are gone before the next step's calls, as between Unity frames.
        public static void Step()
        {
            DestroyDue();
            Time.time += Time.fixedDeltaTime; Time.fixedTime += Time.fixedDeltaTime;
            behaviours.RemoveAll(b => b.destroyed);
            var snap = behaviours.OrderBy(b => b.order).ToList();
            foreach (var b in snap) if (!b.started) b.Tick(-1);
            // Each Step runs exactly one FixedUpdate, one Update and one LateUpdate, in that
            // order, for every awake behaviour. Unity may run zero or several FixedUpdate calls in
            // one frame, depending on how much time has passed.
            foreach (int phase in new[] { MonoBehaviour.FixedPhase, MonoBehaviour.UpdatePhase, MonoBehaviour.LatePhase })
            {
                snap = behaviours.OrderBy(b => b.order).ToList();
                foreach (var b in snap) b.Tick(phase);
            }
            foreach (var inv in invokes.ToArray())
                if (inv.Item3 <= Time.time + 1e-5f)
                {
                    invokes.Remove(inv);
                    var (b, n, _) = inv;
                    if (!b) continue;
                    var m = FindMethod(b.GetType(), n);
                    // If the method named in Invoke is missing, FindMethod returns null and the
                    // call is silently skipped. Unity logs an error when the method cannot be
                    // called.
                    try { m?.Invoke(b, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                }
            DestroyDue();
        }
        static void DestroyDue()
        {
            foreach (var d in destroyQueue.ToArray())
                if (d.Item2 <= Time.time + 1e-5f) { destroyQueue.Remove(d); if (d.Item1) d.Item1.DestroyNow(); }
        }
        public static void StepSeconds(float s) { int n = Mathf.CeilToInt(s / Time.fixedDeltaTime - 1e-4f); for (int i = 0; i < n; i++) Step(); }
        static MethodInfo FindMethod(Type t, string n)
        {
            for (var c = t; c != null; c = c.BaseType) { var m = c.GetMethod(n, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null); if (m != null) return m; }
            return null;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class DefaultExecutionOrder : Attribute { public int order; public DefaultExecutionOrder(int order) { this.order = order; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t, Type t1) { m_Type0 = t; m_Type1 = t1; }
        public RequireComponent(Type t, Type t1, Type t2) { m_Type0 = t; m_Type1 = t1; m_Type2 = t2; }
    }
    [AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }

    public static class Debug
    {
        public static void Log(object m) => Console.WriteLine(m);
        public static void LogWarning(object m) => Console.WriteLine("[Warning] " + m);
        public static void LogError(object m) => Console.Error.WriteLine("[Error] " + m);
        public static void LogException(Exception e) => Console.Error.WriteLine("[Exception] " + e);
    }
}
