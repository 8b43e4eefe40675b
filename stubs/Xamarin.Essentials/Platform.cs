// Stand-in for Xamarin.Essentials, whose netstandard build throws on every call. The phone
// stand-in brings it to life with Platform.Init, as an Android head does: it hands over the device
// folder, where preferences, secure storage and version history are kept, and the actions of the
// operating system (opening links, dialing, the settings screen, the contact picker).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// What the operating system does for the app.
    /// </summary>
    public interface IPlatformActions
    {
        string AppVersion { get; }
        string AppBuild { get; }
        Task OpenAsync(string uri);
        void Dial(string number);
        void ShowSettings();
        Task<Contact> PickContactAsync();
    }

    public static class Platform
    {
        internal static IPlatformActions Actions { get; private set; }
        internal static string DeviceFolder { get; private set; }

        public static void Init(string deviceFolder, IPlatformActions actions)
        {
            DeviceFolder = deviceFolder;
            Actions = actions;
            Preferences.Store = new FileStore(Path.Combine(deviceFolder, "preferences.json"));
            SecureStorage.Store = new FileStore(Path.Combine(deviceFolder, "securestorage.json"));
            VersionTracking.Track(new FileStore(Path.Combine(deviceFolder, "versiontracking.json")), actions);
        }
    }

    /// <summary>
    /// A dictionary of strings saved to one JSON file on each change.
    /// </summary>
    internal class FileStore
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _values;

        public FileStore(string path)
        {
            _path = path;
            _values = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        public bool TryGet(string key, out string value)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out value);
            }
        }

        public void Set(string key, string value)
        {
            lock (_values)
            {
                if (value == null)
                {
                    _values.Remove(key);
                }
                else
                {
                    _values[key] = value;
                }

                File.WriteAllText(_path, JsonConvert.SerializeObject(_values, Formatting.Indented));
            }
        }
    }
}
