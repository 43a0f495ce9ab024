// Stand-in engine loop (not the real Unity player): lifecycle messages, frames, deferred destroys, Instantiate deep copy, prefab flags, keys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static partial class Engine
    {
        /// <summary>
        /// Every frame advances time by exactly this step, whereas Unity's frame time varies from
        /// frame to frame.
        /// </summary>
        public const float Dt = 1f / 60f;
        public static string ConfigFolder;
        public static readonly List<Exception> Errors = new List<Exception>();
        static readonly List<GameObject> all = new List<GameObject>();
        static readonly List<Object> pending = new List<Object>();
        static readonly List<KeyValuePair<float, Object>> timed = new List<KeyValuePair<float, Object>>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static void MarkPrefab(GameObject go) { go.prefab = true; Refresh(go); }
        public static bool IsPrefab(GameObject go) => go != null && go.transform.root.gameObject.prefab;
        public static void SetKey(KeyCode key, bool held) { if (held) Input.held.Add(key); else Input.held.Remove(key); }

        public static void Step(float seconds) { int n = Mathf.RoundToInt(seconds / Dt); for (int i = 0; i < n; i++) Frame(); }

        public static void Frame()
        {
            Time.time += Dt;
            Time.deltaTime = Dt;
            Input.NextFrame();
            var list = new List<Behaviour>();
            foreach (var g in all.ToArray())
                if (!g.destroyed && g.activeInHierarchy && !IsPrefab(g))
                    foreach (var c in g.comps.ToArray()) if (c is Behaviour b) list.Add(b);
            foreach (var b in list) if (Running(b)) EnsureStarted(b);
            // FixedUpdate runs exactly once per frame, just before Update, unlike Unity, which
            // runs it zero or more times per frame on its own fixed-step clock.
            foreach (var name in new[] { "FixedUpdate", "Update", "LateUpdate" })
                foreach (var b in list)
                    if (Find(b.GetType(), name) != null && Running(b)) { EnsureStarted(b); CallMessage(b, name); }
            for (int i = timed.Count - 1; i >= 0; i--)
                if (timed[i].Key <= Time.time + 1e-4f) { pending.Add(timed[i].Value); timed.RemoveAt(i); }
            while (pending.Count > 0) { var o = pending[0]; pending.RemoveAt(0); DestroyNow(o); }
        }

        public static void Clear()
        {
            foreach (var g in all.ToArray()) if (!g.destroyed && !g.prefab && g.transform.parent == null) DestroyNow(g);
            pending.Clear(); timed.Clear(); Input.held.Clear();
        }

        static bool Running(Behaviour b) => !b.destroyed && b.onEnabled && b.go != null && !b.go.destroyed;
        static void EnsureStarted(Behaviour b) { if (b.started) return; b.started = true; CallMessage(b, "Start"); }

        internal static void Register(GameObject g) => all.Add(g);
        internal static void Unregister(GameObject g) => all.Remove(g);

        public static List<T> FindAll<T>() where T : Object
        {
            var l = new List<T>();
            foreach (var g in all)
            {
                if (g.destroyed || IsPrefab(g)) continue;
                if (g is T t) l.Add(t);
                else foreach (var c in g.comps) if (!c.destroyed && c is T tc) l.Add(tc);
            }
            return l;
        }

        static MethodInfo Find(Type t, string name)
        {
            if (methods.TryGetValue((t, name), out var m)) return m;
            for (var x = t; x != null && x != typeof(MonoBehaviour) && x != typeof(Object); x = x.BaseType)
                if ((m = x.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null)) != null) break;
            return methods[(t, name)] = m;
        }

        public static void CallMessage(Object o, string name)
        {
            var m = Find(o.GetType(), name);
            if (m == null) return;
            try { m.Invoke(o, null); }
            catch (TargetInvocationException e) { Errors.Add(e.InnerException); Debug.LogException(e.InnerException); }
        }

        internal static void Refresh(GameObject g)
        {
            if (g == null || g.destroyed) return;
            foreach (var c in g.comps.ToArray()) if (c is Behaviour b) Sync(b);
            foreach (var k in g.transform.kids.ToArray()) Refresh(k.gameObject);
        }

        internal static void Sync(Behaviour b)
        {
            if (b.destroyed || b.dying || b.go == null || b.go.destroyed) return;
            bool live = b.go.activeInHierarchy && !IsPrefab(b.go);
            if (live && !b.awoken) { b.awoken = true; CallMessage(b, "Awake"); if (b.destroyed || b.go.destroyed) return; live = b.go.activeInHierarchy && !IsPrefab(b.go); }
            bool en = live && b.enabledField;
            if (en && !b.onEnabled) { b.onEnabled = true; CallMessage(b, "OnEnable"); }
            else if (!en && b.onEnabled) { b.onEnabled = false; CallMessage(b, "OnDisable"); }
        }

        internal static Component AddComponent(GameObject g, Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t))
            {
                if (t.IsInstanceOfType(g.transform)) return g.transform;
                SetTransform(g, (Transform)Activator.CreateInstance(t, true));
                return g.transform;
            }
            // DisallowMultipleComponent is never checked, so a second copy is added, unlike Unity,
            // which refuses the duplicate with an error.
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (g.GetComponent(r.m_Type0) == null) AddComponent(g, r.m_Type0);
            var c = (Component)Activator.CreateInstance(t, true);
            c.go = g;
            g.comps.Add(c);
            if (c is Behaviour b) Sync(b);
            return c;
        }

        static void SetTransform(GameObject g, Transform n)
        {
            var o = g.transform;
            n.go = g; n.lpos = o.lpos; n.lrot = o.lrot; n.lscale = o.lscale; n.par = o.par;
            if (o.par != null) o.par.kids[o.par.kids.IndexOf(o)] = n;
            foreach (var k in o.kids) { k.par = n; n.kids.Add(k); }
            g.comps[g.comps.IndexOf(o)] = n;
            g.transform = n;
            o.destroyed = true;
        }

        public static void Destroy(Object o, float t)
        {
            if (!o) return;
            if (t > 0f) timed.Add(new KeyValuePair<float, Object>(Time.time + t, o));
            else if (!pending.Contains(o)) pending.Add(o);
        }

        public static void DestroyNow(Object o)
        {
            if (!o || o.dying) return;
            if (o is GameObject g)
            {
                var gos = new List<GameObject>();
                Gather(g, gos);
                foreach (var x in gos) x.dying = true;
                foreach (var x in gos) foreach (var c in x.comps.ToArray())
                        if (c is Behaviour b && b.onEnabled) { b.onEnabled = false; CallMessage(b, "OnDisable"); }
                foreach (var x in gos) foreach (var c in x.comps.ToArray())
                        if (c is Behaviour b && b.awoken) CallMessage(b, "OnDestroy");
                g.transform.par?.kids.Remove(g.transform);
                g.transform.par = null;
                foreach (var x in gos) { foreach (var c in x.comps) c.destroyed = true; x.destroyed = true; all.Remove(x); }
            }
            else if (o is Component c)
            {
                // Destroying a Transform returns silently here, whereas Unity logs an error that
                // the Transform can't be destroyed.
                if (c is Transform) return;
                c.dying = true;
                if (c is Behaviour b)
                {
                    if (b.onEnabled) { b.onEnabled = false; CallMessage(b, "OnDisable"); }
                    if (b.awoken) CallMessage(b, "OnDestroy");
                }
                c.go?.comps.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        static void Gather(GameObject g, List<GameObject> l) { l.Add(g); foreach (var k in g.transform.kids) Gather(k.gameObject, l); }

        // ---- Instantiate: deep copy like Unity serialization ----
        sealed partial class RefEq : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        public static T Clone<T>(T original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                // Non-Material assets such as ScriptableObjects get a memberwise copy that shares
                // their lists and nested objects, unlike Unity, which copies serialized fields
                // deeply.
                var copy = original is Material m ? new Material(m) : original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var map = new Dictionary<object, object>(new RefEq());
            var pairs = new List<Component>();
            var root = Build(src, null, map, pairs);
            root.objName = src.objName + "(Clone)";
            for (int i = 0; i < pairs.Count; i += 2) CopyFields(pairs[i], pairs[i + 1], map);
            if (parent != null)
            {
                Vector3 wp = src.transform.position; Quaternion wr = src.transform.rotation;
                root.transform.par = parent; parent.kids.Add(root.transform);
                if (worldStays) { root.transform.position = wp; root.transform.rotation = wr; }
            }
            if (pos.HasValue) { root.transform.position = pos.Value; root.transform.rotation = rot.Value; }
            Refresh(root);
            return (T)map[original];
        }

        static GameObject Build(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> pairs)
        {
            var dst = new GameObject(src.objName) { active = src.active, layer = src.layer, tag = src.tag };
            map[src] = dst;
            if (src.transform.GetType() != typeof(Transform)) SetTransform(dst, (Transform)Activator.CreateInstance(src.transform.GetType(), true));
            var st = src.transform; var dt = dst.transform;
            dt.lpos = st.lpos; dt.lrot = st.lrot; dt.lscale = st.lscale;
            map[st] = dt; pairs.Add(st); pairs.Add(dt);
            foreach (var c in src.comps)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = dst; dst.comps.Add(n);
                if (c is Behaviour b) ((Behaviour)n).enabledField = b.enabledField;
                map[c] = n; pairs.Add(c); pairs.Add(n);
            }
            if (parent != null) { dt.par = parent; parent.kids.Add(dt); }
            foreach (var k in st.kids) if (!k.destroyed) Build(k.gameObject, dt, map, pairs);
            return dst;
        }

        static bool IsEngineType(Type t) => t.Assembly == typeof(Engine).Assembly && t.Namespace != null &&
            (t.Namespace.StartsWith("UnityEngine") || t.Namespace.StartsWith("TMPro"));

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
        {
            for (var t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                && t != typeof(Transform) && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                bool eng = IsEngineType(t) || !(src is Object);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!eng && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    f.SetValue(dst, CloneValue(f.GetValue(src), map, depth));
                }
            }
        }

        static object CloneValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var r) ? r : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal || depth > 8) return v;
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || t.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
            {
                if (v is IDictionary d)
                {
                    var nd = (IDictionary)Activator.CreateInstance(t);
                    foreach (DictionaryEntry e in d) nd[e.Key] = CloneValue(e.Value, map, depth + 1);
                    return nd;
                }
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) nl.Add(CloneValue(x, map, depth + 1));
                return nl;
            }
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return v;
            if (t.IsValueType)
            {
                if (t.Namespace == "UnityEngine" && !t.IsNested) return v;
                object box = RuntimeHelpers.GetObjectValue(v);
                CopyFields(v, box, map, depth + 1);
                return box;
            }
            if (!t.IsDefined(typeof(SerializableAttribute), false)) return v;
            object c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);
            CopyFields(v, c, map, depth + 1);
            return c;
        }
    }
}
