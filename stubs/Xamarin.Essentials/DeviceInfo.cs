// Stand-in for Xamarin.Essentials DeviceInfo and DeviceDisplay: the device is an Android phone whose screen stays on when asked.
using System;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => name == other.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name ?? "";

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string name;

        DeviceIdiom(string name) => this.name = name;

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");

        public bool Equals(DeviceIdiom other) => name == other.name;

        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name ?? "";

        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);

        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// This stub always reports Android, whatever the host runs on, whereas Xamarin.Essentials
        /// reports the real platform.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;

        /// <summary>
        /// Always Phone here, while Xamarin.Essentials reports the device's idiom.
        /// </summary>
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// This stub only stores the flag, whereas Xamarin.Essentials also keeps the screen on.
        /// </summary>
        public static bool KeepScreenOn { get; set; }
    }
}
