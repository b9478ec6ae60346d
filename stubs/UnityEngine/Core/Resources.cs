// Unity engine stand-in: Resources.Load of the assets EngineLoop.AddResource put at a path, else from the
// folder Application.dataPath/Resources (a TextAsset from any file there; a Texture2D or Sprite from
// .png/.jpg). Where there is no such file, art (a prefab, sprite, material..., and an untyped load,
// which the code casts to a prefab) is a blank placeholder named after the path's last part, the
// same one for each load of the path; data (TextAsset) stays missing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Every load here finishes synchronously on the calling thread.
    /// </summary>
    public static class Resources
    {
        /// The resources folder: Application.dataPath/Resources.
        public static string folder { get { return Path.Combine(Application.dataPath, "Resources"); } }

        static string FindFile(string path)
        {
            var dir = Path.Combine(folder, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(path);
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
        }

        static Object FromFile(string file, Type type)
        {
            var ext = Path.GetExtension(file).ToLowerInvariant();
            bool image = ext == ".png" || ext == ".jpg" || ext == ".jpeg";
            Object result = null;
            if (image && (type.IsAssignableFrom(typeof(Texture2D)) || type == typeof(Sprite)))
            {
                var tex = new Texture2D(1, 1);
                tex.LoadImage(File.ReadAllBytes(file));
                result = type == typeof(Sprite) ? (Object)Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : tex;
            }
            else if (!image && type.IsAssignableFrom(typeof(TextAsset)))
                result = new TextAsset(File.ReadAllBytes(file));
            if (result != null) result.name = Path.GetFileNameWithoutExtension(file);
            return result;
        }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            var added = EngineLoop.FindResource(path, systemTypeInstance);
            if (added != null) return added;
            var file = FindFile(path);
            var found = file == null ? null : FromFile(file, systemTypeInstance);
            return found ?? Placeholder(path, systemTypeInstance == typeof(Object) ? typeof(GameObject) : systemTypeInstance);
        }

        static readonly Dictionary<string, Object> s_Placeholders = new Dictionary<string, Object>();

        static Object Placeholder(string path, Type type)
        {
            if (!Placeholders.IsArt(type)) return null;
            var key = type.FullName + ":" + path;
            Object o;
            if (s_Placeholders.TryGetValue(key, out o) && o != null) return o;
            o = Placeholders.Make(type, Path.GetFileName(path), "Resources.Load(\"" + path + "\")");
            s_Placeholders[key] = o;
            return o;
        }

        internal static void ResetState() { s_Placeholders.Clear(); }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var dir = Path.Combine(folder, path);
            if (!Directory.Exists(dir))
            {
                var placeholder = Placeholder(path, systemTypeInstance);
                // A missing folder gives a one-element array holding the art placeholder, where
                // Unity's LoadAll returns an empty array.
                return placeholder == null ? new Object[0] : new[] { placeholder };
            }
            return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).Select(f => FromFile(f, systemTypeInstance)).Where(o => o != null).ToArray();
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The request is finished before it is returned, so its asset is ready at once, where
            // Unity's ResourceRequest completes on a later frame.
            var r = new ResourceRequest { m_Asset = Load(path, type) };
            r.Finish();
            return r;
        }

        /// <summary>
        /// Does nothing in this stub, where Unity unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); GC.Collect(); return op; }
    }
}
