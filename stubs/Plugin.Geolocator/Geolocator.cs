// Stand-in for Xam.Plugin.Geolocator: the GPS device, whose fixes are reported to it by whoever plays the device.
using System;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        /// <summary>
        /// Speed in m/s.
        /// </summary>
        public double Speed { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public enum ActivityType
    {
        Other
    }

    public class ListenerSettings
    {
        public ActivityType ActivityType { get; set; }
        public bool AllowBackgroundUpdates { get; set; }
        public bool DeferLocationUpdates { get; set; }
        public double? DeferralDistanceMeters { get; set; }
        public TimeSpan? DeferralTime { get; set; }
        public bool ListenForSignificantChanges { get; set; }
        public bool PauseLocationUpdatesAutomatically { get; set; }
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static Geolocator Current { get; } = new Geolocator();
    }

    public class Geolocator
    {
        private Position lastPosition;

        public double DesiredAccuracy { get; set; }

        public bool IsListening { get; private set; }

        public event EventHandler<PositionEventArgs> PositionChanged;

        /// <summary>
        /// Every argument is ignored in this stub and no hardware starts; fixes come only from
        /// ReportPosition, whereas the plugin starts location updates with these settings.
        /// </summary>
        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
        {
            IsListening = true;
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            IsListening = false;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Answers the latest fix; before the first fix the request times out.
        /// </summary>
        public async Task<Position> GetPositionAsync(TimeSpan timeout)
        {
            if (lastPosition == null)
            {
                await Task.Delay(timeout);
                throw new TaskCanceledException("No GPS fix within the timeout.");
            }
            // This stub returns the last reported fix however old it is, whereas the plugin
            // requests a current one.
            return lastPosition;
        }

        public Task<Position> GetLastKnownLocationAsync()
        {
            return Task.FromResult(lastPosition);
        }

        /// <summary>
        /// A fix from the device: kept as the latest, and raised as PositionChanged while
        /// listening.
        /// </summary>
        public void ReportPosition(Position position)
        {
            lastPosition = position;
            if (IsListening)
            {
                PositionChanged?.Invoke(this, new PositionEventArgs(position));
            }
        }
    }
}
