// Stand-in for the Unity engine, written for this project: the main loop (EngineLoop) that calls
// the MonoBehaviour messages and runs coroutines, Time, Object.Instantiate's cloning, Destroy,
// the blank placeholders that stand in for scene content that is not written, and SceneManager.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal const int AssetScene = -1;
        internal const int DontDestroyScene = -2;
        const int MaxBlankDepth = 3;
        const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Transform> s_Roots = new List<Transform>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Animation> s_Animations = new List<Animation>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        static readonly List<string> s_PendingLoads = new List<string>();
        static int s_Suspend;
        static bool s_MakingPrefab;
        static List<Component> s_BuildCreated;
        static volatile bool s_QuitRequested;

        internal static int SceneForNewObject => s_MakingPrefab ? AssetScene : SceneManager.s_Active.handle;

        // ---------------------------------------------------------------- the loop

        public static void Post(Action action)
        {
            if (action != null) s_Posted.Enqueue(action);
        }

        public static void Step(float dt)
        {
            if (dt < 0f) dt = 0f;
            Time.Advance(dt);
            Input.BeginFrame();

            // a scene load asked for during a frame (a posted tap too) takes effect at the next frame
            if (s_PendingLoads.Count > 0)
            {
                string[] loads = s_PendingLoads.ToArray();
                s_PendingLoads.Clear();
                foreach (string scene in loads) LoadSceneNow(scene);
            }

            int n = s_Posted.Count;
            for (int i = 0; i < n && s_Posted.TryDequeue(out Action a); i++)
            {
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }

            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || mb.m_Started || !mb.m_Awoken || !mb.m_Enabled || !IsRunning(mb.m_GameObject)) continue;
                mb.m_Started = true;
                object r = Call(mb, Messages.Of(mb).Start);
                if (r is IEnumerator e && !mb.m_Destroyed) StartCoroutine(mb, e);
            }

            CallEach(m => m.Update);
            PlayAnimations();
            RunCoroutines(false);
            CallEach(m => m.LateUpdate);
            RunCoroutines(true);

            if (s_PendingDestroy.Count > 0)
            {
                float now = Time.time;
                List<Object> due = new List<Object>();
                for (int i = 0; i < s_PendingDestroy.Count; i++)
                {
                    if (s_PendingDestroy[i].Value <= now)
                    {
                        due.Add(s_PendingDestroy[i].Key);
                        s_PendingDestroy.RemoveAt(i--);
                    }
                }
                foreach (Object o in due) DestroyNow(o);
            }
        }

        public static void Run(float seconds)
        {
            RunFrames(seconds, null);
        }

        public static bool RunUntil(Func<bool> cond, float timeoutSeconds)
        {
            if (cond()) return true;
            return RunFrames(timeoutSeconds, cond);
        }

        static bool RunFrames(float seconds, Func<bool> cond)
        {
            const double frame = 1.0 / 60.0;
            Stopwatch sw = Stopwatch.StartNew();
            double last = -frame;
            while (!s_QuitRequested && sw.Elapsed.TotalSeconds < seconds)
            {
                double now = sw.Elapsed.TotalSeconds;
                Step((float)(now - last));
                last = now;
                if (cond != null && cond()) return true;
                int ms = (int)((now + frame - sw.Elapsed.TotalSeconds) * 1000.0);
                if (ms > 0) Thread.Sleep(ms);
            }
            return cond != null && cond();
        }

        public static void Quit()
        {
            foreach (MonoBehaviour mb in RunningBehaviours()) Call(mb, Messages.Of(mb).OnApplicationQuit);
            s_QuitRequested = true;
        }

        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in RunningBehaviours()) Call(mb, Messages.Of(mb).OnApplicationPause, paused);
        }

        /// <summary>For tests: destroys every scene object, forgets loads, posts, coroutines, time and input.
        /// The scene table, Resources registrations and prefab assets are kept.</summary>
        public static void Reset()
        {
            while (s_Posted.TryDequeue(out _)) { }
            s_PendingLoads.Clear();
            s_PendingDestroy.Clear();
            s_Suspend = 0;
            s_BuildCreated = null;
            s_MakingPrefab = false;
            foreach (Transform t in s_Roots.ToArray())
                if (!t.m_GameObject.m_Destroyed && t.m_GameObject.m_Scene != AssetScene) DestroyNow(t.m_GameObject);
            foreach (Coroutine co in s_Coroutines) co.m_Done = true;
            s_Coroutines.Clear();
            Time.Reset();
            Input.Reset();
            SceneManager.s_Active = new Scene(0, "");
            s_QuitRequested = false;
        }

        /// <summary>An asset GameObject: in no scene, its components get no messages until a clone of it is
        /// instantiated. Parent its children under it before adding their components.</summary>
        public static GameObject CreatePrefab(string name)
        {
            s_MakingPrefab = true;
            try { return new GameObject(name); }
            finally { s_MakingPrefab = false; }
        }

        /// <summary>Every GameObject of the loaded scenes (and DontDestroyOnLoad), active or not; no prefab assets.</summary>
        public static GameObject[] LiveObjects() => LiveGameObjects().ToArray();

        // ---------------------------------------------------------------- registry and state

        internal static void Register(GameObject go)
        {
            s_Objects.Add(go);
            s_Roots.Add(go.m_Transform);
        }

        static GameObject RootOf(GameObject go)
        {
            Transform t = go.m_Transform;
            while (t.m_Parent != null) t = t.m_Parent;
            return t.m_GameObject;
        }

        static bool IsLive(GameObject go) => go != null && !go.m_Destroyed && RootOf(go).m_Scene != AssetScene;
        static bool IsRunning(GameObject go) => IsLive(go) && go.activeInHierarchy;

        internal static List<GameObject> LiveGameObjects()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject g in s_Objects) if (IsLive(g)) list.Add(g);
            return list;
        }

        static List<GameObject> LiveGameObjectsBlanksLast()
        {
            List<GameObject> list = LiveGameObjects();
            List<GameObject> blanks = list.FindAll(g => g.m_Blank);
            list.RemoveAll(g => g.m_Blank);
            list.AddRange(blanks);
            return list;
        }

        static List<MonoBehaviour> RunningBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (MonoBehaviour mb in s_Behaviours)
                if (!mb.m_Destroyed && mb.m_Awoken && IsRunning(mb.m_GameObject)) list.Add(mb);
            return list;
        }

        // Objects of the scenes first, blank placeholders after them.
        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject g in LiveGameObjectsBlanksLast())
            {
                if (!g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (Component c in g.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static GameObject FindGameObject(string name)
        {
            if (name == null) return null;
            bool rootOnly = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject g in LiveGameObjectsBlanksLast())
            {
                if (g.m_Name != parts[0] || !g.activeInHierarchy) continue;
                if (rootOnly && g.m_Transform.m_Parent != null) continue;
                Transform t = g.m_Transform;
                for (int i = 1; i < parts.Length && t != null; i++)
                {
                    Transform next = null;
                    foreach (Transform c in t.m_Children)
                        if (c.m_GameObject.m_Name == parts[i] && c.m_GameObject.activeInHierarchy) { next = c; break; }
                    t = next;
                }
                if (t != null) return t.m_GameObject;
            }
            return null;
        }

        static List<GameObject> Subtree(GameObject go)
        {
            List<GameObject> list = new List<GameObject>();
            AddSubtree(go.m_Transform, list);
            return list;
        }

        static void AddSubtree(Transform t, List<GameObject> list)
        {
            list.Add(t.m_GameObject);
            foreach (Transform c in t.m_Children) AddSubtree(c, list);
        }

        static bool[] RunningStates(List<GameObject> gos)
        {
            bool[] r = new bool[gos.Count];
            for (int i = 0; i < gos.Count; i++) r[i] = IsRunning(gos[i]);
            return r;
        }

        // Sends OnDisable/OnEnable (and a first Awake) where a change of activity or parent changed
        // whether an object runs.
        static void ApplyTransitions(List<GameObject> gos, bool[] before)
        {
            if (s_Suspend > 0) return;
            for (int i = 0; i < gos.Count; i++)
            {
                GameObject g = gos[i];
                bool now = IsRunning(g);
                if (before[i] && !now) Deactivate(g);
            }
            for (int i = 0; i < gos.Count; i++)
            {
                GameObject g = gos[i];
                if (!before[i] && IsRunning(g)) WakeObject(g);
            }
        }

        static void Deactivate(GameObject g)
        {
            foreach (Component c in g.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                StopAllCoroutines(mb);
                if (mb.m_OnEnableCalled)
                {
                    mb.m_OnEnableCalled = false;
                    Call(mb, Messages.Of(mb).OnDisable);
                }
            }
        }

        static void WakeObject(GameObject g)
        {
            foreach (Component c in g.m_Components.ToArray())
                if (c is MonoBehaviour mb) WakeBehaviour(mb);
        }

        static void WakeTree(GameObject root)
        {
            foreach (GameObject g in Subtree(root))
                if (IsRunning(g)) WakeObject(g);
        }

        static void WakeBehaviour(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !IsRunning(mb.m_GameObject)) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, Messages.Of(mb).Awake);
            }
            if (mb.m_Destroyed || !mb.m_Enabled || mb.m_OnEnableCalled || !IsRunning(mb.m_GameObject)) return;
            mb.m_OnEnableCalled = true;
            Call(mb, Messages.Of(mb).OnEnable);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (s_Suspend > 0 || mb.m_Destroyed || !mb.m_Awoken || !IsRunning(mb.m_GameObject)) return;
            if (mb.m_Enabled && !mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = true;
                Call(mb, Messages.Of(mb).OnEnable);
            }
            else if (!mb.m_Enabled && mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                Call(mb, Messages.Of(mb).OnDisable);
            }
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.m_ActiveSelf == value) return;
            List<GameObject> gos = Subtree(go);
            bool[] before = RunningStates(gos);
            go.m_ActiveSelf = value;
            ApplyTransitions(gos, before);
        }

        internal static void SetParent(Transform t, Transform p, bool worldPositionStays)
        {
            if (p == t.m_Parent) return;
            if (p != null && p.IsChildOf(t))
            {
                Debug.LogError("Cannot make a transform a child of itself or of one of its children");
                return;
            }
            Vector3 wp = t.position;
            Quaternion wr = t.rotation;
            Vector3 ws = t.lossyScale;
            List<GameObject> gos = Subtree(t.m_GameObject);
            bool[] before = RunningStates(gos);
            int scene = RootOf(t.m_GameObject).m_Scene;
            Attach(t, p);
            if (p == null) t.m_GameObject.m_Scene = scene;
            if (worldPositionStays)
            {
                t.position = wp;
                t.rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                t.m_LocalScale = new Vector3(ps.x == 0 ? 0 : ws.x / ps.x, ps.y == 0 ? 0 : ws.y / ps.y, ps.z == 0 ? 0 : ws.z / ps.z);
            }
            ApplyTransitions(gos, before);
        }

        static void Attach(Transform t, Transform p)
        {
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            else s_Roots.Remove(t);
            t.m_Parent = p;
            if (p != null) p.m_Children.Add(t);
            else s_Roots.Add(t);
        }

        internal static void SetSiblingIndex(Transform t, int index)
        {
            List<Transform> list = t.m_Parent != null ? t.m_Parent.m_Children : s_Roots;
            list.Remove(t);
            if (index < 0) index = 0;
            if (index > list.Count) index = list.Count;
            list.Insert(index, t);
        }

        // ---------------------------------------------------------------- components

        internal static Component AddComponent(GameObject go, Type type)
        {
            Component c = AddComponentRaw(go, type);
            if (c == null) return null;
            if (s_BuildCreated != null) s_BuildCreated.Add(c);
            if (c is MonoBehaviour mb && s_Suspend == 0) WakeBehaviour(mb);
            return c;
        }

        static Component AddComponentRaw(GameObject go, Type type)
        {
            if (type == null || go == null || go.m_Destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(type)) return go.m_Transform;
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Component) || type == typeof(Behaviour))
            {
                Debug.LogError("AddComponent: '" + type.Name + "' is not a component type that can be added");
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && FindOwn(go, req.m_Type0) == null) AddComponentRaw(go, req.m_Type0);
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
            if (c is Animation an) s_Animations.Add(an);
            return c;
        }

        static Component FindOwn(GameObject go, Type type)
        {
            foreach (Component c in go.m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        // ---------------------------------------------------------------- destroy

        internal static void Destroy(Object obj, float t)
        {
            if ((object)obj == null || obj.m_Destroyed) return;
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, t)));
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c) DestroyComponent(c);
            else obj.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            List<GameObject> gos = Subtree(go);
            bool live = IsLive(go);
            foreach (GameObject g in gos)
                foreach (Component c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed) SendDestroy(mb, live);
            if (go.m_Destroyed) return;
            Transform t = go.m_Transform;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            else s_Roots.Remove(t);
            foreach (GameObject g in gos)
            {
                g.m_Destroyed = true;
                foreach (Component c in g.m_Components)
                {
                    c.m_Destroyed = true;
                    if (c is MonoBehaviour mb) s_Behaviours.Remove(mb);
                }
                s_Objects.Remove(g);
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb) SendDestroy(mb, IsLive(c.m_GameObject));
            c.m_Destroyed = true;
            c.m_GameObject?.m_Components.Remove(c);
            if (c is MonoBehaviour m) s_Behaviours.Remove(m);
        }

        static void SendDestroy(MonoBehaviour mb, bool live)
        {
            StopAllCoroutines(mb);
            if (!live) return;
            if (mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                Call(mb, Messages.Of(mb).OnDisable);
            }
            if (mb.m_Awoken && !mb.m_Destroyed) Call(mb, Messages.Of(mb).OnDestroy);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (go == null) return;
            if (go.m_Transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            if (go.m_Scene != AssetScene) go.m_Scene = DontDestroyScene;
        }

        // ---------------------------------------------------------------- instantiate

        internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if ((object)original == null || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.m_GameObject;
            if (src == null)
            {
                Object copy = original.CloneAsset();
                copy.m_Name = original.m_Name + "(Clone)";
                copy.m_Destroyed = false;
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root;
            s_Suspend++;
            try
            {
                root = CloneTree(src, map, pairs);
                foreach (KeyValuePair<Component, Component> p in pairs) CopyFields(p.Key, p.Value, map);
                root.m_Name = src.m_Name + "(Clone)";
                if (parent != null) SetParent(root.m_Transform, parent, false);
                if (position.HasValue)
                {
                    root.m_Transform.position = position.Value;
                    root.m_Transform.rotation = rotation ?? Quaternion.identity;
                }
            }
            finally { s_Suspend--; }

            List<Component> created = new List<Component>();
            foreach (KeyValuePair<Component, Component> p in pairs) created.Add(p.Value);
            if (s_BuildCreated != null) s_BuildCreated.AddRange(created);
            else
            {
                s_Suspend++;
                try { FillBlanks(created); }
                finally { s_Suspend--; }
                if (s_Suspend == 0) WakeTree(root);
            }
            return original is GameObject ? root : map.TryGetValue(original, out Object o) ? o : null;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject dst = new GameObject(src.m_Name);
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.m_Blank = src.m_Blank;
            dst.m_BlankDepth = src.m_BlankDepth;
            map[src] = dst;
            map[src.m_Transform] = dst.m_Transform;
            RectTransform s = src.m_Transform, d = dst.m_Transform;
            d.m_LocalPosition = s.m_LocalPosition;
            d.m_LocalRotation = s.m_LocalRotation;
            d.m_LocalScale = s.m_LocalScale;
            d.sizeDelta = s.sizeDelta;
            d.pivot = s.pivot;
            foreach (Component c in src.m_Components.ToArray())
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component nc = AddComponentRaw(dst, c.GetType());
                if (nc == null) continue;
                if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (Transform child in src.m_Transform.m_Children.ToArray())
            {
                GameObject cc = CloneTree(child.m_GameObject, map, pairs);
                Attach(cc.m_Transform, dst.m_Transform);
            }
            return dst;
        }

        static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
            && !f.IsDefined(typeof(NonSerializedAttribute), false);

        // Game scripts: their serialized fields. Engine components: all their fields but [NonSerialized].
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engine = t.Assembly == s_EngineAssembly;
                foreach (FieldInfo f in t.GetFields(InstanceFields))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && !IsSerialized(f)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
                }
            }
        }

        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            Type vt = v.GetType();
            // Past depth 8 a reference is shared with the original instead of copied; Unity's
            // serializer stops nesting at depth 10.
            if (vt.IsPrimitive || vt.IsEnum || v is string || vt.IsValueType || depth > 8) return v;
            if (v is UnityEventBase ev) return ev.CloneEvent(map);
            if (v is Array a)
            {
                Array na = (Array)a.Clone();
                if (a.Rank == 1)
                    for (int i = 0; i < na.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)v;
                IList nl = (IList)Activator.CreateInstance(vt);
                foreach (object e in src) nl.Add(CopyValue(e, map, depth + 1));
                return nl;
            }
            // Copied entry by entry, keys and values shared with the original; Unity does not
            // serialize dictionaries, so a Unity clone's dictionary field keeps what the script's
            // own initializer gives.
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary nd = (IDictionary)Activator.CreateInstance(vt);
                foreach (DictionaryEntry e in (IDictionary)v) nd[e.Key] = e.Value;
                return nd;
            }
            if (IsPlainSerializable(vt))
            {
                object copy = s_MemberwiseClone.Invoke(v, null);
                for (Type t = vt; t != null && t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(InstanceFields))
                        if (IsSerialized(f)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
                return copy;
            }
            return v;
        }

        // ---------------------------------------------------------------- blanks

        static void FillBlanks(List<Component> comps)
        {
            foreach (Component c in comps.ToArray())
                if (!c.m_Destroyed && !(c is Transform)) FillComponent(c);
        }

        // Serialized reference fields of the game's scripts that are still null get a blank object; null
        // arrays and lists become empty, null strings empty, null serializable classes new, as a scene would hold them.
        static void FillComponent(Component c)
        {
            GameObject owner = c.m_GameObject;
            int depth = owner.m_BlankDepth;
            for (Type t = c.GetType(); t != null && t.Assembly != s_EngineAssembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(InstanceFields))
                {
                    if (!IsSerialized(f) || f.IsDefined(typeof(HideInInspector), false)) continue;
                    Type ft = f.FieldType;
                    object v = f.GetValue(c);
                    if (v != null) continue;
                    // Unity leaves an unassigned reference field null; here it gets a blank
                    // object, and blanks made for a blank's own fields stop at MaxBlankDepth, so
                    // nesting goes three levels deep at most.
                    if (typeof(Object).IsAssignableFrom(ft))
                    {
                        if (depth >= MaxBlankDepth) continue;
                        Object b = MakeBlank(ft, f.Name, owner, depth + 1);
                        if (b != null) f.SetValue(c, b);
                    }
                    else
                    {
                        object nv = NewSerializedValue(ft);
                        if (nv != null) f.SetValue(c, nv);
                    }
                }
            }
        }

        static object NewSerializedValue(Type ft)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return ft.GetArrayRank() == 1 ? Array.CreateInstance(ft.GetElementType(), 0) : null;
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (IsPlainSerializable(ft) && !ft.IsAbstract && !ft.IsGenericType && ft.GetConstructor(Type.EmptyTypes) != null)
            {
                try { return Activator.CreateInstance(ft); }
                catch (Exception) { return null; }
            }
            return null;
        }

        // a [Serializable] class of the game or of the engine (not of the framework), which a scene holds by value
        static bool IsPlainSerializable(Type t) =>
            t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
            && !typeof(Object).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly
            && !(t.Namespace ?? "").StartsWith("System");

        static Object MakeBlank(Type ft, string name, GameObject owner, int depth)
        {
            if (ft == typeof(GameObject)) return NewBlankObject(name, owner.m_Transform, depth);
            Type ct = ConcreteType(ft);
            if (ct == null) return null;
            if (typeof(Component).IsAssignableFrom(ct))
            {
                GameObject g = NewBlankObject(name, owner.m_Transform, depth);
                if (typeof(Transform).IsAssignableFrom(ct)) return g.m_Transform;
                return AddBlankComponent(g, ct);
            }
            return BlankAsset(ct, name);
        }

        static GameObject NewBlankObject(string name, Transform parent, int depth)
        {
            GameObject g = new GameObject(name);
            g.m_Blank = true;
            g.m_BlankDepth = depth;
            if (parent != null)
            {
                Attach(g.m_Transform, parent);
                g.m_Transform.m_LocalPosition = Vector3.zero;
            }
            return g;
        }

        static Component AddBlankComponent(GameObject g, Type type)
        {
            Component c;
            s_Suspend++;
            try { c = AddComponentRaw(g, type); }
            finally { s_Suspend--; }
            if (c != null && !(c is Transform) && g.m_BlankDepth < MaxBlankDepth)
            {
                s_Suspend++;
                try { FillComponent(c); }
                finally { s_Suspend--; }
            }
            return c;
        }

        internal static Object BlankAsset(Type type, string name)
        {
            Object a;
            try { a = (Object)Activator.CreateInstance(type, true); }
            catch (Exception) { return null; }
            a.m_Name = name;
            a.m_Blank = true;
            return a;
        }

        // What a script asks of a blank object that it does not hold: a new blank component.
        internal static Component BlankComponent(GameObject go, Type type)
        {
            Type ct = ConcreteType(type);
            if (ct == null || !typeof(Component).IsAssignableFrom(ct) || go.m_Destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(ct)) return go.m_Transform;
            Component c = AddBlankComponent(go, ct);
            if (c != null && s_BuildCreated != null) s_BuildCreated.Add(c);
            if (c != null && s_Suspend == 0 && IsRunning(go)) WakeTree(go);
            return c;
        }

        internal static Transform BlankChild(Transform parent, string name) =>
            NewBlankObject(name, parent, parent.m_GameObject.m_BlankDepth).m_Transform;

        internal static void BlankChildren(Transform parent, int count)
        {
            while (parent.m_Children.Count < count) BlankChild(parent, "Child" + parent.m_Children.Count);
        }

        static readonly Dictionary<Type, Type> s_Concrete = new Dictionary<Type, Type>();

        static Type ConcreteType(Type t)
        {
            if (t.IsInterface || t == typeof(Component) || t == typeof(Behaviour)) return null;
            if (!t.IsAbstract) return t;
            lock (s_Concrete)
            {
                if (s_Concrete.TryGetValue(t, out Type c)) return c;
                c = Prefer(t);
                if (c == null)
                {
                    List<Type> subs = new List<Type>();
                    Type[] types;
                    try { types = t.Assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types; }
                    foreach (Type s in types)
                        if (s != null && !s.IsAbstract && !s.IsGenericTypeDefinition && t.IsAssignableFrom(s) && s.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) subs.Add(s);
                    subs.Sort((a, b) => string.CompareOrdinal(a.FullName, b.FullName));
                    c = subs.Count > 0 ? subs[0] : null;
                }
                s_Concrete[t] = c;
                return c;
            }
        }

        static Type Prefer(Type t)
        {
            if (t == typeof(Renderer)) return typeof(MeshRenderer);
            if (t == typeof(Collider)) return typeof(BoxCollider);
            if (t == typeof(Texture)) return typeof(Texture2D);
            if (t == typeof(UI.Graphic) || t == typeof(UI.MaskableGraphic)) return typeof(UI.Image);
            if (t == typeof(TMPro.TMP_Text)) return typeof(TMPro.TextMeshProUGUI);
            return null;
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (!IsRunning(mb.m_GameObject) || mb.m_Destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(mb, routine);
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour mb, Coroutine co)
        {
            if (co != null) co.m_Done = true;
        }

        internal static void StopCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) return;
            foreach (Coroutine co in s_Coroutines)
                if (co.m_Owner == (object)mb && co.m_Routine == routine) co.m_Done = true;
        }

        internal static void StopAllCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine co in s_Coroutines)
                if (co.m_Owner == (object)mb) co.m_Done = true;
        }

        static void Advance(Coroutine co)
        {
            co.m_LastFrame = Time.frameCount;
            co.m_WaitUntil = -1f;
            co.m_EndOfFrame = false;
            co.m_WaitFor = null;
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.m_Done = true;
                    return;
                }
                if (co.m_Done) return;
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) co.m_Done = true;
                    continue;
                }
                object y = top.Current;
                if (y == null) return;
                if (y is WaitForSeconds w) { co.m_WaitUntil = Time.time + w.m_Seconds; return; }
                if (y is WaitForEndOfFrame) { co.m_EndOfFrame = true; return; }
                if (y is Coroutine c)
                {
                    if (c.m_Done) continue;
                    co.m_WaitFor = c;
                    return;
                }
                if (y is IEnumerator e2) { co.m_Stack.Push(e2); continue; }
                // Any other yielded value, an AsyncOperation among them, waits one frame here;
                // Unity holds a coroutine that yields an AsyncOperation until the operation is
                // done.
                return;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_Owner.m_Destroyed || !IsRunning(co.m_Owner.m_GameObject)) { co.m_Done = true; continue; }
                if (co.m_EndOfFrame != endOfFrame) continue;
                if (!endOfFrame)
                {
                    if (co.m_LastFrame == Time.frameCount) continue;
                    if (co.m_WaitFor != null && !co.m_WaitFor.m_Done) continue;
                    if (co.m_WaitUntil >= 0f && Time.time < co.m_WaitUntil) continue;
                }
                Advance(co);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        // ---------------------------------------------------------------- scenes

        internal static void RequestLoad(string name) => s_PendingLoads.Add(name);

        static void LoadSceneNow(string name)
        {
            if (!SceneManager.TryGetScene(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the scene table");
                return;
            }
            // Every load here destroys all scene objects except DontDestroyOnLoad ones and prefab
            // assets, since there is no additive mode, and sceneLoaded always reports
            // LoadSceneMode.Single.
            foreach (Transform t in s_Roots.ToArray())
            {
                GameObject g = t.m_GameObject;
                if (!g.m_Destroyed && g.m_Scene != DontDestroyScene && g.m_Scene != AssetScene) DestroyNow(g);
            }
            Scene scene = SceneManager.NewScene(name);
            SceneManager.s_Active = scene;
            Time.LevelLoaded();

            s_Suspend++;
            List<Component> created = new List<Component>();
            s_BuildCreated = created;
            try
            {
                try { build?.Invoke(); }
                catch (Exception e) { Debug.LogException(e); }
                s_BuildCreated = null;
                FillBlanks(created);
            }
            finally
            {
                s_BuildCreated = null;
                s_Suspend--;
            }
            if (s_Suspend == 0)
                foreach (Transform t in s_Roots.ToArray())
                    if (!t.m_GameObject.m_Destroyed) WakeTree(t.m_GameObject);
            SceneManager.RaiseSceneLoaded(scene);
        }

        // ---------------------------------------------------------------- messages

        /// <summary>Advances each running Animation's clip by the frame and sends the events it passes to
        /// the scripts on its GameObject (public or not, no arguments), as Unity's animation events do.</summary>
        static void PlayAnimations()
        {
            s_Animations.RemoveAll(a => a.m_Destroyed);
            foreach (Animation a in s_Animations.ToArray())
            {
                if (a.m_Done || a.m_Destroyed || !a.m_Enabled || a.clip == null || !IsRunning(a.m_GameObject)) continue;
                float from = a.m_Time;
                a.m_Time += Time.deltaTime;
                a.m_Done = a.m_Time >= a.clip.length;
                foreach (AnimationEvent ev in a.clip.m_Events.ToArray())
                {
                    if (ev.time < from || ev.time >= a.m_Time && !a.m_Done) continue;
                    foreach (Component c in a.m_GameObject.m_Components.ToArray())
                    {
                        // Only methods taking no parameters are found; a Unity animation event can
                        // also call a method with one float, int, string, object reference or
                        // AnimationEvent parameter.
                        MethodInfo m = c is MonoBehaviour mb && !mb.m_Destroyed
                            ? c.GetType().GetMethod(ev.functionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) : null;
                        if (m != null) Call((MonoBehaviour)c, m);
                    }
                }
            }
        }

        static void CallEach(Func<Messages, MethodInfo> pick)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                MethodInfo m = pick(Messages.Of(mb));
                if (m == null || mb.m_Destroyed || !mb.m_Started || !mb.m_Enabled || !IsRunning(mb.m_GameObject)) continue;
                Call(mb, m);
            }
        }

        static object Call(MonoBehaviour mb, MethodInfo m, params object[] args)
        {
            if (m == null) return null;
            try { return m.Invoke(mb, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        sealed class Messages
        {
            /// <summary>
            /// Only these nine messages are ever sent; FixedUpdate, OnApplicationFocus, OnValidate,
            /// Reset and the physics, rendering and input messages that Unity also calls never run
            /// here.
            /// </summary>
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationPause, OnApplicationQuit;
            static readonly Dictionary<Type, Messages> s_Cache = new Dictionary<Type, Messages>();

            public static Messages Of(MonoBehaviour mb)
            {
                Type t = mb.GetType();
                lock (s_Cache)
                {
                    if (s_Cache.TryGetValue(t, out Messages m)) return m;
                    m = new Messages
                    {
                        Awake = Find(t, "Awake"),
                        OnEnable = Find(t, "OnEnable"),
                        Start = Find(t, "Start"),
                        Update = Find(t, "Update"),
                        LateUpdate = Find(t, "LateUpdate"),
                        OnDisable = Find(t, "OnDisable"),
                        OnDestroy = Find(t, "OnDestroy"),
                        OnApplicationPause = Find(t, "OnApplicationPause", typeof(bool)),
                        OnApplicationQuit = Find(t, "OnApplicationQuit"),
                    };
                    s_Cache[t] = m;
                    return m;
                }
            }

            static MethodInfo Find(Type t, string name, params Type[] sig)
            {
                for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, sig, null);
                    if (m != null) return m;
                }
                return null;
            }
        }
    }

    public static class Time
    {
        static float s_Time, s_DeltaTime, s_UnscaledTime, s_LevelLoadTime;
        static int s_FrameCount;

        public static float time => s_Time;
        public static float deltaTime => s_DeltaTime;
        public static float unscaledTime => s_UnscaledTime;
        /// <summary>
        /// The same as unscaledTime here, so it only changes between steps; Unity's
        /// realtimeSinceStartup reads the real clock on each call.
        /// </summary>
        public static float realtimeSinceStartup => s_UnscaledTime;
        public static float timeSinceLevelLoad => s_Time - s_LevelLoadTime;
        public static int frameCount => s_FrameCount;
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            s_FrameCount++;
            s_UnscaledTime += dt;
            // The step is never capped here, while Unity limits deltaTime to
            // Time.maximumDeltaTime; with timeScale 0.5 and dt 0.02, deltaTime and time move by
            // 0.01 while unscaledTime moves by 0.02.
            s_DeltaTime = dt * timeScale;
            s_Time += s_DeltaTime;
        }

        internal static void LevelLoaded() => s_LevelLoadTime = s_Time;

        internal static void Reset()
        {
            s_Time = s_DeltaTime = s_UnscaledTime = s_LevelLoadTime = 0f;
            s_FrameCount = 0;
            timeScale = 1f;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal float m_WaitUntil = -1f;
        internal bool m_EndOfFrame;
        internal Coroutine m_WaitFor;
        internal int m_LastFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_Stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_Seconds;
        float m_End = -1f;
        public WaitForSecondsRealtime(float time) { m_Seconds = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_End < 0f) m_End = Time.realtimeSinceStartup + m_Seconds;
                return Time.realtimeSinceStartup < m_End;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    /// <summary>
    /// Empty here; Unity's AsyncOperation has isDone, progress, priority, allowSceneActivation and
    /// a completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        /// <summary>
        /// Internal here, with name the only public member; Unity's Scene also offers handle,
        /// buildIndex, path, isLoaded, rootCount, GetRootGameObjects and IsValid.
        /// </summary>
        internal readonly int handle;
        readonly string m_Name;

        internal Scene(int handle, string name) { this.handle = handle; m_Name = name; }

        public string name => m_Name;
    }

    public static class SceneManager
    {
        static readonly List<KeyValuePair<string, Action>> s_Table = new List<KeyValuePair<string, Action>>();
        static int s_NextHandle = 1;
        internal static Scene s_Active = new Scene(0, "");

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Engine stand-in only: the host's scene table. The build action makes the scene's root objects;
        /// their messages wait until it returns and the blanks are filled.</summary>
        public static void AddScene(string name, Action build)
        {
            for (int i = 0; i < s_Table.Count; i++)
            {
                if (s_Table[i].Key == name)
                {
                    s_Table[i] = new KeyValuePair<string, Action>(name, build);
                    return;
                }
            }
            s_Table.Add(new KeyValuePair<string, Action>(name, build));
        }

        internal static bool TryGetScene(string name, out Action build)
        {
            for (int i = 0; i < s_Table.Count; i++)
            {
                if (s_Table[i].Key == name)
                {
                    build = s_Table[i].Value;
                    return true;
                }
            }
            build = null;
            return false;
        }

        internal static Scene NewScene(string name) => new Scene(s_NextHandle++, name);

        public static Scene GetActiveScene() => s_Active;

        public static void LoadScene(string sceneName)
        {
            if (!TryGetScene(sceneName, out _))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the scene table");
                return;
            }
            // As in Unity, the load happens at the next frame, when the next Step begins; only a
            // scene name is taken here, with no overload for a build index or a LoadSceneMode.
            EngineLoop.RequestLoad(sceneName);
        }

        internal static void RaiseSceneLoaded(Scene scene)
        {
            UnityAction<Scene, LoadSceneMode> h = sceneLoaded;
            if (h == null) return;
            foreach (Delegate d in h.GetInvocationList())
            {
                try { ((UnityAction<Scene, LoadSceneMode>)d)(scene, LoadSceneMode.Single); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
