// Unity engine stand-in: Resources.Load of the assets EngineLoop.AddResource put at a path, else from the
// folder Application.dataPath/Resources (a TextAsset from any file there; a Texture2D or Sprite from
// .png/.jpg; null where there is no such file), and AssetBundle
// loading, which reports an error where no bundle file exists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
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
            return file == null ? null : FromFile(file, systemTypeInstance);
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var dir = Path.Combine(folder, path);
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).Select(f => FromFile(f, systemTypeInstance)).Where(o => o != null).ToArray();
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest { m_Asset = Load(path, type) };
            r.Finish();
            return r;
        }

        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); GC.Collect(); return op; }
    }

    public class AssetBundle : Object
    {
        string m_Path;
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();

        /// A bundle file is opened but its contents are not read: this engine has no asset format, so every
        /// asset asked of a bundle is reported missing.
        public static AssetBundle LoadFromFile(string path)
        {
            if (path == null || !File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            var b = new AssetBundle { m_Path = path, name = Path.GetFileName(path) };
            s_Loaded.Add(b);
            return b;
        }
        public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path); }
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset) { return LoadFromFile(path); }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var r = new AssetBundleCreateRequest { m_Bundle = LoadFromFile(path) };
            r.Finish();
            return r;
        }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) { return LoadFromFileAsync(path); }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            if (binary == null || binary.Length == 0) { Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'."); return null; }
            var b = new AssetBundle { name = "Memory" };
            s_Loaded.Add(b);
            return b;
        }

        public bool Contains(string name) { return false; }
        public string[] GetAllAssetNames() { return new string[0]; }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
        public Object LoadAsset(string name, Type type)
        {
            Debug.LogError("The AssetBundle '" + this.name + "' has no asset '" + name + "'.");
            return null;
        }
        public Object[] LoadAssetWithSubAssets(string name) { return LoadAssetWithSubAssets(name, typeof(Object)); }
        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object { return LoadAssetWithSubAssets(name, typeof(T)).Cast<T>().ToArray(); }
        public Object[] LoadAssetWithSubAssets(string name, Type type)
        {
            var asset = LoadAsset(name, type);
            return asset == null ? new Object[0] : new[] { asset };
        }
        public AssetBundleRequest LoadAssetWithSubAssetsAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }
        public AssetBundleRequest LoadAssetWithSubAssetsAsync(string name, Type type) { return LoadAssetAsync(name, type); }
        public Object[] LoadAllAssets() { return new Object[0]; }
        public Object[] LoadAllAssets(Type type) { return new Object[0]; }

        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var r = new AssetBundleRequest { m_Asset = LoadAsset(name, type) };
            r.Finish();
            return r;
        }
        public AssetBundleRequest LoadAllAssetsAsync() { return LoadAllAssetsAsync(typeof(Object)); }
        public AssetBundleRequest LoadAllAssetsAsync<T>() { return LoadAllAssetsAsync(typeof(T)); }
        public AssetBundleRequest LoadAllAssetsAsync(Type type) { var r = new AssetBundleRequest(); r.Finish(); return r; }

        public void Unload(bool unloadAllLoadedObjects) { s_Loaded.Remove(this); m_Destroyed = true; }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle m_Bundle;
        public AssetBundle assetBundle { get { return m_Bundle; } }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset { get { return m_Asset; } }
        public Object[] allAssets { get { return m_Asset == null ? new Object[0] : new[] { m_Asset }; } }
    }

    public class AssetBundleManifest : Object
    {
        public string[] GetAllAssetBundles() { return new string[0]; }
        public string[] GetAllAssetBundlesWithVariant() { return new string[0]; }
        public string[] GetAllDependencies(string assetBundleName) { return new string[0]; }
        public Hash128 GetAssetBundleHash(string assetBundleName) { return new Hash128(); }
    }

    public struct Hash128
    {
        public uint u0, u1, u2, u3;
        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3) { u0 = u32_0; u1 = u32_1; u2 = u32_2; u3 = u32_3; }
        public bool isValid { get { return (u0 | u1 | u2 | u3) != 0; } }
        public override string ToString() { return u0.ToString("x8") + u1.ToString("x8") + u2.ToString("x8") + u3.ToString("x8"); }
        public static Hash128 Parse(string hashString)
        {
            hashString = (hashString ?? "").PadRight(32, '0');
            return new Hash128(Convert.ToUInt32(hashString.Substring(0, 8), 16), Convert.ToUInt32(hashString.Substring(8, 8), 16),
                Convert.ToUInt32(hashString.Substring(16, 8), 16), Convert.ToUInt32(hashString.Substring(24, 8), 16));
        }
    }

    public static class Caching
    {
        public static bool ready { get { return true; } }
        public static bool IsVersionCached(string url, int version) { return false; }
        public static bool IsVersionCached(string url, Hash128 hash) { return false; }
        public static bool ClearCache() { return true; }
        public static bool CleanCache() { return true; }
    }
}
