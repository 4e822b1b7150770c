/*
 * Keeps one process-wide FileUrlCache for media files under the app data directory. Each URL is
 * stored under a SHA1 hash of the URL. Init must run before Get; it builds the cache, loads its
 * index, and subscribes to refreshes. Get returns whatever bytes are on disk now, and newly
 * downloaded content arrives later through ItemRefreshed.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using PeldaRia.Utils;

namespace Sydenor.Backend.Http
{
    public static class MediaCache
    {
        private static FileUrlCache cache;
        
        private static HashAlgorithm hashAlgorithm;

        private static WeakUIEvent<EventHandler<MediaCacheEventArgs>> itemRefreshed;
        /// <summary>
        /// Subscribers are kept in itemRefreshed, which MediaCache calls with the URL and the file
        /// bytes.
        /// </summary>
        public static event EventHandler<MediaCacheEventArgs> ItemRefreshed
        {
            add => itemRefreshed += value;
            remove => itemRefreshed -= value;
        }

        public static void Init()
        {
            hashAlgorithm = SHA1.Create();
            
            cache = new FileUrlCache(Path.Combine(Settings.AppConfig.DataDir, "mediacache"),
                                         TimeSpan.FromHours(10),
                                         TimeSpan.FromDays(90));
            // A URL that returned 404 is not requested again until the item is recreated, for
            // example after a restart.
            cache.RefreshNotFound = false;
            
            cache.Load();
            cache.ItemRefreshed += Cache_ItemRefreshed;
        }

        public static byte[] Get(string url)
        {
            var key = Hash(url);
            // For a URL not seen before, the download only starts here, so the file may not exist
            // yet.
            return FileUtils.ReadAllBytes(cache.GetAndRefresh(key, url));
        }

        private static string Hash(string url)
        {
            var bytes = Encoding.Default.GetBytes(url);
            // HashAlgorithm instances keep internal state, so calls from several threads are
            // serialized on the shared one.
            lock (hashAlgorithm)
            {
                bytes = hashAlgorithm.ComputeHash(bytes);
            }
            
            return StringUtils.BytesToString(bytes);
        }

        private static void Cache_ItemRefreshed(object sender, FileUrlCacheEventArgs e)
        {
            var bytes = FileUtils.ReadAllBytes(e.FilePath);
            // Empty or unreadable files are not reported.
            if (bytes == null || bytes.Length == 0)
                return;
            
            itemRefreshed?.Call(typeof(MediaCache), new MediaCacheEventArgs(e.Url, bytes));
        }
    }

    public class MediaCacheEventArgs : EventArgs
    {
        public readonly string Url;
        public readonly byte[] Data;

        public MediaCacheEventArgs(string url, byte[] data)
        {
            Url = url;
            Data = data;
        }
    }
}
