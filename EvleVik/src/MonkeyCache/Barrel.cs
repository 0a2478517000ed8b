using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace EvleVik.MonkeyCache.FileStore
{
    /// <summary>
    /// A file cache with an expiry per key, kept in CacheDirectory/ApplicationId. Downloads are
    /// stored under their URL as key; index.json holds each key's file name and expiry.
    /// </summary>
    public class Barrel
    {
        private const string IndexFileName = "index.json";
        private static readonly Lazy<Barrel> Lazy = new Lazy<Barrel>(() => new Barrel());
        private static readonly HttpClient HttpClient = new HttpClient();

        private readonly object _sync = new object();
        private readonly Dictionary<string, Entry> _index;

        /// <summary>
        /// Names the cache folder; set it before the first use of Current.
        /// </summary>
        public static string ApplicationId { get; set; } = string.Empty;

        public static Barrel Current => Lazy.Value;

        public virtual string CacheDirectory { get; }

        private string IndexPath => Path.Combine(CacheDirectory, IndexFileName);

        private Barrel()
        {
            if (string.IsNullOrWhiteSpace(ApplicationId))
                throw new InvalidOperationException("Barrel.ApplicationId must be set before Barrel.Current is used.");

            CacheDirectory = Path.Combine(FileSystem.CacheDirectory, ApplicationId);
            Directory.CreateDirectory(CacheDirectory);
            _index = LoadIndex();
        }

        /// <summary>
        /// True when the key is missing or its expiry has passed.
        /// </summary>
        public virtual bool IsExpired(string key)
        {
            if (string.IsNullOrEmpty(key)) return true;
            lock (_sync)
                return !_index.TryGetValue(key, out var entry) || entry.IsExpired;
        }

        /// <summary>
        /// Downloads the URL into the cache, replacing an earlier copy. Throws on a failed request
        /// and then keeps the earlier copy.
        /// </summary>
        public virtual async Task DownloadFileAsync(string url, TimeSpan expireIn)
        {
            if (string.IsNullOrEmpty(url)) throw new ArgumentNullException(nameof(url));

            var fileName = FileNameFor(url);
            var path = Path.Combine(CacheDirectory, fileName);
            // Each download writes its own part file, so the same URL can be fetched twice at once.
            var partPath = path + "." + Guid.NewGuid().ToString("N") + ".part";

            using (var response = await HttpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                using var input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                using var output = File.Create(partPath);
                await input.CopyToAsync(output).ConfigureAwait(false);
            }

            lock (_sync)
            {
                if (File.Exists(path)) File.Delete(path);
                File.Move(partPath, path);
                _index[url] = new Entry { File = fileName, ExpiresUtc = DateTime.UtcNow + expireIn };
                SaveIndex();
            }
        }

        /// <summary>
        /// Where the download of this URL is (or would be) kept.
        /// </summary>
        public virtual string DownloadedFilePath(string url)
        {
            lock (_sync)
                return Path.Combine(CacheDirectory, url != null && _index.TryGetValue(url, out var entry) ? entry.File : FileNameFor(url ?? string.Empty));
        }

        public virtual void EmptyExpired() => Remove(entry => entry.IsExpired);

        public virtual void EmptyAll() => Remove(entry => true);

        /// <summary>
        /// Total size in bytes of the files of the keys in the given state.
        /// </summary>
        public virtual long GetBarrelSize(CacheState state)
        {
            lock (_sync)
                return Select(state).Select(pair => Path.Combine(CacheDirectory, pair.Value.File))
                    .Where(File.Exists).Sum(path => new FileInfo(path).Length);
        }

        public virtual IEnumerable<string> GetKeys(CacheState state)
        {
            lock (_sync)
                return Select(state).Select(pair => pair.Key).ToList();
        }

        private IEnumerable<KeyValuePair<string, Entry>> Select(CacheState state) =>
            _index.Where(pair => state.HasFlag(pair.Value.IsExpired ? CacheState.Expired : CacheState.Active));

        private void Remove(Func<Entry, bool> predicate)
        {
            lock (_sync)
            {
                foreach (var pair in _index.Where(pair => predicate(pair.Value)).ToList())
                {
                    var path = Path.Combine(CacheDirectory, pair.Value.File);
                    try
                    {
                        if (File.Exists(path)) File.Delete(path);
                    }
                    catch (IOException ex)
                    {
                        // A file still open (playing) stays; its entry goes, so it is fetched again.
                        Console.WriteLine(ex.Message);
                    }

                    _index.Remove(pair.Key);
                }

                SaveIndex();
            }
        }

        private static string FileNameFor(string url)
        {
            using var md5 = MD5.Create();
            var hash = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", string.Empty);
            // The extension is kept so players can tell the media type from the file name.
            var extension = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? Path.GetExtension(uri.AbsolutePath) : string.Empty;
            return hash + extension;
        }

        private Dictionary<string, Entry> LoadIndex()
        {
            try
            {
                if (File.Exists(IndexPath))
                    return JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(IndexPath)) ?? new Dictionary<string, Entry>();
            }
            catch (Exception ex)
            {
                // An unreadable index starts the cache afresh; orphaned files are overwritten later.
                Console.WriteLine(ex.Message);
            }

            return new Dictionary<string, Entry>();
        }

        private void SaveIndex() => File.WriteAllText(IndexPath, JsonConvert.SerializeObject(_index, Formatting.Indented));

        private class Entry
        {
            public string File { get; set; }
            public DateTime ExpiresUtc { get; set; }

            [JsonIgnore]
            public bool IsExpired => ExpiresUtc <= DateTime.UtcNow;
        }
    }
}
