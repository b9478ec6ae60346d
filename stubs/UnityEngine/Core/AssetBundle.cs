// Unity engine stand-in: AssetBundle, AssetBundleManifest, Hash128 and Caching, reading the stand-ins'
// own bundle format (the game-server stand-in's download service writes it): a bundle is UTF-8 JSON,
//   {"name": "<bundle name>", "assets": [{"name": "<asset path>", "type": "<type>", "bytes": "<base64>", "subAssets": ["<name>"]}]}
// An asset with bytes is data: a TextAsset holds them, an AssetBundleManifest or a ScriptableObject is
// read from them as JSON (Unity's field names, as JsonUtility). An asset without bytes is art, listed by
// name only. Art asked of a bundle, listed or not, is answered with a blank placeholder (Placeholders).
// A manifest bundle holds one data asset "AssetBundleManifest":
//   {"bundles": [{"name": "<bundle name>", "hash": "<32 hex digits>", "dependencies": ["<bundle name>"]}]}
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        class Entry
        {
            public string Path;
            public Type Type;
            public byte[] Bytes;
            public string[] SubAssets;
        }

        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();

        readonly List<Entry> m_Entries = new List<Entry>();
        // Assets already handed out, so that asking twice gives the same object (as Unity does).
        readonly Dictionary<string, Object> m_Made = new Dictionary<string, Object>();

        /// Reads a bundle file of the stand-ins' format; null (with Unity's error) for anything else, or
        /// when a bundle of the same name is loaded already.
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            var bundle = new AssetBundle();
            try
            {
                using (var doc = JsonDocument.Parse(binary ?? new byte[0]))
                {
                    var root = doc.RootElement;
                    bundle.name = root.GetProperty("name").GetString();
                    foreach (var a in root.GetProperty("assets").EnumerateArray())
                    {
                        JsonElement v;
                        var entry = new Entry { Path = a.GetProperty("name").GetString(), Type = TypeNamed(a.GetProperty("type").GetString()) };
                        if (a.TryGetProperty("bytes", out v)) entry.Bytes = Convert.FromBase64String(v.GetString());
                        entry.SubAssets = a.TryGetProperty("subAssets", out v) ? v.EnumerateArray().Select(s => s.GetString()).ToArray() : new string[0];
                        bundle.m_Entries.Add(entry);
                    }
                }
            }
            catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException || e is FormatException)
            {
                Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'.");
                return null;
            }
            if (s_Loaded.Any(b => b.name == bundle.name))
            {
                Debug.LogError("The AssetBundle 'Memory' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            s_Loaded.Add(bundle);
            return bundle;
        }

        /// An asset type by the name the bundle gives: an engine type by its short name, else a full name.
        static Type TypeNamed(string name)
        {
            var t = typeof(Object).Assembly.GetType("UnityEngine." + name) ?? typeof(Object).Assembly.GetType(name);
            if (t != null) return t;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                if ((t = assembly.GetType(name)) != null) return t;
            throw new InvalidOperationException("no type " + name);
        }

        /// Unity finds an asset by its path in the bundle or by its file name, with or without the extension.
        Entry Find(string name)
        {
            return m_Entries.FirstOrDefault(e => string.Equals(e.Path, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetFileName(e.Path), name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetFileNameWithoutExtension(e.Path), name, StringComparison.OrdinalIgnoreCase));
        }

        public string[] GetAllAssetNames() { return m_Entries.Select(e => e.Path.ToLowerInvariant()).ToArray(); }

        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
        public Object LoadAsset(string name, Type type)
        {
            var entry = Find(name);
            if (entry != null && entry.Bytes != null) return type.IsAssignableFrom(entry.Type) ? Made(entry, entry.Type) : null;
            if (!Placeholders.IsArt(type)) return null;
            // Art is not written: the asset asked for stands in blank, of the type asked.
            return Made(entry ?? new Entry { Path = name, Type = type }, type);
        }

        Object Made(Entry entry, Type type)
        {
            string key = entry.Path.ToLowerInvariant() + "|" + type.FullName;
            Object made;
            if (m_Made.TryGetValue(key, out made) && made != null) return made;
            made = entry.Bytes == null ? Placeholders.Make(type, Path.GetFileNameWithoutExtension(entry.Path), "AssetBundle '" + name + "'") : Read(entry);
            m_Made[key] = made;
            return made;
        }

        static Object Read(Entry entry)
        {
            Object asset;
            if (entry.Type == typeof(TextAsset)) asset = new TextAsset(entry.Bytes);
            else if (entry.Type == typeof(AssetBundleManifest)) asset = new AssetBundleManifest(Encoding.UTF8.GetString(entry.Bytes));
            else if (typeof(ScriptableObject).IsAssignableFrom(entry.Type))
            {
                asset = ScriptableObject.CreateInstance(entry.Type);
                JsonUtility.FromJsonOverwrite(Encoding.UTF8.GetString(entry.Bytes), asset);
            }
            else throw new InvalidOperationException("no data form for " + entry.Type.FullName);
            asset.name = Path.GetFileNameWithoutExtension(entry.Path);
            return asset;
        }

        /// The main asset and the sub-assets the bundle lists for it (an atlas's sprites), of the type asked.
        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object { return LoadAssetWithSubAssets(name, typeof(T)).Cast<T>().ToArray(); }
        public Object[] LoadAssetWithSubAssets(string name, Type type)
        {
            var entry = Find(name);
            var found = new List<Object>();
            var asset = LoadAsset(name, type);
            if (asset != null) found.Add(asset);
            if (entry != null && entry.Bytes == null && Placeholders.IsArt(type))
                foreach (var sub in entry.SubAssets)
                    found.Add(Made(new Entry { Path = entry.Path + "/" + sub, Type = type }, type));
            return found.ToArray();
        }
        public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name) { return Finished(LoadAssetWithSubAssets(name, typeof(T))); }

        /// Every listed asset of the type asked.
        public Object[] LoadAllAssets(Type type)
        {
            return m_Entries.Where(e => type.IsAssignableFrom(e.Type)).Select(e => Made(e, e.Type)).ToArray();
        }
        public AssetBundleRequest LoadAllAssetsAsync<T>() { return Finished(LoadAllAssets(typeof(T))); }

        public AssetBundleRequest LoadAssetAsync<T>(string name)
        {
            var asset = LoadAsset(name, typeof(T));
            return Finished(asset == null ? new Object[0] : new[] { asset });
        }

        static AssetBundleRequest Finished(Object[] assets)
        {
            var r = new AssetBundleRequest { m_Assets = assets };
            r.Finish();
            return r;
        }

        /// Unloads the bundle; with unloadAllLoadedObjects the assets taken from it are destroyed too.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (var asset in m_Made.Values) DestroyImmediate(asset);
            m_Made.Clear();
            s_Loaded.Remove(this);
            m_Destroyed = true;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object[] m_Assets = new Object[0];
        public Object asset { get { return m_Assets.FirstOrDefault(); } }
        public Object[] allAssets { get { return m_Assets; } }
    }

    public class AssetBundleManifest : Object
    {
        class Info
        {
            public Hash128 Hash;
            public string[] Dependencies;
        }

        readonly Dictionary<string, Info> m_Bundles = new Dictionary<string, Info>();
        readonly List<string> m_Order = new List<string>();

        internal AssetBundleManifest(string json)
        {
            using (var doc = JsonDocument.Parse(json))
                foreach (var b in doc.RootElement.GetProperty("bundles").EnumerateArray())
                {
                    string bundle = b.GetProperty("name").GetString();
                    m_Order.Add(bundle);
                    m_Bundles[bundle] = new Info
                    {
                        Hash = Hash128.Parse(b.GetProperty("hash").GetString()),
                        Dependencies = b.GetProperty("dependencies").EnumerateArray().Select(d => d.GetString()).ToArray()
                    };
                }
        }

        public string[] GetAllAssetBundles() { return m_Order.ToArray(); }

        /// The stand-ins' bundles have no variants.
        public string[] GetAllAssetBundlesWithVariant() { return new string[0]; }

        /// The bundle's dependencies, direct and indirect; none for a bundle the manifest does not list.
        public string[] GetAllDependencies(string assetBundleName)
        {
            var all = new List<string>();
            var next = new Queue<string>(new[] { assetBundleName });
            while (next.Count > 0)
            {
                Info info;
                if (!m_Bundles.TryGetValue(next.Dequeue(), out info)) continue;
                foreach (var d in info.Dependencies)
                    if (d != assetBundleName && !all.Contains(d)) { all.Add(d); next.Enqueue(d); }
            }
            return all.ToArray();
        }

        /// The bundle's hash; an invalid (zero) hash for a bundle the manifest does not list.
        public Hash128 GetAssetBundleHash(string assetBundleName)
        {
            Info info;
            return m_Bundles.TryGetValue(assetBundleName, out info) ? info.Hash : new Hash128();
        }
    }

    /// A bundle's version hash (32 hex digits in the manifest).
    public struct Hash128
    {
        uint u0, u1, u2, u3;
        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3) { u0 = u32_0; u1 = u32_1; u2 = u32_2; u3 = u32_3; }
        public static Hash128 Parse(string hashString)
        {
            hashString = (hashString ?? "").PadRight(32, '0');
            return new Hash128(Convert.ToUInt32(hashString.Substring(0, 8), 16), Convert.ToUInt32(hashString.Substring(8, 8), 16),
                Convert.ToUInt32(hashString.Substring(16, 8), 16), Convert.ToUInt32(hashString.Substring(24, 8), 16));
        }
    }

    /// No bundle cache is kept (WWW.LoadFromCacheOrDownload downloads each time), so nothing counts as cached.
    public static class Caching
    {
        public static bool ready { get { return true; } }
        public static bool IsVersionCached(string url, Hash128 hash) { return false; }
        public static bool ClearCache() { return true; }
    }
}
