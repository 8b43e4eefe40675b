// Stand-in for Xamarin.Essentials' Preferences, SecureStorage and VersionTracking, kept in the
// device folder that Platform.Init names.
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        internal static FileStore Store { get; set; }

        public static bool ContainsKey(string key) => Store.TryGet(key, out _);

        public static void Remove(string key) => Store.Set(key, null);

        public static string Get(string key, string defaultValue) => Store.TryGet(key, out var value) ? value : defaultValue;

        public static bool Get(string key, bool defaultValue) => Store.TryGet(key, out var value) ? bool.Parse(value) : defaultValue;

        public static int Get(string key, int defaultValue) => Store.TryGet(key, out var value) ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;

        public static DateTime Get(string key, DateTime defaultValue) =>
            Store.TryGet(key, out var value) ? DateTime.FromBinary(long.Parse(value, CultureInfo.InvariantCulture)) : defaultValue;

        public static void Set(string key, string value) => Store.Set(key, value);

        public static void Set(string key, bool value) => Store.Set(key, value.ToString());

        public static void Set(string key, int value) => Store.Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, DateTime value) => Store.Set(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));
    }

    public static class SecureStorage
    {
        internal static FileStore Store { get; set; }

        public static Task<string> GetAsync(string key) => Task.FromResult(Store.TryGet(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // The value is written as plain text to the JSON file, whereas Xamarin.Essentials
            // keeps it encrypted through the platform keystore or keychain.
            Store.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var existed = Store.TryGet(key, out _);
            Store.Set(key, null);
            return existed;
        }
    }

    public static class VersionTracking
    {
        private const string VersionsKey = "versions";

        public static string CurrentVersion { get; private set; }
        public static string CurrentBuild { get; private set; }
        public static bool IsFirstLaunchEver { get; private set; }

        internal static void Track(FileStore store, IPlatformActions actions)
        {
            CurrentVersion = actions.AppVersion;
            CurrentBuild = actions.AppBuild;
            IsFirstLaunchEver = !store.TryGet(VersionsKey, out var stored);
            var versions = IsFirstLaunchEver ? new string[0] : JsonConvert.DeserializeObject<string[]>(stored);
            // Only the version list is kept. Xamarin.Essentials also records each build, but
            // builds are never stored here.
            if (!versions.Contains(CurrentVersion))
            {
                store.Set(VersionsKey, JsonConvert.SerializeObject(versions.Concat(new[] { CurrentVersion })));
            }
        }
    }
}
