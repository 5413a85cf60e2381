// Stand-in for Xamarin.Essentials Preferences: values kept in a JSON file per shared name in the app data folder.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object gate = new object();

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, null);

        public static bool Get(string key, bool defaultValue) => Get(key, defaultValue, null);

        public static void Set(string key, string value) => Set(key, value, null);

        public static void Set(string key, bool value) => Set(key, value, null);

        public static void Clear() => Change(null, values => values.Clear());

        internal static T Get<T>(string key, T defaultValue, string sharedName)
        {
            lock (gate)
            {
                return Load(sharedName).TryGetValue(key, out var value) && value != null ? (T)Convert.ChangeType(value, typeof(T)) : defaultValue;
            }
        }

        internal static void Set<T>(string key, T value, string sharedName) => Change(sharedName, values =>
        {
            if (value == null)
            {
                values.Remove(key);
            }
            else
            {
                values[key] = value;
            }
        });

        static void Change(string sharedName, Action<Dictionary<string, object>> change)
        {
            lock (gate)
            {
                var values = Load(sharedName);
                change(values);
                File.WriteAllText(PathOf(sharedName), JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        static Dictionary<string, object> Load(string sharedName)
        {
            var path = PathOf(sharedName);
            return File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) : new Dictionary<string, object>();
        }

        static string PathOf(string sharedName) => Path.Combine(FileSystem.AppDataDirectory, (sharedName ?? "preferences") + ".json");
    }
}
