/*
 * Times one measured run inside Race2Page, bounded either by speeds or by a distance. Start begins
 * the stopwatch and records the starting altitude, time offset and GPS point; GpsUpdate then adds
 * the distance between fixes and folds each accuracy into a running mean. Stop freezes the
 * stopwatch, computes the corrected Millis and fills in the result the run type did not fix in
 * advance. Reset clears the measured values but keeps Type, speeds, EndDistance and Frequency for
 * the next run.
 */
using FFImageLoading.Forms;
using System;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Race2
{
    public partial class Race2Page : ContentPage
    {
        private class Timer
        {
            /// <summary>
            /// Set at construction; Stop overwrites EndSpeed for a Distance timer and EndDistance
            /// otherwise.
            /// </summary>
            public double StartSpeed;
            public double EndSpeed;
            public double StartAlt;
            public double EndAlt;
            public int EndDistance;

            public double LastLat;
            public double LastLong;
            /// <summary>
            /// Metres, the sum of straight-line segments between consecutive GPS fixes.
            /// </summary>
            public double DrivenDistance;
            public double GpsAccuracy;
            public int GpsCounter;
            public Int64 Millis;
            public Int64 ElapsedMillis;
            /// <summary>
            /// Offsets added to the start and subtracted from the end when Millis is computed.
            /// </summary>
            public Int64 AddToStartMillis;
            public Int64 SubFromEndMillis;
            public Type Type;
            private System.Diagnostics.Stopwatch Watch;
            private double Frequency;

            public Timer(Type t, double start, double end, int distance, double frequency)
            {
                Watch = new System.Diagnostics.Stopwatch();
                Type = t;
                StartSpeed = start;
                EndSpeed = end;
                EndDistance = distance;
                Frequency = frequency;
            }
            public void Start(double PosAltitude, double PosAccuracy, Int64 AddMillis, double Lat, double Long)
            {
                Watch.Start();
                StartAlt = PosAltitude;
                AddToStartMillis = AddMillis;
                GpsCounter++;
                // Running mean of accuracy: a first sample of 4 gives 4, then a sample of 6 gives
                // (4*1+6)/2 = 5. GpsCounter is not cleared here, so without Reset earlier samples
                // stay in the mean.
                GpsAccuracy = ((GpsAccuracy * (GpsCounter - 1)) + PosAccuracy) / GpsCounter;
                // Distance restarts at zero from this point, so the first GpsUpdate measures from
                // the start position.
                DrivenDistance = 0;
                LastLat = Lat;
                LastLong = Long;
            }
            public void Stop(double PosAltitude, Int64 SubMillis, double TopSpeed = 0, double DrivenDist = 0)
            {
                Watch.Stop();
                ElapsedMillis = Watch.ElapsedMilliseconds;
                EndAlt = PosAltitude;
                SubFromEndMillis = SubMillis;
                // Example: elapsed 5000, add 120, subtract 80 gives Millis = 5040.
                Millis = ElapsedMillis + AddToStartMillis - SubFromEndMillis;
                // A Distance timer records the top speed as its result; any other type records the
                // distance covered.
                if (Type == Type.Distance)
                {
                    EndSpeed = TopSpeed;
                }
                else
                {
                    EndDistance = (int)DrivenDist;
                    DrivenDistance = DrivenDist;
                }
                // A Frequency of 0.1 or less, such as 0, plays no end sound.
                if (Frequency > 0.1)
                {
                    SoundPlayer.PlaySound(Frequency, 300);
                }
            }
            /// <summary>
            /// Must follow Start, since the distance is measured from LastLat and LastLong.
            /// </summary>
            public void GpsUpdate(double PosAccuracy, double Lat, double Long)
            {
                GpsCounter++;
                GpsAccuracy = ((GpsAccuracy * (GpsCounter - 1)) + PosAccuracy) / GpsCounter;
                ElapsedMillis = Watch.ElapsedMilliseconds;
                DrivenDistance += GetAdditionalDistance(Lat, Long);
                LastLat = Lat;
                LastLong = Long;
            }
            public Int64 GetElapsedMillis()
            {
                ElapsedMillis = Watch.ElapsedMilliseconds;
                return ElapsedMillis;
            }
            public double GetDrivenDistance()
            {
                return DrivenDistance;
            }

            private double GetAdditionalDistance(double Lat, double Long)
            {
                // 111.3 km per degree of latitude, with longitude scaled by the cosine of
                // latitude; 0.01745 turns degrees into radians. A 0.001-degree change in latitude
                // gives 0.1113 km, returned as 111.3 m.
                var dLong = (111.3 * Math.Cos(Lat * 0.01745)) * (Long - LastLong);
                var dLat = (111.3) * (Lat - LastLat);
                return Math.Sqrt((dLong * dLong) + (dLat * dLat)) * 1000;
            }

            public void Reset()
            {
                // Stops and zeroes the stopwatch, so IsRunning is false after a reset.
                Watch.Reset();
                StartAlt = 0;
                EndAlt = 0;
                GpsAccuracy = 0;
                GpsCounter = 0;
                Millis = 0;
                ElapsedMillis = 0;
                AddToStartMillis = 0;
                SubFromEndMillis = 0;
                DrivenDistance = 0;
                LastLat = 0;
                LastLong = 0;

            }
            public bool IsRunning()
            {
                return Watch.IsRunning;
            }
            public override string ToString()
            {
                return "Type = " + Type.ToString() + ";  StartSpeed = " + StartSpeed.ToString() + "; EndSpeed = " + EndSpeed.ToString() + "; StartAlt = " + StartAlt.ToString() + "; EndAlt = " + EndAlt.ToString() + "; EndDistance = " + EndDistance.ToString() + "; LastLat = " + LastLat.ToString() + "; LastLong = " + LastLong.ToString() + "; DrivenDistance = " + DrivenDistance.ToString() + "; GpsAccuracy = " + GpsAccuracy.ToString() + "; GpsCounter = " + GpsCounter.ToString() + "; Millis = " + Millis.ToString() + "; ElapsedMillis = " + ElapsedMillis.ToString() + "; AddToStartMillis = " + AddToStartMillis.ToString() + "; SubFromEndMillis = " + SubFromEndMillis.ToString() + "; Frequency = " + Frequency.ToString();
            }
        }
    }
}
