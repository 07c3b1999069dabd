/*
 * Copies a fix from either of two location sources into one shape, so callers read both alike.
 * Xamarin.Essentials leaves altitude, accuracy and speed optional; a missing one becomes 0 here.
 */
using System;

namespace Race2
{
    /// <summary>
    /// One GPS fix as the race page reads it, whichever location source delivered it. Speed is in
    /// m/s.
    /// </summary>
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        public double Speed { get; set; }
        public DateTimeOffset Timestamp { get; set; }

        public Position(Xamarin.Essentials.Location location)
        {
            Latitude = location.Latitude;
            Longitude = location.Longitude;
            // So 0 also stands for unknown: a fix without an altitude reads as sea level.
            Altitude = location.Altitude ?? 0;
            Accuracy = location.Accuracy ?? 0;
            Speed = location.Speed ?? 0;
            Timestamp = location.Timestamp;
        }

        public Position(Plugin.Geolocator.Abstractions.Position position)
        {
            Latitude = position.Latitude;
            Longitude = position.Longitude;
            // This source's values are plain doubles, so they are copied as they are.
            Altitude = position.Altitude;
            Accuracy = position.Accuracy;
            Speed = position.Speed;
            Timestamp = position.Timestamp;
        }
    }
}
