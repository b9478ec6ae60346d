// Unity engine stand-in: UnityEngine.SceneManagement. A scene is a name; loading one runs through the
// frame loop (progress to 0.9, activation when allowed), destroys the objects of the old scene that
// DontDestroyOnLoad did not keep, then builds the new scene's objects with the builder the start program
// or a test registered for that name (EngineLoop-side: SceneManager.RegisterScene); a scene with none is
// art not written, made blank (Placeholders.BlankScene).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        public int handle { get { return m_Handle; } }
        public string name { get { return SceneManager.Info(m_Handle) != null ? SceneManager.Info(m_Handle).Name : null; } }
        /// <summary>
        /// The path is always built from the name under Assets/Scenes; Unity instead returns the
        /// scene's real asset path from the build settings.
        /// </summary>
        public string path { get { return name == null ? "" : "Assets/Scenes/" + name + ".unity"; } }
        public bool isLoaded { get { return SceneManager.Info(m_Handle) != null && SceneManager.Info(m_Handle).Loaded; } }
        public bool IsValid() { return SceneManager.Info(m_Handle) != null; }

        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            return EngineLoop.Roots().Select(t => t.gameObject).Where(g => g.m_Scene.m_Handle == h && !g.m_DontDestroyOnLoad).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
        public override bool Equals(object other) { return other is Scene && ((Scene)other).m_Handle == m_Handle; }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        internal class SceneInfo { public string Name; public int BuildIndex; public bool Loaded; }

        static readonly Dictionary<int, SceneInfo> s_Infos = new Dictionary<int, SceneInfo>();
        static readonly List<string> s_BuildScenes = new List<string>();
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static readonly List<Load> s_Loads = new List<Load>();
        static int s_NextHandle;
        static Scene s_Active;

        class Load { public AsyncOperation Op; public string Name; public LoadSceneMode Mode; public int Frames; }

        /// Frames a load takes to reach progress 0.9.
        public const int LoadFrames = 3;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager() { ResetState(); }

        internal static SceneInfo Info(int handle) { SceneInfo i; return s_Infos.TryGetValue(handle, out i) ? i : null; }

        /// Not Unity API: names a scene of the build (its build index is the order of registration) and the
        /// code that creates its objects when it loads. Scenes without it load blank (Placeholders.BlankScene).
        public static void RegisterScene(string name, Action build = null)
        {
            if (!s_BuildScenes.Contains(name)) s_BuildScenes.Add(name);
            s_Builders[name] = build;
        }

        internal static void ResetState()
        {
            s_Infos.Clear();
            s_Loads.Clear();
            s_BuildScenes.Clear();
            s_Builders.Clear();
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
            s_Active = NewScene("Main", 0);
            s_Infos[s_Active.m_Handle].Loaded = true;
        }

        static Scene NewScene(string name, int buildIndex)
        {
            var s = new Scene(++s_NextHandle);
            s_Infos[s.m_Handle] = new SceneInfo { Name = name, BuildIndex = buildIndex };
            return s;
        }

        public static Scene GetActiveScene() { return s_Active; }

        public static Scene GetSceneByName(string name)
        {
            foreach (var kv in s_Infos) if (kv.Value.Loaded && kv.Value.Name == name) return new Scene(kv.Key);
            return default(Scene);
        }

        static string NameOf(int index)
        {
            if (index < 0 || index >= s_BuildScenes.Count)
            {
                Debug.LogError("Scene with build index: " + index + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            return s_BuildScenes[index];
        }

        /// Loads on the next frame, as Unity does.
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        /// <summary>
        /// Unity loads such a scene on the next frame; here it joins the queue of asynchronous
        /// loads, so it takes LoadFrames frames to reach 0.9 and one more tick before its objects
        /// exist.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { var n = NameOf(sceneBuildIndex); if (n != null) LoadScene(n, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { var n = NameOf(sceneBuildIndex); return n == null ? null : LoadSceneAsync(n, mode); }
        /// <summary>
        /// Any name is queued, and a name never registered loads as a blank scene; Unity instead
        /// logs an error and returns null for a scene not added to the build settings.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            s_Loads.Add(new Load { Op = op, Name = sceneName, Mode = mode });
            return op;
        }

        /// <summary>
        /// The scene's objects are destroyed and the operation is finished before it returns, while
        /// Unity completes an unload over later frames.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            Unload(scene);
            op.Finish();
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }

        static void Unload(Scene scene)
        {
            foreach (var go in scene.GetRootGameObjects()) EngineLoop.DestroyNow(go);
            var info = Info(scene.m_Handle);
            if (info == null) return;
            info.Loaded = false;
            s_Infos.Remove(scene.m_Handle);
            if (sceneUnloaded != null) sceneUnloaded(scene);
        }

        /// One frame of the pending loads: progress to 0.9 over LoadFrames frames, then (once
        /// allowSceneActivation) the old scene goes, the new one is built and the operation is done.
        internal static void Tick()
        {
            foreach (var load in s_Loads.ToArray())
            {
                if (load.Frames < LoadFrames)
                {
                    load.Frames++;
                    load.Op.m_Progress = load.Frames == LoadFrames ? 0.9f : 0.9f * load.Frames / LoadFrames;
                    continue;
                }
                if (!load.Op.allowSceneActivation) continue;
                s_Loads.Remove(load);
                int index = s_BuildScenes.IndexOf(load.Name);
                var scene = NewScene(load.Name, index);
                if (load.Mode == LoadSceneMode.Single)
                {
                    foreach (var kv in s_Infos.Where(kv => kv.Value.Loaded).ToArray()) Unload(new Scene(kv.Key));
                }
                s_Infos[scene.m_Handle].Loaded = true;
                var old = s_Active;
                if (load.Mode == LoadSceneMode.Single) s_Active = scene;
                Action build;
                if (!s_Builders.TryGetValue(load.Name, out build) || build == null)
                    build = () => Placeholders.BlankScene(load.Name);
                var prev = s_Active;
                s_Active = scene;
                try { build(); } catch (Exception e) { EngineLoop.Report(e); }
                s_Active = prev;
                if (load.Mode == LoadSceneMode.Single && activeSceneChanged != null) activeSceneChanged(old, scene);
                if (sceneLoaded != null) sceneLoaded(scene, load.Mode);
                load.Op.Finish();
            }
        }
    }
}
