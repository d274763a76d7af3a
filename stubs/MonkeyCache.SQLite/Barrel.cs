// Stand-in for MonkeyCache.SQLite (not served here): a cache of JSON entries with an expiry, in
// SQLite, in a folder named after ApplicationId under the device folder.
using System;
using System.IO;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Essentials;

namespace MonkeyCache.SQLite
{
    public class Barrel
    {
        static Barrel current;
        readonly string _folder;
        readonly SQLiteConnection _db;

        Barrel(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
            _db = new SQLiteConnection(Path.Combine(folder, "Barrel.sqlite"));
            _db.CreateTable<Entry>();
        }

        public static string ApplicationId { get; set; }

        public static Barrel Current
        {
            get
            {
                var folder = Path.Combine(FileSystem.AppDataDirectory, ApplicationId);
                if (current?._folder != folder) current = new Barrel(folder);
                return current;
            }
        }

        /// <summary>The stored data, expired or not; default when there is none.</summary>
        public T Get<T>(string key)
        {
            var entry = _db.Find<Entry>(key);
            return entry == null ? default(T) : JsonConvert.DeserializeObject<T>(entry.Data);
        }

        public void Add<T>(string key, T data, TimeSpan expireIn)
        {
            _db.InsertOrReplace(new Entry { Key = key, Data = JsonConvert.SerializeObject(data), Expires = DateTime.UtcNow + expireIn });
        }

        /// <summary>True when the entry has expired or there is none.</summary>
        public bool IsExpired(string key)
        {
            var entry = _db.Find<Entry>(key);
            return entry == null || entry.Expires < DateTime.UtcNow;
        }

        class Entry
        {
            [PrimaryKey]
            public string Key { get; set; }

            public string Data { get; set; }

            public DateTime Expires { get; set; }
        }
    }
}
