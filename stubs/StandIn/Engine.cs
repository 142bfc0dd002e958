// Stand-in for the Unity player loop: keeps every GameObject, runs the lifecycle messages (Awake, OnEnable,
// Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy), coroutines and Invoke, Instantiate's cloning,
// scene loading through the builders that Host registers, and the frame step. Not a Unity API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>A stand-in value that Instantiate must copy for the clone, pointing its references at the clone's parts.</summary>
    public interface ICloneForInstantiate
    {
        object CloneFor(Func<object, object> remap);
    }

    public static partial class Runtime
    {
        /// <summary>
        /// The step is a fixed 0.02 s and cannot change, unlike Unity, where game code can change
        /// the step through Time.fixedDeltaTime.
        /// </summary>
        public const float FixedStep = 0.02f;
        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, float at, float repeat)> s_invokes = new List<(MonoBehaviour, string, float, float)>();
        private static readonly List<(Object obj, float at)> s_destroys = new List<(Object, float)>();
        private static readonly Dictionary<string, Action> s_sceneBuilders = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        private static int s_suspended;
        private static float s_fixedAccumulator;
        private static string s_pendingScene;
        private static AsyncOperation s_pendingSceneOperation;

        public static string ActiveScene { get; private set; } = "";
        public static bool QuitRequested { get; internal set; }

        /// <summary>Called once a fixed step, after the scripts' FixedUpdate (the 2D physics step).</summary>
        public static event Action FixedStepDone;

        /// <summary>Called once a frame after LateUpdate (tweens).</summary>
        public static event Action FrameDone;

        public static void RegisterScene(string name, Action build) => s_sceneBuilders[name] = build;

        internal static void Register(GameObject go)
        {
            go.m_scene = ActiveScene;
            s_objects.Add(go);
        }

        public static IEnumerable<GameObject> AllGameObjects() => s_objects.Where(o => o).ToList();
        public static IEnumerable<GameObject> Roots() => AllGameObjects().Where(o => o.transform.parent == null);

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (var go in AllGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.m_components.ToList())
                    if (type.IsInstanceOfType(c) && c) yield return c;
            }
        }

        /// <summary>
        /// The first active object at the path, through active objects only. A segment NAME[N] takes only the Nth
        /// (from 1) active one of that name among its siblings; on the first segment, among all active objects.
        /// </summary>
        internal static GameObject FindGameObject(string path)
        {
            bool rootOnly = path.StartsWith("/");
            var groups = new List<IEnumerable<GameObject>> { AllGameObjects().Where(go => !rootOnly || go.transform.parent == null) };
            List<GameObject> found = null;
            foreach (var part in path.Trim('/').Split('/'))
            {
                int open = part.EndsWith("]") ? part.LastIndexOf('[') : -1;
                string name = open > 0 ? part.Substring(0, open) : part;
                var named = groups.Select(g => g.Where(go => go.activeInHierarchy && go.name == name).ToList());
                found = open > 0 ? named.Select(g => g.ElementAtOrDefault(int.Parse(part.Substring(open + 1, part.Length - open - 2)) - 1)).Where(go => go != null).ToList()
                    : named.SelectMany(g => g).ToList();
                groups = found.Select(go => go.transform.Cast<Transform>().Select(t => t.gameObject)).ToList();
            }
            return found.FirstOrDefault();
        }

        // ---- lifecycle -------------------------------------------------------------------------

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (s_methods)
            {
                if (s_methods.TryGetValue((type, name), out var cached)) return cached;
                MethodInfo found = null;
                for (var t = type; t != null && found == null && t != typeof(Object); t = t.BaseType)
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                return s_methods[(type, name)] = found;
            }
        }

        /// <summary>Calls a message method on a component if it has one; an exception is logged, as Unity does.</summary>
        public static object Send(Component c, string message, params object[] args)
        {
            var m = FindMethod(c.GetType(), message);
            if (m == null) return null;
            try
            {
                return m.Invoke(c, m.GetParameters().Length == 0 ? null : args.Length > 0 ? args : new object[] { null });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour && s_suspended == 0) Refresh(c.gameObject);
        }

        /// <summary>Brings the scripts of a hierarchy in line with its active state: Awake, OnEnable, OnDisable.</summary>
        internal static void Refresh(GameObject root)
        {
            if (s_suspended > 0 || root.m_destroyed) return;
            foreach (var t in root.transform.SelfAndDescendants())
            {
                var go = t.gameObject;
                foreach (var c in go.m_components.ToList())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_destroyed) continue;
                    bool active = go.activeInHierarchy;
                    if (active && !mb.m_awoken)
                    {
                        mb.m_awoken = true;
                        Send(mb, "Awake");
                    }
                    active = go.activeInHierarchy;
                    if (active && mb.m_enabled && !mb.m_onEnableCalled)
                    {
                        mb.m_onEnableCalled = true;
                        Send(mb, "OnEnable");
                    }
                    else if ((!active || !mb.m_enabled) && mb.m_onEnableCalled)
                    {
                        mb.m_onEnableCalled = false;
                        if (!active) StopCoroutines(mb, _ => true);
                        Send(mb, "OnDisable");
                    }
                }
            }
        }

        /// <summary>Runs build with the lifecycle held back, then wakes every object it made, as a scene load does.</summary>
        public static void Build(Action build)
        {
            s_suspended++;
            try { build(); }
            finally { s_suspended--; }
            if (s_suspended == 0)
                foreach (var go in Roots().ToList()) Refresh(go);
        }

        // ---- destroy ---------------------------------------------------------------------------

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (delay <= 0 && obj.m_destroyScheduled) return;
            obj.m_destroyScheduled = true;
            s_destroys.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var t in go.transform.SelfAndDescendants().Reverse().ToList())
                {
                    foreach (var c in t.gameObject.m_components.ToList()) DestroyComponent(c);
                    t.gameObject.m_destroyed = true;
                }
                go.transform.m_parent?.m_children.Remove(go.transform);
                go.transform.m_parent = null;
                s_objects.RemoveAll(o => o.m_destroyed);
            }
            else if (obj is Transform tr) DestroyNow(tr.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject?.m_components.Remove(c);
            }
            else obj.m_destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_destroyed) return;
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, _ => true);
                CancelInvoke(mb, null);
                if (mb.m_onEnableCalled)
                {
                    mb.m_onEnableCalled = false;
                    Send(mb, "OnDisable");
                }
                if (mb.m_awoken) Send(mb, "OnDestroy");
            }
            c.m_destroyed = true;
        }

        // ---- Instantiate -----------------------------------------------------------------------

        internal static Object Clone(Object original, Transform parent, bool worldSpace, (Vector3 pos, Quaternion rot)? place)
        {
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, o => o);
                copy.name = so.name + "(Clone)";
                return copy;
            }
            var sourceGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = null;
            s_suspended++;
            try
            {
                clone = CloneObjects(sourceGo, map);
                clone.name = sourceGo.name + "(Clone)";
                object Remap(object o) => o != null && map.TryGetValue(o, out var mapped) ? mapped : o;
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, Remap);
                clone.m_dontDestroy = false;
                if (place.HasValue)
                {
                    clone.transform.position = place.Value.pos;
                    clone.transform.rotation = place.Value.rot;
                }
                if (parent != null) clone.transform.SetParent(parent, worldSpace || place.HasValue);
            }
            finally { s_suspended--; }
            Refresh(clone);
            return original is GameObject ? clone : (Object)map[original];
        }

        private static GameObject CloneObjects(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go.m_activeSelf = source.m_activeSelf;
            map[source] = go;
            if (source.transform is RectTransform) go.MakeRect();
            CopyFields(source.transform, go.transform, o => o);
            map[source.transform] = go.transform;
            foreach (var c in source.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour behaviour) ((Behaviour)copy).m_enabled = behaviour.m_enabled;
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.m_children)
                CloneObjects(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        private static bool IsStandIn(Type t) => t.Assembly == typeof(Runtime).Assembly;

        /// <summary>Copies the fields Unity would serialize (every field of a stand-in type), pointing references through remap.</summary>
        private static void CopyFields(object from, object to, Func<object, object> remap)
        {
            for (var t = from.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Name == "m_parent" || f.Name == "m_children" || f.Name == "m_gameObject") continue;
                    bool serialized = IsStandIn(t) || ((f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)));
                    if (!serialized || f.IsInitOnly && !IsStandIn(t)) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType) && !IsStandIn(t)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), remap, IsStandIn(t)));
                }
            }
        }

        private static object CopyValue(object value, Func<object, object> remap, bool standIn)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return remap(o);
                case string _: return value;
                case ICloneForInstantiate c: return c.CloneFor(remap);
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), remap, standIn), i);
                    return array;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(CopyValue(item, remap, standIn));
                    return copy;
            }
            var type = value.GetType();
            // Any value of a core-library type, such as a Dictionary in a game script's public or
            // SerializeField field, is passed over as the same instance, so the clone and the
            // original share it. Unity does not serialize dictionaries, so there the clone keeps
            // its own instance from the field's initializer.
            if (type.IsPrimitive || type.IsEnum || type.Assembly == typeof(object).Assembly || type.Assembly == typeof(Vector3).Assembly && type.IsValueType)
                return value;
            if (type.IsDefined(typeof(SerializableAttribute), false))
            {
                var copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
                // A Serializable struct is returned unchanged, so object references inside it
                // still point at the original's parts. Unity points such references inside
                // serialized structs at the clone's matching parts.
                if (type.IsValueType) return value;
                CopyFields(value, copy, remap);
                return copy;
            }
            // A game script's public or SerializeField field whose type Unity cannot serialize is
            // set to null on the clone here. Unity leaves such a field at the value the clone's
            // own initializer gave it.
            return standIn ? value : null;
        }

        // ---- coroutines and Invoke -----------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine, methodName);
            s_coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var co in s_coroutines.Where(c => c.m_owner == owner && which(c)).ToList()) co.Finish();
        }

        /// <summary>Runs a coroutine until it yields something that is not ready, or ends.</summary>
        private static void Advance(Coroutine co)
        {
            while (!co.m_done)
            {
                if (co.m_waiting != null && !Ready(co)) return;
                co.m_waiting = null;
                var top = co.m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.Finish();
                    return;
                }
                if (co.m_done) return;
                if (!more)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0) co.Finish();
                    continue;
                }
                var yielded = top.Current;
                if (yielded is IEnumerator nested) { co.m_stack.Push(nested); continue; }
                co.m_waiting = yielded ?? Coroutine.NextFrame;
                co.m_yieldFrame = Time.frameCount;
                co.m_yieldTime = Time.time;
                co.m_yieldRealtime = Time.realtimeSinceStartup;
                return;
            }
        }

        private static bool Ready(Coroutine co)
        {
            switch (co.m_waiting)
            {
                case WaitForSeconds w: return Time.time >= co.m_yieldTime + w.m_seconds - 1e-5f;
                case WaitForSecondsRealtime r: return Time.realtimeSinceStartup >= co.m_yieldRealtime + r.waitTime - 1e-5f;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.m_done;
                // Any yielded value not matched above, null included, resumes on the next frame's
                // coroutine pass after Update. In Unity, WaitForEndOfFrame resumes at the end of
                // the same frame, and WaitForFixedUpdate resumes after the next fixed step.
                default: return Time.frameCount > co.m_yieldFrame;
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
            => s_invokes.Add((owner, method, Time.time + time, repeat));

        internal static void CancelInvoke(MonoBehaviour owner, string method)
            => s_invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));

        // ---- scenes ----------------------------------------------------------------------------

        internal static AsyncOperation RequestScene(string name)
        {
            if (!s_sceneBuilders.ContainsKey(name)) throw new ArgumentException($"Scene '{name}' couldn't be loaded: no builder is registered for it.");
            s_pendingScene = name;
            s_pendingSceneOperation = new AsyncOperation();
            return s_pendingSceneOperation;
        }

        /// <summary>Loads a scene at once: every object not kept by DontDestroyOnLoad goes, then the scene's builder runs.</summary>
        public static void LoadSceneNow(string name)
        {
            foreach (var go in Roots().Where(g => !g.m_dontDestroy).ToList()) DestroyNow(go);
            ActiveScene = name;
            Build(s_sceneBuilders[name]);
        }

        // ---- the frame -------------------------------------------------------------------------

        private static IEnumerable<MonoBehaviour> Scripts()
            => AllGameObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.m_components.OfType<MonoBehaviour>())
                .Where(m => m.m_enabled && m.m_awoken && !m.m_destroyed).ToList();

        private static void Call(string message)
        {
            foreach (var mb in Scripts())
                if (mb.m_started && mb.isActiveAndEnabled) Send(mb, message);
        }

        /// <summary>Runs one frame of dt seconds of game time.</summary>
        public static void Step(float dt)
        {
            // Each frame first blocks, for up to 30 seconds, until the tracked web requests end.
            // Unity never holds a frame back for a web request.
            WaitForNetwork();
            RunPosted();
            if (s_pendingScene != null)
            {
                string name = s_pendingScene;
                var op = s_pendingSceneOperation;
                s_pendingScene = null;
                LoadSceneNow(name);
                op.m_done = true;
            }

            Time.Advance(dt);
            foreach (var mb in Scripts())
                if (!mb.m_started && mb.isActiveAndEnabled)
                {
                    mb.m_started = true;
                    Send(mb, "Start");
                }

            s_fixedAccumulator += Time.deltaTime;
            // Nothing limits how many fixed steps one long frame can run, so a dt of 1 s gives 50
            // FixedUpdate calls. Unity caps the fixed steps of a frame with Time.maximumDeltaTime.
            while (s_fixedAccumulator >= FixedStep - 1e-6f)
            {
                s_fixedAccumulator -= FixedStep;
                Call("FixedUpdate");
                FixedStepDone?.Invoke();
            }

            Call("Update");
            foreach (var co in s_coroutines.ToList()) if (!co.m_done) Advance(co);
            s_coroutines.RemoveAll(c => c.m_done);
            RunInvokes();
            Call("LateUpdate");
            FrameDone?.Invoke();

            foreach (var d in s_destroys.Where(d => d.at <= Time.time + 1e-5f).ToList())
            {
                s_destroys.Remove(d);
                if (d.obj) DestroyNow(d.obj);
            }
        }

        private static void RunInvokes()
        {
            foreach (var inv in s_invokes.Where(i => i.at <= Time.time + 1e-5f).ToList())
            {
                s_invokes.Remove(inv);
                if (!inv.owner) continue;
                if (inv.repeat >= 0) s_invokes.Add((inv.owner, inv.method, inv.at + Math.Max(inv.repeat, 0.001f), inv.repeat));
                if (inv.owner.isActiveAndEnabled || inv.repeat < 0) Send(inv.owner, inv.method);
            }
        }

        /// <summary>Runs frames for that much game time.</summary>
        public static void RunFor(float seconds, float frame = 1f / 30f)
        {
            for (float t = 0; t < seconds - 1e-5f && !QuitRequested; t += frame) Step(frame);
        }
    }
}
