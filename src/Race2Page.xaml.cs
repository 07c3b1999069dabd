/*
 * Drives a race screen that times runs from GPS fixes and the accelerometer. The constructor reads
 * the saved settings to choose units, sound pitches and one or two Timer objects, with their
 * distances in meters. OnAppearing restarts the shared Stopwatch, resets the timers and subscribes
 * to location and motion events; OnDisappearing stops both sources and unsubscribes. Each fix
 * passes through PositionChanged, which drops stale or abrupt fixes, into PositionUpdate, which
 * converts speed, updates the speed, top speed and accuracy bar, and feeds the timers.
 * Accelerometer readings update a shared magnitude and, while stopped, record when and where
 * motion begins.
 */
using System;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using DeviceMotion.Plugin;
using DeviceMotion.Plugin.Abstractions;
using Rg.Plugins.Popup.Extensions;

namespace Race2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Race2Page : ContentPage
    {

        /// <summary>
        /// Shared time base, started in the constructor and restarted in OnAppearing; the startup
        /// guard, fix filtering and motion timestamps all read its elapsed milliseconds.
        /// </summary>
        private Stopwatch clock;
        /// <summary>
        /// Last fix that passed the 2 s startup guard; it stays null until then, which blocks
        /// motion detection in SensorValueChanged.
        /// </summary>
        private Position position;

        private double topSpeed;
        private double realTopSpeed;
        private double currentSpeed;
        /// <summary>
        /// Speed of the previous accepted fix in display units, used by the low-speed zeroing and
        /// by the drop rule in PositionChanged.
        /// </summary>
        private double lastSpeed;

        private double acc;

        /// <summary>
        /// Latest accelerometer magnitude, written on every sensor event.
        /// </summary>
        private double accel;
        /// <summary>
        /// Snapshot of accel taken at each fix; lastGpsAccel holds the one from the fix before.
        /// </summary>
        private double gpsAccel;
        private double lastGpsAccel;
        /// <summary>
        /// Rise above baseAccel that counts as motion, and also the limit for re-anchoring the
        /// baseline while stopped.
        /// </summary>
        private double sensitivy = 1.5;

        /// <summary>
        /// Resting accelerometer magnitude that motion is measured against.
        /// </summary>
        private double baseAccel;

        /// <summary>
        /// Full width of the GPS accuracy bar; it is 100 until GpsBoxView reports its size.
        /// </summary>
        private double GpsBarMaxWidth = 100;
        private int widthPercent;

        /// <summary>
        /// Scratch value in meters, reused first for Timer1 and then for Timer2 during
        /// construction.
        /// </summary>
        private int distance;

        private long lastClockMilliseconds;

        private long motionDetectionTimestamp;
        private double motionDetectionLat;
        private double motionDetectionLong;
        private double soundFreqTimer1;
        private double soundFreqTimer2;

        private DateTime datetime;

        private string unitSpeed="km/h";
        private string unitDistanceSmall = "m"; 
        private string unitDistanceBig = "km";


        /// <summary>
        /// Timestamp of the newest accepted fix; older fixes are discarded.
        /// </summary>
        DateTimeOffset posLastTimestamp;

        private Timer Timer1;
        /// <summary>
        /// Null when Timer2Enabled is not "true"; every use below checks for that.
        /// </summary>
        private Timer Timer2;

        public Race2Page()
        {
            InitializeComponent();

            App.Highlight = 1;

            if (Device.RuntimePlatform == "iOS")
            {
                Advertisement.AdUnitId = "YOUR_IOS_AD_UNIT_ID";
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                Advertisement.AdUnitId = "YOUR_ANDROID_AD_UNIT_ID";
            }

            GpsBoxView.SizeChanged += GpsBoxView_SizeChanged;

            // Any Unit value other than "km" selects imperial speed and distance labels.
            if (String.Compare((string)Application.Current.Properties["Unit"], "km") == 0)
            {
                unitSpeed = "km/h";
                unitDistanceSmall = "Meters";
                unitDistanceBig = "km";
            }
            else
            {
                unitSpeed = "mph";
                unitDistanceSmall = "Feet";
                unitDistanceBig = "mi";
            }

            SpeedUnitValue1.Text = unitSpeed;
            TopSpeedUnitValue1.Text = unitSpeed;

            Timer1DistanceUnit.Text = unitDistanceSmall;
            Timer2DistanceUnit.Text = unitDistanceSmall;


            // Sound pitch for each timer; zero is passed to the timers when sound is off.
            if (String.Compare((string)Application.Current.Properties["SoundEnabled"], "true") == 0)
            {
                soundFreqTimer1 = 400;
                soundFreqTimer2 = 600;
            }
            else
            {
                soundFreqTimer1 = 0;
                soundFreqTimer2 = 0;
            }

            // Init timers
            if (String.Compare((string)Application.Current.Properties["Timer1Type"], "Speed") == 0)
            {
                // Preset distances are fractions of a mile stored in meters at 1609 per mile, or
                // 60 feet as 18 m; a speed timer is still given a distance.
                if (String.Compare((string)Application.Current.Properties["Timer1Distance"], "1/1") == 0)
                {
                    distance = 1609;
                }
                else if (String.Compare((string)Application.Current.Properties["Timer1Distance"], "1/2") == 0)
                {
                    distance = 805;
                }
                else if (String.Compare((string)Application.Current.Properties["Timer1Distance"], "1/4") == 0)
                {
                    distance = 402;
                }
                else if (String.Compare((string)Application.Current.Properties["Timer1Distance"], "1/8") == 0)
                {
                    distance = 201;
                }
                else if (String.Compare((string)Application.Current.Properties["Timer1Distance"], "60ft") == 0)
                {
                    distance = 18;
                }
                else
                {
                    if (String.Compare((string)Application.Current.Properties["Unit"], "km") == 0)
                    {
                        distance = (int)(Convert.ToDouble((string)Application.Current.Properties["Timer1Distance"], System.Globalization.CultureInfo.InvariantCulture) * 1000);
                    }
                    else
                    {
                        distance = (int)(Convert.ToDouble((string)Application.Current.Properties["Timer1Distance"], System.Globalization.CultureInfo.InvariantCulture) * 1609);
                    }
                }

                Timer1 = new Timer(Race2.Type.Speed, Convert.ToDouble(Application.Current.Properties["Timer1Start"]),
                                                Convert.ToDouble(Application.Current.Properties["Timer1End"]), distance, soundFreqTimer1);
                // The label shows start and end speeds rounded down to whole units, e.g. "0 - 100
                // km/h".
                Timer1Type.Text = Convert.ToInt16(Math.Floor(Convert.ToDouble(Application.Current.Properties["Timer1Start"]))).ToString() + " - " +
                                Convert.ToInt16(Math.Floor(Convert.ToDouble(Application.Current.Properties["Timer1End"]))).ToString() + " " + unitSpeed;
            }
            else
            {
                if (String.Compare((string)Application.Current.Properties["Timer1Distance"], "1/1") == 0)
                {
                    distance = 1609;
                    Timer1Type.Text = "1 Mile";
                }
                else if (String.Compare((string)Application.Current.Properties["Timer1Distance"], "1/2") == 0)
                {
                    distance = 805;
                    Timer1Type.Text = "1/2 Mile";
                }
                else if (String.Compare((string)Application.Current.Properties["Timer1Distance"], "1/4") == 0)
                {
                    distance = 402;
                    Timer1Type.Text = "1/4 Mile";
                }
                else if (String.Compare((string)Application.Current.Properties["Timer1Distance"], "1/8") == 0)
                {
                    distance = 201;
                    Timer1Type.Text = "1/8 Mile";
                }
                else if (String.Compare((string)Application.Current.Properties["Timer1Distance"], "60ft") == 0)
                {
                    distance = 18;
                    Timer1Type.Text = "60 Foot";
                }
                else
                {
                    if (String.Compare((string)Application.Current.Properties["Unit"], "km") == 0)
                    {
                        distance = (int)(Convert.ToDouble((string)Application.Current.Properties["Timer1Distance"], System.Globalization.CultureInfo.InvariantCulture) * 1000);
                    }
                    else
                    {
                        distance = (int)(Convert.ToDouble((string)Application.Current.Properties["Timer1Distance"], System.Globalization.CultureInfo.InvariantCulture) * 1609);
                    }
                    // Custom distances are labelled with the raw setting text and the big unit,
                    // e.g. "2.5 km".
                    Timer1Type.Text = (string)Application.Current.Properties["Timer1Distance"] + " " + unitDistanceBig;
                }

                Timer1 = new Timer(Race2.Type.Distance, Convert.ToDouble(Application.Current.Properties["Timer1Start"]),
                                               Convert.ToDouble(Application.Current.Properties["Timer1End"]), distance, soundFreqTimer1);
            }


            // The second timer is built the same way from the Timer2 settings, only when enabled;
            // otherwise Timer2 stays null and its frame is hidden.
            if (String.Compare((string)Application.Current.Properties["Timer2Enabled"], "true") == 0)
            {
                if (String.Compare((string)Application.Current.Properties["Timer2Type"], "Speed") == 0)
                {
                    if (String.Compare((string)Application.Current.Properties["Timer2Distance"], "1/1") == 0)
                    {
                        distance = 1609;
                    }
                    else if (String.Compare((string)Application.Current.Properties["Timer2Distance"], "1/2") == 0)
                    {
                        distance = 805;
                    }
                    else if (String.Compare((string)Application.Current.Properties["Timer2Distance"], "1/4") == 0)
                    {
                        distance = 402;
                    }
                    else if (String.Compare((string)Application.Current.Properties["Timer2Distance"], "1/8") == 0)
                    {
                        distance = 201;
                    }
                    else if (String.Compare((string)Application.Current.Properties["Timer2Distance"], "60ft") == 0)
                    {
                        distance = 18;
                    }
                    else
                    {
                        if (String.Compare((string)Application.Current.Properties["Unit"], "km") == 0)
                        {
                            distance = (int)(Convert.ToDouble((string)Application.Current.Properties["Timer2Distance"], System.Globalization.CultureInfo.InvariantCulture) * 1000);
                        }
                        else
                        {
                            distance = (int)(Convert.ToDouble((string)Application.Current.Properties["Timer2Distance"], System.Globalization.CultureInfo.InvariantCulture) * 1609);
                        }
                    }

                    Timer2 = new Timer(Race2.Type.Speed, Convert.ToDouble(Application.Current.Properties["Timer2Start"]),
                                                Convert.ToDouble(Application.Current.Properties["Timer2End"]), distance, soundFreqTimer2);
                    Timer2Type.Text = Convert.ToInt16(Math.Floor(Convert.ToDouble(Application.Current.Properties["Timer2Start"]))).ToString() + " - " +
                                    Convert.ToInt16(Math.Floor(Convert.ToDouble(Application.Current.Properties["Timer2End"]))).ToString() + " " + unitSpeed;

                }
                else
                {
                    if (String.Compare((string)Application.Current.Properties["Timer2Distance"], "1/1") == 0)
                    {
                        distance = 1609;
                        Timer2Type.Text = "1 Mile";
                    }
                    else if (String.Compare((string)Application.Current.Properties["Timer2Distance"], "1/2") == 0)
                    {
                        distance = 805;
                        Timer2Type.Text = "1/2 Mile";
                    }
                    else if (String.Compare((string)Application.Current.Properties["Timer2Distance"], "1/4") == 0)
                    {
                        distance = 402;
                        Timer2Type.Text = "1/4 Mile";
                    }
                    else if (String.Compare((string)Application.Current.Properties["Timer2Distance"], "1/8") == 0)
                    {
                        distance = 201;
                        Timer2Type.Text = "1/8 Mile";
                    }
                    else if (String.Compare((string)Application.Current.Properties["Timer2Distance"], "60ft") == 0)
                    {
                        distance = 18;
                        Timer2Type.Text = "60 Foot";
                    }
                    else
                    {
                        if (String.Compare((string)Application.Current.Properties["Unit"], "km") == 0)
                        {
                            distance = (int)(Convert.ToDouble((string)Application.Current.Properties["Timer2Distance"], System.Globalization.CultureInfo.InvariantCulture) * 1000);
                        }
                        else
                        {
                            distance = (int)(Convert.ToDouble((string)Application.Current.Properties["Timer2Distance"], System.Globalization.CultureInfo.InvariantCulture) * 1609);
                        }
                        Timer2Type.Text = (string)Application.Current.Properties["Timer2Distance"] + " " + unitDistanceBig;
                    }

                    Timer2 = new Timer(Race2.Type.Distance, Convert.ToDouble(Application.Current.Properties["Timer2Start"]),
                                                Convert.ToDouble(Application.Current.Properties["Timer2End"]), distance, soundFreqTimer2);
                }
                Timer2Frame.IsVisible = true;
            }
            else
            {
                Timer2Frame.IsVisible = false;
            }

            clock = new Stopwatch();
            clock.Reset();
            clock.Start();

        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Restarting the clock here, not only in the constructor, resets the 2 s startup guard
            // and the elapsed times used for motion detection; the last fix's clock time goes
            // back with it.
            clock.Reset();
            clock.Start();
            // Zeroed together with the clock so the 2500 ms window in PositionChanged counts from
            // this restart.
            lastClockMilliseconds = 0;

            // These additions must stay paired with the removals in OnDisappearing, or each
            // reappearance would add another handler.
            App.locationService.GeolocationChanged += PositionChanged;
            CrossDeviceMotion.Current.SensorValueChanged += SensorValueChanged;

            App.Highlight = 1;
            // Timers start fresh each time the page is shown.
            Timer1.Reset();
            Timer1DistanceUnit.IsVisible = true;

            if (Timer2 != null)
            {
                Timer2.Reset();
                Timer2DistanceUnit.IsVisible = true;
            }
            
            // The notice is pushed only while App.advise is false, and setting it afterwards keeps
            // later appearances from pushing it again.
            if (!App.advise)
            {
                await Navigation.PushPopupAsync(new InitialNoticePopupPage());
                App.advise = true;
            }

            // Starts the accelerometer at UI rate only if it is not already running.
            if (!CrossDeviceMotion.Current.IsActive(MotionSensorType.Accelerometer))
            {
                CrossDeviceMotion.Current.Start(MotionSensorType.Accelerometer, MotionSensorDelay.Ui);
            }

            UpdateTimerViews();

            CrossGeolocator.Current.GetLastKnownLocationAsync();
            // Once location requests start, fixes arrive through PositionChanged.
            await App.locationService.StartRequestingLocations();
        }

        protected async override void OnDisappearing()
        {
            base.OnDisappearing();

            // Both sources are stopped before their handlers are removed.
            App.locationService.StopRequestingLocations();

            if (CrossDeviceMotion.Current.IsActive(MotionSensorType.Accelerometer))
            {
                CrossDeviceMotion.Current.Stop(MotionSensorType.Accelerometer);
            }

            App.locationService.GeolocationChanged -= PositionChanged;
            CrossDeviceMotion.Current.SensorValueChanged -= SensorValueChanged;
        }

        void GpsBoxView_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the bar's full width 5 units narrower than its container.
            GpsBarMaxWidth = GpsBoxView.Width - 5;
        }


        private void PositionUpdate(Position pos)
        {
            // Fixes in the first 2000 ms after a clock restart are ignored entirely, leaving
            // position, speeds and timers untouched.
            if (clock.ElapsedMilliseconds < 2000) {
                return;
            }

            position = pos;

            // GPS speed is in meters per second: times 3.6 gives km/h, times 2.23694 gives mph.
            if (String.Compare((string)Application.Current.Properties["Unit"], "km") == 0)
            {
                currentSpeed = position.Speed * 3.6;
            }
            else
            {
                currentSpeed = position.Speed * 2.23694;
            }

            // Readings are zeroed only when this and the previous one both floor to 1 or less;
            // e.g. 1.9 after 0.8 becomes 0, but 1.9 after 12 is shown as 1.
            if (Math.Floor(currentSpeed) < 1.5 && Math.Floor(lastSpeed) < 1.5)
            {
                currentSpeed = 0;
            }

            SpeedValue1.Text = Math.Floor(currentSpeed).ToString();

            // Compares whole units, so any reading in the same whole unit as the record also
            // replaces it.
            if (Math.Floor(topSpeed) <= Math.Floor(currentSpeed))
            {
                topSpeed = currentSpeed;
                TopSpeedValue1.Text = Math.Floor(topSpeed).ToString();
            }

            // Maps accuracy in meters to a 0 to 100 bar, each 5 m costing 10 points from 110:
            // accuracy 10 gives (10 - 1) * 10 = 90, 30 gives 50, and 0 or 60 give 110 and -10,
            // which are clamped below.
            widthPercent = (int)Math.Floor((10 - (position.Accuracy / 5 - 1)) * 10);

            if (widthPercent > 100)
            {
                widthPercent = 100;
            }
            else if (widthPercent < 0)
            {
                widthPercent = 0;
            }
            GpsBar.WidthRequest = GpsBarMaxWidth  * widthPercent / 100;

            // Bar colour steps through six bands with thresholds at 90, 80, 70, 60 and 50 percent.
            if (widthPercent >= 90)
            {
                GpsBar.Color = Color.FromHex("8031B404");
            }
            else if (widthPercent >= 80)
            {
                GpsBar.Color = Color.FromHex("8086B404");
            }
            else if (widthPercent >= 70)
            {
                GpsBar.Color = Color.FromHex("80AEB404");
            }
            else if (widthPercent >= 60)
            {
                GpsBar.Color = Color.FromHex("80FF8000");
            }
            else if (widthPercent >= 50)
            {
                GpsBar.Color = Color.FromHex("80B43104");
            }
            else
            {
                GpsBar.Color = Color.FromHex("80B40404");
            }

            // While stopped, the baseline is re-anchored at each fix unless the magnitude rose by
            // the sensitivity or more since the last fix, so a start in progress is not absorbed
            // into the baseline.
            gpsAccel = accel;

            if (currentSpeed < 1 && (gpsAccel - lastGpsAccel) < sensitivy)
            {
                baseAccel = gpsAccel;
            }

            // Timers are fed after speed and baseline are updated, and the views refresh once both
            // timers have run.
            OnGpsUpdateHandleTimer(Timer1);
            if (Timer2 != null)
            {
                OnGpsUpdateHandleTimer(Timer2);
            }
            UpdateTimerViews();

            // Saving becomes possible once either timer has stopped with a recorded time.
            if ((!Timer1.IsRunning() && Timer1.Millis > 0) || 
                (Timer2!=null && !Timer2.IsRunning() && Timer2.Millis > 0))
            {
                saveButton.IsEnabled = true;
            }
            else
            {
                saveButton.IsEnabled = false;
            }

            // Stored last so the next fix and PositionChanged compare against this one.
            lastSpeed = currentSpeed;
            lastClockMilliseconds = clock.ElapsedMilliseconds;
            lastGpsAccel = gpsAccel;
        }


        private void PositionChanged(object sender, GeolocationChangedEventArgs e)
        {
            // Rejects fixes older than the last accepted one; equal timestamps pass. The timestamp
            // is recorded before PositionUpdate, so fixes during the 2 s guard still advance it.
            if (e.Geolocation.Timestamp < posLastTimestamp) {
                return;
            }
            
            // Drops a fix under 1 km/h when the previous accepted speed was over 10 display units
            // and under 2500 ms of clock time have passed since it; a low fix arriving after that
            // window is taken.
            if (e.Geolocation.Speed * 3.6 < 1 &&
                lastSpeed>10 &&
                (clock.ElapsedMilliseconds - lastClockMilliseconds) < 2500) {
                return;
            }


            posLastTimestamp = e.Geolocation.Timestamp;
            PositionUpdate(e.Geolocation);
        }

        private async void SensorValueChanged(object sender, SensorValueChangedEventArgs a)
        {
            if (a.SensorType == MotionSensorType.Accelerometer)
            {
                double x = ((MotionVector)a.Value).X;
                double y = ((MotionVector)a.Value).Y;
                double z = ((MotionVector)a.Value).Z;
                // Magnitude is the sum of absolute axis values, not the vector length; on iOS it
                // is multiplied by 10 before the comparisons below.
                accel = Math.Abs(x) + Math.Abs(y) + Math.Abs(z);
                if (String.Compare(Device.RuntimePlatform, Device.iOS) == 0)
                {
                    accel = accel * 10;
                }

                // Motion counts only while stopped and after the first fix; the detection time and
                // last fixed coordinates are recorded and the baseline is raised to this reading,
                // so the next detection needs a further rise of more than sensitivy.
                if (accel - baseAccel > sensitivy && currentSpeed < 1 && position != null)
                {
                    motionDetectionTimestamp = clock.ElapsedMilliseconds;
                    baseAccel = accel;
                    motionDetectionLat = position.Latitude;
                    motionDetectionLong = position.Longitude;
                }

                // Views refresh on every accelerometer event, not only on fixes.
                UpdateTimerViews();
            }
        }
    }
}
