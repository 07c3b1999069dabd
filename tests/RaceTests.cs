using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DeviceMotion.Plugin;
using DeviceMotion.Plugin.Abstractions;
using Plugin.Geolocator;
using Race2.Platform;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace Race2.Tests
{
    /// <summary>
    /// Runs fed to the race page through the GPS and accelerometer stand-ins, in real time: the
    /// car stands, then accelerates evenly due east at latitude 48.
    /// </summary>
    public class RaceTests
    {
        private const double Latitude = 48;
        private const double Longitude = 11;

        private static void Fix(double speed, double metresEast)
        {
            CrossGeolocator.Current.ReportPosition(new Plugin.Geolocator.Abstractions.Position
            {
                Timestamp = DateTimeOffset.Now,
                Latitude = Latitude,
                Longitude = Longitude + metresEast / (111320 * Math.Cos(Latitude * Math.PI / 180)),
                Altitude = 100,
                Accuracy = 5,
                Speed = speed
            });
        }

        private static void Motion(AppHost host, double z)
        {
            host.Invoke(() => CrossDeviceMotion.Current.ReportReading(MotionSensorType.Accelerometer, new MotionVector { X = 0.1, Y = 0.1, Z = z }));
        }

        private static void StandStill(AppHost host, int milliseconds)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < milliseconds)
            {
                Motion(host, 9.81);
                Fix(0, 0);
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// A jolt of the accelerometer, then a fix every 100 ms of a car accelerating from rest,
        /// but for none in the 0.9 s from gapFrom on.
        /// </summary>
        private static void Accelerate(AppHost host, double acceleration, double seconds, double gapFrom)
        {
            Motion(host, 13);
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds)
            {
                Thread.Sleep(100);
                double t = clock.Elapsed.TotalSeconds;
                if (t < gapFrom || t >= gapFrom + 0.9)
                {
                    Fix(acceleration * t, acceleration * t * t / 2);
                }
            }
            Thread.Sleep(200);
        }

        private static string Text(AppHost host, Page page, string label)
        {
            return host.Invoke(() => AppHost.View<Label>(page, label).Text);
        }

        private static double Seconds(AppHost host, Page page, string label)
        {
            return double.Parse(Text(host, page, label), CultureInfo.InvariantCulture);
        }

        [Fact]
        public void ASpeedRunIsTimedWithItsBeepAndSaved()
        {
            using (var host = new AppHost("de-DE"))
            {
                host.Invoke(() => Application.Current.Properties["SoundEnabled"] = "true");
                host.Choose("RaceLabel");
                Page page = host.CurrentPage;
                var saveButton = AppHost.View<Button>(page, "saveButton");

                StandStill(host, 3500);
                Assert.Equal("0", Text(host, page, "SpeedValue1"));
                Assert.Equal("0.0", Text(host, page, "Timer1Time"));
                Assert.False(host.Invoke(() => saveButton.IsEnabled));

                // 0-100 km/h in 4 s (55.6 m), the first fix past it some 0.2 s later.
                Accelerate(host, 100 / 3.6 / 4, 4.4, 3.3);
                Assert.InRange(Seconds(host, page, "Timer1Time"), 3.7, 4.3);
                Assert.InRange(int.Parse(Text(host, page, "TopSpeedValue1")), 105, 115);
                Assert.Equal(100, host.Invoke(() => AppHost.View<BoxView>(page, "GpsBar").WidthRequest));
                Assert.True(host.Invoke(() => saveButton.IsEnabled));

                // The finish beep of timer 1: 300 ms of 400 Hz, counted by its zero crossings.
                string sound = ((SoundOutput)DependencyService.Get<IPlatformSoundPlayer>()).LastFile;
                byte[] wav = File.ReadAllBytes(sound);
                int samples = (wav.Length - 44) / 2;
                int crossings = 0;
                for (int i = 1; i < samples; i++)
                {
                    if ((BitConverter.ToInt16(wav, 44 + 2 * i - 2) < 0) != (BitConverter.ToInt16(wav, 44 + 2 * i) < 0))
                    {
                        crossings++;
                    }
                }
                Assert.Equal(44100 * 3 / 10, samples);
                Assert.InRange(crossings / 2 / 0.3, 395, 405);

                // Save Run: the name is cut to 25 characters, OK stores the run and shows it.
                host.Press(saveButton);
                var popup = Assert.IsType<EnterRunNamePopupPage>(PopupNavigation.PopupStack.Single());
                host.Invoke(() => AppHost.View<Entry>(popup, "EntryName").Text = "Sunday morning on the B12 east");
                host.Press(AppHost.View<Button>(popup, "ButtonOK"));
                host.WaitFor(() => host.CurrentPage is ShowRunDetailsPage);
                Assert.Empty(PopupNavigation.PopupStack);
                Run run = host.Invoke(() => App.database.GetItems<Run>()).Single();
                Assert.Equal("Sunday morning on the B12", run.Name);
                Assert.Equal(Unit.kmh, run.Unit);
                Assert.Equal(Type.Speed, run.Type1);
                Assert.Equal(100, run.EndSpeed1);
                Assert.InRange(run.Time1, 3.7, 4.3);
                Assert.InRange(run.EndDistance1, 53, 58);
                Assert.Equal(run.Name, Text(host, host.CurrentPage, "NameValue"));
            }
        }

        [Fact]
        public void ADistanceRunInMilesIsTimedEastwards()
        {
            using (var host = new AppHost("en-US"))
            {
                Page page = host.CurrentPage;
                StandStill(host, 3500);

                // 1/4 mile (402 m) at 10 m/s² takes 8.97 s, at 200.6 mph; 60 mph comes after
                // 2.68 s. The first fix past the finish comes some 0.4 s later.
                Accelerate(host, 10, 9.7, 8.5);
                Assert.InRange(Seconds(host, page, "Timer1Time"), 2.4, 3.0);
                Assert.InRange(Seconds(host, page, "Timer2Time"), 8.7, 9.2);
                Assert.Equal("1/4 mi", Text(host, page, "Timer2Distance"));

                // Cancel closes the name popup and stores nothing; Reset clears the timers.
                host.Press(AppHost.View<Button>(page, "saveButton"));
                Assert.InRange(host.Invoke(() => App.LastRun.EndSpeed2), 197, 204);
                var popup = (EnterRunNamePopupPage)PopupNavigation.PopupStack.Single();
                host.Press(AppHost.View<Button>(popup, "ButtonCancel"));
                Assert.Empty(PopupNavigation.PopupStack);
                Assert.Empty(host.Invoke(() => App.database.GetItems<Run>()));
                host.Press(AppHost.View<Button>(page, "resetButton"));
                Assert.Equal("0.0", Text(host, page, "Timer1Time"));
                Assert.Equal("0.0", Text(host, page, "Timer2Time"));

                // Shown again after it was left at speed, the page takes the standstill fixes
                // once its 2 s start has passed.
                host.Invoke(() =>
                {
                    page.SendDisappearing();
                    page.SendAppearing();
                });
                StandStill(host, 3500);
                Assert.Equal("0", Text(host, page, "SpeedValue1"));
            }
        }
    }
}
