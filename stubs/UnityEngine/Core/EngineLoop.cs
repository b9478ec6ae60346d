// Unity engine stand-in: EngineLoop, the frame loop that replaces Unity's player loop (not Unity API).
//   Reset(dataRoot = null)  destroys every object, forgets coroutines, invokes, scenes and resources, sets
//                           Time to 0 and Application's data/persistent/cache folders under dataRoot (a
//                           fresh temp folder when null); PlayerPrefs are read from persistentDataPath.
//   Step()                  one frame of FrameSeconds (1/60 s) x Time.timeScale: scene loads, Start for new
//                           components, FixedUpdate, Update, Invokes, coroutines, LateUpdate, end-of-frame
//                           coroutines, delayed Destroys.
//   Run(frames), RunUntil(done, maxFrames)   several frames; RunUntil says whether done() came true.
//   NewPrefab(name, types), AddResource(path, asset)   assets for Instantiate and Resources.Load.
//   Exceptions              what the project's messages and coroutines threw (also logged).
// Scenes for SceneManager.LoadScene(Async) are named with SceneManager.RegisterScene(name, build).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// Seconds of one frame at timeScale 1.
        public const float FrameSeconds = 1f / 60f;

        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<Transform> s_Roots = new List<Transform>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string, Type), MethodInfo> s_Methods = new Dictionary<(Type, string, Type), MethodInfo>();
        static bool s_InFrame;
        internal static int s_PendingIo;

        /// Exceptions thrown by engine messages (Awake, Update, coroutines...) during the run; they are
        /// logged and the loop goes on, as Unity does.
        public static readonly List<Exception> Exceptions = new List<Exception>();

        class InvokeEntry { public MonoBehaviour Owner; public string Method; public float Time; public float Rate; }

        /// Destroys all objects, stops coroutines and invokes, resets Time and the scene state, and points
        /// Application.persistentDataPath/temporaryCachePath/dataPath under dataRoot (a fresh temp folder when null).
        public static void Reset(string dataRoot = null)
        {
            foreach (var t in s_Roots.ToArray())
                if (!t.gameObject.m_Destroyed) DestroyNow(t.gameObject);
            s_GameObjects.Clear();
            s_Roots.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_PendingDestroy.Clear();
            s_Resources.Clear();
            Exceptions.Clear();
            s_InFrame = false;
            Time.ResetState();
            Application.SetDataRoot(dataRoot);
            PlayerPrefs.Load();
            SceneManager.ResetState();
            Placeholders.ResetState();
            Resources.ResetState();
        }

        /// One frame: scene loads, Start for new components, FixedUpdate, Update, Invokes, coroutines,
        /// LateUpdate, end-of-frame coroutines, then delayed Destroys.
        public static void Step()
        {
            s_InFrame = true;
            try
            {
                Time.Advance();
                SceneManager.Tick();
                foreach (var mb in Behaviours())
                    if (mb.m_Awoken && !mb.m_Started && mb.isActiveAndEnabled && !mb.m_Destroyed)
                    {
                        mb.m_Started = true;
                        var r = CallMessage(mb, "Start", null) as IEnumerator;
                        if (r != null) StartCoroutine(mb, r, null);
                    }
                // FixedUpdate runs exactly once per Step here; Unity's player loop runs it as many
                // times as whole fixedDeltaTime steps fit into the elapsed time, which can be zero
                // or several in one frame.
                CallAll("FixedUpdate");
                CallAll("Update");
                RunInvokes();
                // A coroutine that yielded WaitForFixedUpdate passes Ready from the next frame on,
                // so it resumes here after Update, along with the coroutines that yielded null;
                // Unity resumes it right after the FixedUpdate calls instead.
                foreach (var c in s_Coroutines.ToArray())
                    if (!c.m_Done && Ready(c)) Advance(c);
                CallAll("LateUpdate");
                foreach (var c in s_Coroutines.ToArray())
                    if (!c.m_Done && c.m_Wait is WaitForEndOfFrame && Time.frameCount >= c.m_ResumeFrame) Advance(c);
                s_Coroutines.RemoveAll(c => c.m_Done);
                foreach (var p in s_PendingDestroy.ToArray())
                    if (p.Value <= Time.time + 1e-5f) { s_PendingDestroy.RemoveAll(x => ReferenceEquals(x.Key, p.Key) && x.Value == p.Value); DestroyNow(p.Key); }
                Placeholders.RootCanvases();
            }
            finally { s_InFrame = false; }
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        /// Steps until done() is true (checked before each frame); false when maxFrames pass first.
        /// While web requests are in flight each frame also lets a millisecond of real time pass.
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                if (s_PendingIo > 0) Thread.Sleep(1);
                Step();
            }
            return done();
        }

        /// Live objects, for tests and the start program.
        public static GameObject[] GameObjects { get { return LiveGameObjects(); } }

        // ---- object registry ----

        /// Removes by reference: destroyed Objects compare equal to one another.
        internal static void RemoveRef<T>(List<T> list, T item) where T : class
        {
            int i = list.FindIndex(x => ReferenceEquals(x, item));
            if (i >= 0) list.RemoveAt(i);
        }

        internal static void Register(GameObject go)
        {
            s_GameObjects.Add(go);
            s_Roots.Add(go.transform);
            go.m_Scene = SceneManager.GetActiveScene();
        }

        internal static GameObject[] LiveGameObjects() { return s_GameObjects.Where(g => !g.m_Destroyed).ToArray(); }
        internal static List<Transform> RootsOf(Transform t) { return s_Roots; }
        internal static Transform[] Roots() { return s_Roots.ToArray(); }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            return s_GameObjects.ToArray().SelectMany(g => g.m_Components.OfType<MonoBehaviour>().ToArray());
        }

        static void CallAll(string message)
        {
            foreach (var mb in Behaviours())
                if (mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled) CallMessage(mb, message, null);
        }

        internal static void ParentChanged(Transform t)
        {
            var go = t.gameObject;
            if (t.parent != null && t.parent.gameObject.m_IsAsset && !go.m_IsAsset) MarkAsset(go);
            if (go.m_IsAsset) return;
            if (t.parent == null) { if (!s_Roots.Any(x => ReferenceEquals(x, t))) s_Roots.Add(t); }
            else RemoveRef(s_Roots, t);
            RefreshActive(go);
        }

        static void MarkAsset(GameObject go)
        {
            go.m_IsAsset = true;
            RemoveRef(s_GameObjects, go);
            RemoveRef(s_Roots, go.transform);
            foreach (var c in go.transform.m_Children) MarkAsset(c.gameObject);
        }

        /// Brings an asset child (a placeholder's part) and its children into its parent's scene, not yet awake.
        internal static void MarkLive(GameObject go)
        {
            go.m_IsAsset = false;
            s_GameObjects.Add(go);
            go.m_Scene = go.transform.parent != null ? go.transform.parent.gameObject.m_Scene : SceneManager.GetActiveScene();
            foreach (var c in go.transform.m_Children) MarkLive(c.gameObject);
        }

        // ---- prefabs and resources (not Unity API: these stand for the project's asset files) ----

        static readonly Dictionary<string, Object> s_Resources = new Dictionary<string, Object>();

        /// A prefab asset: a GameObject outside the scene that gets no messages and no Find finds.
        /// Components added to it (and children parented to it, before their components) do not Awake;
        /// Instantiate copies it into the scene, where the copies run.
        public static GameObject NewPrefab(string name, params Type[] components)
        {
            bool rect = components.Any(c => typeof(RectTransform).IsAssignableFrom(c));
            var go = new GameObject(name, rect, true);
            foreach (var c in components)
                if (!typeof(Transform).IsAssignableFrom(c)) go.AddComponent(c);
            return go;
        }

        /// Puts an asset (a prefab, a Sprite, a TextAsset...) where Resources.Load(path) finds it, before the
        /// resources folder. Reset forgets these.
        public static void AddResource(string path, Object asset) { s_Resources[path] = asset; }

        internal static Object FindResource(string path, Type type)
        {
            Object asset;
            if (!s_Resources.TryGetValue(path, out asset) || asset == null) return null;
            if (type.IsInstanceOfType(asset)) return asset;
            var go = asset as GameObject;
            if (go != null && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        /// Not Unity API: told of each component made (by AddComponent or Instantiate), before its Awake;
        /// the host reads the device's state into the ones that need it.
        public static Action<Component> ComponentCreated;

        internal static Component CreateComponent(Type type)
        {
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
                throw new ArgumentException("AddComponent: " + type + " is not a component type");
            var c = (Component)Activator.CreateInstance(type, true);
            var created = ComponentCreated;
            if (created != null) created(c);
            return c;
        }

        // ---- activation ----

        internal static void Activate(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null) { c.m_Awoken = true; return; }
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                CallMessage(mb, "Awake", null);
            }
            if (mb.m_Destroyed || mb.gameObject == null) return;
            bool on = mb.enabled && mb.gameObject.activeInHierarchy;
            if (on && !mb.m_OnEnableCalled) { mb.m_OnEnableCalled = true; CallMessage(mb, "OnEnable", null); }
            else if (!on && mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; CallMessage(mb, "OnDisable", null); }
        }

        static void Deactivate(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null) return;
            StopCoroutines(mb, x => true);
            if (mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; CallMessage(mb, "OnDisable", null); }
        }

        internal static void RefreshActive(GameObject go)
        {
            if (go.m_Destroyed || go.m_IsAsset) return;
            bool active = go.activeInHierarchy;
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed) continue;
                if (active) Activate(c); else Deactivate(c);
                if (go.activeInHierarchy != active) return;
            }
            foreach (var child in go.transform.m_Children.ToArray()) RefreshActive(child.gameObject);
        }

        // ---- messages ----

        static MethodInfo FindMethod(Type type, string name, object arg)
        {
            var key = (type, name, arg == null ? null : arg.GetType());
            MethodInfo found;
            if (s_Methods.TryGetValue(key, out found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0 || (ps.Length == 1 && (arg == null ? ps[0].IsOptional || !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))))
                    {
                        if (found == null || ps.Length == (arg != null ? 1 : 0)) found = m;
                    }
                }
            s_Methods[key] = found;
            return found;
        }

        /// The objects whose messages are running, innermost last.
        static readonly List<object> s_Messaging = new List<object>();

        internal static object CallMessage(object target, string name, object arg)
        {
            MethodInfo m = FindMethod(target.GetType(), name, arg);
            if (m == null) return null;
            s_Messaging.Add(target);
            try { return Invoke(m, target, m.GetParameters().Length == 0 ? new object[0] : new[] { arg }); }
            finally { s_Messaging.RemoveAt(s_Messaging.Count - 1); }
        }

        internal static bool SendMessageTo(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, arg);
            if (m == null) return false;
            Invoke(m, mb, m.GetParameters().Length == 0 ? new object[0] : new[] { arg });
            return true;
        }

        static object Invoke(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); return null; }
        }

        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.gameObject == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in s_Coroutines.ToArray())
                if (c.m_Owner == (object)owner && match(c)) c.m_Done = true;
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        static bool Ready(Coroutine c)
        {
            if (c.m_Owner.m_Destroyed) { c.m_Done = true; return false; }
            object w = c.m_Wait;
            if (w is WaitForEndOfFrame) return false;
            if (Time.frameCount < c.m_ResumeFrame) return false;
            if (w is WaitForSeconds) return Time.time + 1e-5f >= c.m_ResumeTime;
            if (w is Coroutine) return ((Coroutine)w).m_Done;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            return true;
        }

        static void Advance(Coroutine c)
        {
            while (!c.m_Done)
            {
                var top = c.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { c.m_Done = true; Report(e); return; }
                if (c.m_Done) return;
                if (!more)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) { c.m_Done = true; return; }
                    continue;
                }
                object cur = top.Current;
                var nested = cur as IEnumerator;
                if (nested != null) { c.m_Stack.Push(nested); continue; }
                c.m_Wait = cur;
                c.m_ResumeFrame = cur is WaitForEndOfFrame && s_InFrame ? Time.frameCount : Time.frameCount + 1;
                var wfs = cur as WaitForSeconds;
                if (wfs != null) c.m_ResumeTime = Time.time + wfs.m_Seconds;
                return;
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            s_Invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = Time.time + time, Rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_Invokes.RemoveAll(i => i.Owner == (object)owner && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return s_Invokes.Any(i => i.Owner == (object)owner && (method == null || i.Method == method));
        }

        static void RunInvokes()
        {
            foreach (var i in s_Invokes.ToArray())
            {
                if (i.Owner.m_Destroyed) { s_Invokes.Remove(i); continue; }
                if (Time.time + 1e-5f < i.Time || !s_Invokes.Contains(i)) continue;
                if (i.Rate > 0) i.Time += i.Rate; else s_Invokes.Remove(i);
                CallMessage(i.Owner, i.Method, null);
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            var go = obj as GameObject;
            if (go != null) { DestroyGameObject(go); return; }
            var c = obj as Component;
            if (c != null)
            {
                if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
                DestroyComponent(c);
                if (c.m_GameObject != null) RemoveRef(c.m_GameObject.m_Components, c);
                return;
            }
            if (obj is ScriptableObject)
            {
                CallMessage(obj, "OnDisable", null);
                CallMessage(obj, "OnDestroy", null);
            }
            obj.m_Destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            Deactivate(c);
            var mb = c as MonoBehaviour;
            if (mb != null)
            {
                CancelInvoke(mb, null);
                if (mb.m_Awoken) CallMessage(mb, "OnDestroy", null);
            }
            c.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            foreach (var child in go.transform.m_Children.ToArray()) DestroyGameObject(child.gameObject);
            foreach (var c in go.m_Components.ToArray())
                if (!c.m_Destroyed) DestroyComponent(c);
            go.m_Destroyed = true;
            var t = go.transform;
            if (t.m_Parent != null) RemoveRef(t.m_Parent.m_Children, t);
            RemoveRef(s_Roots, t);
            RemoveRef(s_GameObjects, go);
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation, Type asked = null)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
            {
                // A placeholder's own lookup by a blank name (Placeholders.MissingOriginal).
                original = Placeholders.MissingOriginal(asked ?? typeof(Object), s_Messaging.Count == 0 ? null : s_Messaging[s_Messaging.Count - 1]);
                if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var srcGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (srcGo == null)
            {
                var type = original.GetType();
                var copyCtor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { type }, null);
                Object copy;
                if (copyCtor != null) copy = (Object)copyCtor.Invoke(new object[] { original });
                else
                {
                    copy = (Object)(type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                        ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type));
                    CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
                }
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) { CallMessage(copy, "Awake", null); CallMessage(copy, "OnEnable", null); }
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(srcGo, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component) CopyComponent((Component)pair.Key, (Component)pair.Value, map);
            root.name = srcGo.name + "(Clone)";
            if (parent != null) root.transform.SetParent(parent, worldPositionStays);
            else Placeholders.CopiedAtRoot(root);
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            RefreshActive(root);
            if (original is GameObject) return root;
            Object result;
            return map.TryGetValue(original, out result) ? result : null;
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform, false);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.m_Placeholder = src.m_Placeholder;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = CreateComponent(c.GetType());
                nc.m_GameObject = go;
                go.m_Components.Add(nc);
                map[c] = nc;
            }
            foreach (var child in src.transform.m_Children)
            {
                var cg = CopyTree(child.gameObject, map);
                RemoveRef(s_Roots, cg.transform);
                cg.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(cg.transform);
            }
            return go;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
        {
            var st = src as Transform;
            if (st != null)
            {
                var dt = (Transform)dst;
                dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
                var sr = st as RectTransform;
                if (sr != null)
                {
                    var dr = (RectTransform)dt;
                    dr.anchorMin = sr.anchorMin; dr.anchorMax = sr.anchorMax; dr.pivot = sr.pivot; dr.sizeDelta = sr.sizeDelta;
                }
                return;
            }
            CopyFields(src, dst, map, 0);
            var sb = src as Behaviour;
            if (sb != null) ((Behaviour)dst).enabled = sb.enabled;
        }

        static readonly Assembly s_Engine = typeof(Object).Assembly;

        /// Copies the serialized fields (public or [SerializeField]; every field of engine types) from src to
        /// dst, remapping references to objects inside the copied hierarchy.
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
                 && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == s_Engine;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly && !engine) continue;
                    if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    object v;
                    if (TryCopyValue(f.GetValue(src), f.FieldType, map, depth, engine, out v)) f.SetValue(dst, v);
                }
            }
        }

        static bool TryCopyValue(object value, Type type, Dictionary<Object, Object> map, int depth, bool engine, out object result)
        {
            result = value;
            if (typeof(Delegate).IsAssignableFrom(type)) return false;
            // A null field of a [Serializable] class type stays null in the copy; Unity's
            // serializer has no null for such plain classes and gives the instantiated copy a new
            // default instance instead.
            if (value == null) return true;
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType) return true;
            var obj = value as Object;
            if (obj != null)
            {
                Object mapped;
                if (map.TryGetValue(obj, out mapped)) result = mapped;
                return true;
            }
            if (depth > 10) return false;
            var array = value as Array;
            if (array != null && type.IsArray)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object e;
                    if (!TryCopyValue(array.GetValue(i), type.GetElementType(), map, depth + 1, engine, out e)) return false;
                    copy.SetValue(e, i);
                }
                result = copy;
                return true;
            }
            var vt = value.GetType();
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = vt.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(vt);
                foreach (var item in (IList)value)
                {
                    object e;
                    if (!TryCopyValue(item, et, map, depth + 1, engine, out e)) return false;
                    list.Add(e);
                }
                result = list;
                return true;
            }
            if (vt.IsDefined(typeof(SerializableAttribute), false) && !vt.IsGenericType && vt.Assembly != typeof(object).Assembly)
            {
                object copy;
                try { copy = Activator.CreateInstance(vt, true); }
                catch (MissingMethodException) { copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt); }
                CopyFields(value, copy, map, depth + 1);
                result = copy;
                return true;
            }
            return false;
        }
    }
}
