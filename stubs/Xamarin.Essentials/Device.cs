// Stand-in for Xamarin.Essentials' device facts and operating-system actions; the actions go to
// what the phone handed to Platform.Init.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => _name == other._name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    /// <summary>
    /// Every value here is fixed, and Platform is always Android, whereas Xamarin.Essentials reads
    /// these values from the running device.
    /// </summary>
    public static class DeviceInfo
    {
        public static string Manufacturer => "Stand-in";
        public static string Model => "Phone";
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string VersionString => "12";
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// This is a fixed 1080 by 2340 display at density 2.75, where Xamarin.Essentials measures
        /// the real screen.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340, 2.75);
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public static class Connectivity
    {
        /// <summary>
        /// Always Internet here, while Xamarin.Essentials reports the current network state.
        /// </summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => Platform.Actions.OpenAsync(uri);
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri) => Platform.Actions.OpenAsync(uri);
    }

    public static class AppInfo
    {
        public static void ShowSettingsUI() => Platform.Actions.ShowSettings();
    }

    public static class PhoneDialer
    {
        public static void Open(string number) => Platform.Actions.Dial(number);
    }

    public class ContactPhone
    {
        public ContactPhone(string phoneNumber)
        {
            PhoneNumber = phoneNumber;
        }

        public string PhoneNumber { get; }
    }

    public class Contact
    {
        public string DisplayName { get; set; }
        public List<ContactPhone> Phones { get; set; } = new List<ContactPhone>();
    }

    public static class Contacts
    {
        public static Task<Contact> PickContactAsync() => Platform.Actions.PickContactAsync();
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }
}
