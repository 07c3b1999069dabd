// Stand-in for Xamarin.Essentials, whose build for this runtime throws from DeviceInfo, Permissions and Geolocation: the members the app calls.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// DeviceInfo.Platform and DevicePlatform match the library's use here, but
    /// StorageWrite.RequestAsync gives back Status just as CheckStatusAsync does and never asks
    /// anyone, unlike Xamarin.Essentials, where a request on a phone can show the user a permission
    /// prompt.
    /// </summary>
    public static class DeviceInfo
    {
        /// <summary>
        /// The platform that the Xamarin.Forms platform runs as.
        /// </summary>
        public static DevicePlatform Platform => new DevicePlatform(Xamarin.Forms.Device.RuntimePlatform);
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string devicePlatform;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public DevicePlatform(string devicePlatform)
        {
            this.devicePlatform = devicePlatform;
        }

        public bool Equals(DevicePlatform other) => string.Equals(devicePlatform, other.devicePlatform, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => devicePlatform == null ? 0 : devicePlatform.GetHashCode();

        public override string ToString() => devicePlatform ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();

            public abstract Task<PermissionStatus> RequestAsync();
        }

        /// <summary>
        /// Granted, as on a phone whose user allowed it; only a test sets another Status.
        /// </summary>
        public class StorageWrite : BasePermission
        {
            public static PermissionStatus Status { get; set; } = PermissionStatus.Granted;

            public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(Status);

            public override Task<PermissionStatus> RequestAsync() => Task.FromResult(Status);
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return new TPermission().CheckStatusAsync();
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return new TPermission().RequestAsync();
        }
    }

    public enum GeolocationAccuracy
    {
        Default,
        Lowest,
        Low,
        Medium,
        High,
        Best
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }

        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Accuracy { get; set; }
        public double? Speed { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>
        /// There is no location provider behind Xamarin.Essentials here: the GPS device is the
        /// geolocator's.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            // This stub fails on every call, whatever the request; in Xamarin.Essentials this call
            // returns a location where the device has a provider, and throws this exception only
            // where the feature is not supported.
            throw new FeatureNotSupportedException("No location provider on this machine.");
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
    }

    public class PermissionException : UnauthorizedAccessException
    {
    }
}
