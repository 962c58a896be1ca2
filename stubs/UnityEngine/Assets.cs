// Stand-in for the Unity engine's assets and downloads: Resources (read from the game's data
// folder), TextAsset, Texture2D (PNG decoded by StbImageSharp), Sprite, AudioClip,
// RuntimeAnimatorController, Material, Shader, WWW (real HTTP), AssetBundle (a zip archive whose
// entry names are the asset paths) and Caching. Sprites, audio clips, animator controllers and
// prefabs that the data folder does not hold are blank placeholders named after their path.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using StbImageSharp;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] _bytes;

        internal TextAsset(byte[] bytes) { _bytes = bytes; }

        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(_bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public override string ToString() { return text; }
    }

    public class Texture2D : Object
    {
        readonly Color32[] _pixels;

        public int width { get; private set; }
        public int height { get; private set; }

        Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
        }

        /// <summary>
        /// Decodes a PNG; pixel rows are kept bottom row first, as the engine gives them.
        /// </summary>
        internal static Texture2D FromPng(byte[] data)
        {
            ImageResult image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            Texture2D texture = new Texture2D(image.Width, image.Height);
            for (int y = 0; y < image.Height; y++)
            {
                int srcRow = (image.Height - 1 - y) * image.Width * 4;
                for (int x = 0; x < image.Width; x++)
                {
                    int i = srcRow + x * 4;
                    texture._pixels[y * image.Width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            }
            return texture;
        }

        public Color32[] GetPixels32() { return (Color32[])_pixels.Clone(); }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; } = new Rect(0f, 0f, 100f, 100f);
        public float pixelsPerUnit { get; private set; } = 100f;

        internal static Sprite Blank(string name) { return new Sprite { name = name }; }

        internal static Sprite FromTexture(string name, Texture2D texture)
        {
            return new Sprite { name = name, rect = new Rect(0f, 0f, texture.width, texture.height) };
        }
    }

    /// <summary>
    /// A blank clip lasts no time: a source playing it stops on the next frame.
    /// </summary>
    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class Material : Object
    {
        readonly Dictionary<int, float> _floats = new Dictionary<int, float>();

        public void SetFloat(int nameID, float value) { _floats[nameID] = value; }

        internal Material Copy()
        {
            Material m = new Material { name = name };
            foreach (KeyValuePair<int, float> kv in _floats) m._floats[kv.Key] = kv.Value;
            return m;
        }
    }

    public static class Shader
    {
        static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            int id;
            if (!_ids.TryGetValue(name, out id))
            {
                id = _ids.Count + 1;
                _ids[name] = id;
            }
            return id;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

        internal static void Unload() { _loaded.Clear(); }

        /// <summary>
        /// Loads the data file at this path (without extension) under the data folder: .json,
        /// .txt as a TextAsset, .png as a Texture2D; null when there is none.
        /// </summary>
        public static Object Load(string path)
        {
            Object asset;
            if (_loaded.TryGetValue(path, out asset)) return asset;
            string file = FindFile(path);
            if (file == null) return null;
            asset = FromFile(file);
            asset.name = Path.GetFileNameWithoutExtension(file);
            _loaded[path] = asset;
            return asset;
        }

        /// <summary>
        /// As Load; art that the data folder does not hold (sprites, audio clips, animator
        /// controllers, prefabs) comes as a blank placeholder named after the path.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            Object asset = Load(path);
            if (asset is T) return (T)asset;
            Object kept;
            if (_loaded.TryGetValue(path + "#" + typeof(T).Name, out kept)) return (T)kept;
            string name = path.Substring(path.LastIndexOf('/') + 1);
            Object made = null;
            if (typeof(T) == typeof(Sprite))
            {
                made = asset is Texture2D ? Sprite.FromTexture(name, (Texture2D)asset) : Sprite.Blank(name);
            }
            else if (typeof(T) == typeof(AudioClip)) made = new AudioClip { name = name };
            else if (typeof(T) == typeof(RuntimeAnimatorController)) made = new RuntimeAnimatorController { name = name };
            else if (typeof(T) == typeof(GameObject)) made = new GameObject(name, true);
            if (made != null) _loaded[path + "#" + typeof(T).Name] = made;
            return (T)made;
        }

        /// <summary>
        /// Every data file in this folder.
        /// </summary>
        public static Object[] LoadAll(string path)
        {
            string dir = Path.Combine(EngineHost.ResourcesPath, path.Trim('/'));
            if (!Directory.Exists(dir)) return new Object[0];
            string prefix = path.Trim('/');
            return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load(prefix + "/" + Path.GetFileNameWithoutExtension(f)))
                .Where(a => a != null).ToArray();
        }

        public static void UnloadAsset(Object asset)
        {
            foreach (string key in _loaded.Where(kv => kv.Value == asset).Select(kv => kv.Key).ToList())
            {
                _loaded.Remove(key);
            }
        }

        static string FindFile(string path)
        {
            string basePath = Path.Combine(EngineHost.ResourcesPath, path);
            foreach (string ext in new[] { ".json", ".txt", ".png" })
            {
                if (File.Exists(basePath + ext)) return basePath + ext;
            }
            return null;
        }

        internal static Object FromFile(string file)
        {
            return FromBytes(file, File.ReadAllBytes(file));
        }

        internal static Object FromBytes(string file, byte[] data)
        {
            return file.EndsWith(".png", StringComparison.OrdinalIgnoreCase)
                ? Texture2D.FromPng(data)
                : (Object)new TextAsset(data);
        }
    }

    public sealed class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> _entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        internal static AssetBundle FromZip(byte[] data)
        {
            AssetBundle bundle = new AssetBundle();
            using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    using (Stream s = entry.Open())
                    {
                        MemoryStream m = new MemoryStream();
                        s.CopyTo(m);
                        bundle._entries[entry.FullName] = m.ToArray();
                    }
                }
            }
            return bundle;
        }

        /// <summary>
        /// The asset at this path in the bundle, or null; a .png as a Texture2D, others as a
        /// TextAsset.
        /// </summary>
        public T LoadAsset<T>(string name) where T : Object
        {
            byte[] data;
            if (destroyed || !_entries.TryGetValue(name, out data)) return null;
            Object asset = Resources.FromBytes(name, data);
            asset.name = Path.GetFileNameWithoutExtension(name);
            return asset as T;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            _entries.Clear();
        }
    }

    public static class Caching
    {
        public static bool ready { get { return true; } }
    }

    /// <summary>
    /// An HTTP request, started at once: GET, or POST when a body is given. error is null on
    /// success, else the status ("404 Not Found") or the failure.
    /// </summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly Task _task;
        byte[] _bytes = new byte[0];
        string _error;
        AssetBundle _bundle;
        readonly string _cacheFile;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null) request.Content = new ByteArrayContent(postData);
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> h in headers)
                {
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        if (request.Content != null) request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    else
                    {
                        request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
            }
            _task = Send(request);
        }

        WWW(string url, string cacheFile)
        {
            _cacheFile = cacheFile;
            if (File.Exists(cacheFile))
            {
                _bytes = File.ReadAllBytes(cacheFile);
                _task = Task.CompletedTask;
            }
            else
            {
                _task = Send(new HttpRequestMessage(HttpMethod.Get, url));
            }
        }

        /// <summary>
        /// Downloads an asset bundle, or takes it from the cache kept under the save folder when
        /// this address was downloaded before with this version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            string dir = Path.Combine(Application.persistentDataPath, "BundleCache");
            Directory.CreateDirectory(dir);
            string key = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(url)));
            return new WWW(url, Path.Combine(dir, key + "." + version));
        }

        async Task Send(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage response = await _client.SendAsync(request).ConfigureAwait(false))
                {
                    _bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                    else if (_cacheFile != null)
                    {
                        File.WriteAllBytes(_cacheFile, _bytes);
                    }
                }
            }
            catch (Exception e)
            {
                _error = e is TaskCanceledException ? "Request timeout" : e.Message;
            }
        }

        internal void WaitForCompletion()
        {
            try { _task.Wait(); } catch (AggregateException) { }
        }

        public string error { get { WaitForCompletion(); return _error; } }
        public string text { get { WaitForCompletion(); return Encoding.UTF8.GetString(_bytes); } }

        public AssetBundle assetBundle
        {
            get
            {
                WaitForCompletion();
                if (_bundle == null && _error == null) _bundle = AssetBundle.FromZip(_bytes);
                return _bundle;
            }
        }

        public void Dispose()
        {
        }
    }
}
