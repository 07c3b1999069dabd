/*
 * Drives the race page's one or two timers: it shows their times and distances, starts and stops
 * them from GPS fixes, resets them, copies finished results into a run record and asks for
 * confirmation before exiting. OnGpsUpdateHandleTimer uses page-wide fields for the newest fix
 * (position, currentSpeed, lastSpeed, clock, lastClockMilliseconds, the motion-detection timestamp
 * and coordinates), so these must already describe the current fix when it is called. Timer2 is
 * optional and every use of it is null-checked, while Timer1 is used directly. Each method reads
 * the "Unit" application property afresh: "km" selects metric output, and any other value selects
 * feet and mph.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Extensions;
using System.Globalization;
using System.Threading.Tasks;
using DeviceMotion.Plugin.Abstractions;


namespace Race2
{
    public partial class Race2Page : ContentPage
    {
        /// <summary>
        /// Refreshes both timers' labels from their state. Times are tenths of seconds in invariant
        /// culture, so 8760 ms shows as "8.8". Distances arrive in metres and are shown as feet
        /// unless the unit is "km".
        /// </summary>
        private void UpdateTimerViews()
        {
            // A speed timer always shows live distance, whether it is running or stopped.
            if (Timer1.Type == Type.Speed)
            {
                if (Timer1.IsRunning())
                    Timer1Time.Text = Math.Round(Timer1.GetElapsedMillis() / 1000.0, 1).ToString("####0.0", CultureInfo.InvariantCulture);
                else
                    Timer1Time.Text = Math.Round(Timer1.Millis / 1000.0, 1).ToString("####0.0", CultureInfo.InvariantCulture);

                // The floor is applied before converting to feet, so 50.7 m becomes 50 m and shows
                // as "164".
                if (string.Compare((string)Xamarin.Forms.Application.Current.Properties["Unit"], "km") == 0)
                    Timer1Distance.Text = Math.Floor(Timer1.GetDrivenDistance()).ToString("#####0");
                else
                    Timer1Distance.Text = (Math.Floor(Timer1.GetDrivenDistance()) * 3.28084).ToString("#####0");
            }
            else
            {
                if (Timer1.IsRunning())
                {
                    Timer1Time.Text = Math.Round(Timer1.GetElapsedMillis() / 1000.0, 1).ToString("####0.0", CultureInfo.InvariantCulture);

                    if (string.Compare((string)Xamarin.Forms.Application.Current.Properties["Unit"], "km") == 0)
                        Timer1Distance.Text = Math.Floor(Timer1.GetDrivenDistance()).ToString("#####0");
                    else
                        Timer1Distance.Text = (Math.Floor(Timer1.GetDrivenDistance()) * 3.28084).ToString("#####0");                    
                }
                else
                {

                    Timer1Time.Text = Math.Round(Timer1.Millis / 1000.0, 1).ToString("####0.0", CultureInfo.InvariantCulture);
                   
                    // A finished distance run shows its target, not the driven distance. Millis of
                    // zero means no result yet, so "0" is shown.
                    if (Timer1.Millis > 0)
                    {
                        // Standard drag distances stored in whole metres get a named label, and
                        // the separate unit label is hidden because the text already carries its
                        // unit. OnReset makes the unit label visible again.
                        switch (Timer1.EndDistance)
                        {
                            case 1609:
                                Timer1Distance.Text = "1 mi";
                                Timer1DistanceUnit.IsVisible = false;
                                break;
                            case 805:
                                Timer1Distance.Text = "1/2 mi";
                                Timer1DistanceUnit.IsVisible = false;
                                break;
                            case 402:
                                Timer1Distance.Text = "1/4 mi";
                                Timer1DistanceUnit.IsVisible = false;
                                break;
                            case 201:
                                Timer1Distance.Text = "1/8 mi";
                                Timer1DistanceUnit.IsVisible = false;
                                break;
                            case 18:
                                Timer1Distance.Text = "60 ft";
                                Timer1DistanceUnit.IsVisible = false;
                                break;
                            default:
                                // Other targets show as raw metres, or as feet with no decimals,
                                // so 100 m becomes "328".
                                if (string.Compare((string)Xamarin.Forms.Application.Current.Properties["Unit"], "km") == 0)
                                    Timer1Distance.Text = Timer1.EndDistance.ToString();
                                else
                                    Timer1Distance.Text = (Timer1.EndDistance * 3.28084).ToString("######");
                                break;
                        }
                        
                    }
                    else
                        Timer1Distance.Text = "0";
                }
            }

            // Mirrors the Timer1 logic for the optional second timer.
            if (Timer2 != null)
            {
                if (Timer2.Type == Type.Speed)
                {
                    if (Timer2.IsRunning())
                        Timer2Time.Text = Math.Round(Timer2.GetElapsedMillis() / 1000.0, 1).ToString("####0.0", CultureInfo.InvariantCulture);
                    else
                        Timer2Time.Text = Math.Round(Timer2.Millis / 1000.0, 1).ToString("####0.0", CultureInfo.InvariantCulture);

                    if (string.Compare((string)Xamarin.Forms.Application.Current.Properties["Unit"], "km") == 0)
                        Timer2Distance.Text = Math.Floor(Timer2.GetDrivenDistance()).ToString("#####0");
                    else
                        Timer2Distance.Text = (Math.Floor(Timer2.GetDrivenDistance()) * 3.28084).ToString("#####0");
                }
                else
                {
                    if (Timer2.IsRunning())
                    {
                        Timer2Time.Text = Math.Round(Timer2.GetElapsedMillis() / 1000.0, 1).ToString("####0.0", CultureInfo.InvariantCulture);

                        if (string.Compare((string)Xamarin.Forms.Application.Current.Properties["Unit"], "km") == 0)
                            Timer2Distance.Text = Math.Floor(Timer2.GetDrivenDistance()).ToString("#####0");
                        else
                            Timer2Distance.Text = (Math.Floor(Timer2.GetDrivenDistance()) * 3.28084).ToString("#####0");
                    }
                    else
                    {
                        Timer2Time.Text = Math.Round(Timer2.Millis / 1000.0, 1).ToString("####0.0", CultureInfo.InvariantCulture);
                    
                        if (Timer2.Millis > 0)
                        {
                            switch (Timer2.EndDistance)
                            {
                                case 1609:
                                    Timer2Distance.Text = "1 mi";
                                    Timer2DistanceUnit.IsVisible = false;
                                    break;
                                case 805:
                                    Timer2Distance.Text = "1/2 mi";
                                    Timer2DistanceUnit.IsVisible = false;
                                    break;
                                case 402:
                                    Timer2Distance.Text = "1/4 mi";
                                    Timer2DistanceUnit.IsVisible = false;
                                    break;
                                case 201:
                                    Timer2Distance.Text = "1/8 mi";
                                    Timer2DistanceUnit.IsVisible = false;
                                    break;
                                case 18:
                                    Timer2Distance.Text = "60 ft";
                                    Timer2DistanceUnit.IsVisible = false;
                                    break;
                                default:
                                    if (string.Compare((string)Xamarin.Forms.Application.Current.Properties["Unit"], "km") == 0)
                                        Timer2Distance.Text = Timer2.EndDistance.ToString();
                                    else
                                        Timer2Distance.Text = (Timer2.EndDistance * 3.28084).ToString("######");
                                    break;
                            }
                        }
                        else
                            Timer2Distance.Text = "0";
                    }
                }
            }
        }

        /// <summary>
        /// Handles one GPS fix for one timer. It first feeds the fix to a running timer, then
        /// checks in turn for a distance finish, a distance or speed start, and a speed finish or
        /// abort. A timer started by this call can be checked for a speed finish in the same call.
        /// </summary>
        private void OnGpsUpdateHandleTimer(Timer Stoptimer)
        {
            // The fix must reach the timer before GetDrivenDistance is read below, so that the
            // finish check sees the latest distance.
            if (Stoptimer.IsRunning())
                Stoptimer.GpsUpdate(position.Accuracy, position.Latitude, position.Longitude);

            // This is only reached once the driven distance has reached EndDistance, so distleft
            // is zero or negative and timeleft measures the overshoot past the target in seconds.
            if (Stoptimer.IsRunning() && Stoptimer.Type == Type.Distance && Stoptimer.EndDistance <= Stoptimer.GetDrivenDistance())
            {                
                // Worked example: at a steady 36 km/h (10 m/s) with a 5 m overshoot, distleft is
                // -5, timeleft is 0.5 s and ms is 500.
                double distleft = Stoptimer.EndDistance - Stoptimer.GetDrivenDistance();
                double timeleft;
                if (string.Compare((string)Xamarin.Forms.Application.Current.Properties["Unit"], "km") == 0)
                {
                    // If speed changed by less than 0.1 between updates, the overshoot time is
                    // distance over constant speed. Dividing by 3.6 turns km/h into m/s, so 36
                    // km/h is 10 m/s. Otherwise acc is the acceleration in m/s² and timeleft
                    // solves overshoot = v * t - acc / 2 * t² for the time since the finish.
                    if (Math.Abs(currentSpeed - lastSpeed) < 0.1)
                    {
                        timeleft = -distleft / (currentSpeed / 3.6);
                        realTopSpeed = currentSpeed;
                    }
                    else
                    {
                        // Speed change between fixes, converted to m/s, divided by the fix
                        // interval in seconds.
                        acc = (currentSpeed - lastSpeed) / 3.6 / ((clock.ElapsedMilliseconds - lastClockMilliseconds) / 1000.0);
                        timeleft = (currentSpeed / 3.6 - Math.Sqrt(currentSpeed / 3.6 * (currentSpeed / 3.6) + 4 * (acc / 2) * distleft)) / acc;
                        // Speed at the moment the target distance was reached, found by going back
                        // timeleft seconds at acc and converting to km/h.
                        realTopSpeed = currentSpeed - acc * timeleft * 3.6;
                    }
                }
                else
                {
                    if (Math.Abs(currentSpeed - lastSpeed) < 0.1)
                    {                        
                        // Same calculation in mph, where 2.23694 mph equals 1 m/s.
                        timeleft = -distleft / (currentSpeed / 2.23694);
                        realTopSpeed = currentSpeed;
                    }
                    else
                    {
                        acc = (currentSpeed - lastSpeed) / 2.23694 / ((clock.ElapsedMilliseconds - lastClockMilliseconds) / 1000.0);
                        timeleft = (currentSpeed / 2.23694 - Math.Sqrt(currentSpeed / 2.23694 * (currentSpeed / 2.23694) + 4 * (acc / 2) * distleft)) / acc;
                        realTopSpeed = currentSpeed - acc * timeleft * 2.23694;
                    }
                }

                // The overshoot time in milliseconds goes to Stop along with the back-calculated
                // speed at the finish. The last argument is 0 for a distance run.
                long ms = (long)(timeleft * 1000);
                Stoptimer.Stop(position.Altitude, ms, realTopSpeed, 0);
            }

            // Starts a distance run on the first fix whose floored speed rises from below 1 to at
            // least 1. The clock must be past 3 s, the timer must never have run (ElapsedMillis
            // below 1), and motion must have been detected within the last 3 s.
            if (Stoptimer.Type == Type.Distance && Math.Floor(lastSpeed) < 1 && Math.Floor(currentSpeed) > 0 && !Stoptimer.IsRunning() && Stoptimer.ElapsedMillis < 1 && clock.ElapsedMilliseconds > 3000 && (clock.ElapsedMilliseconds - motionDetectionTimestamp) < 3000)
            {
                // The UTC start time is stored for OnSave to copy into the run.
                datetime = DateTime.Now.ToUniversalTime();
                // The run is backdated to the motion detection, so time already spent before GPS
                // showed speed is counted. Detection coordinates are used as the start point.
                long newelapsedmillis = clock.ElapsedMilliseconds - motionDetectionTimestamp;
                Stoptimer.Start(position.Altitude , position.Accuracy, newelapsedmillis, motionDetectionLat, motionDetectionLong);
            }

            // A speed run starts when the floored speed crosses StartSpeed between the previous
            // fix and this one, under the same never-run and 3 s clock conditions as a distance
            // start.
            if (Stoptimer.Type == Type.Speed && Math.Floor(currentSpeed) > Stoptimer.StartSpeed && Math.Floor(lastSpeed) <= Stoptimer.StartSpeed&& !Stoptimer.IsRunning() && Stoptimer.ElapsedMillis < 1 && clock.ElapsedMilliseconds > 3000)
            {
                datetime = DateTime.Now.ToUniversalTime();
                if (Stoptimer.StartSpeed >= 1)
                {
                    // acc here is in speed units per millisecond, not m/s². Example: 40 to 60 over
                    // 1000 ms gives 0.02, so with StartSpeed 50 the crossing lies (60-50)/0.02 =
                    // 500 ms back.
                    acc = (currentSpeed - lastSpeed) / (clock.ElapsedMilliseconds - lastClockMilliseconds);

                    long newelapsedmillis = (long)((currentSpeed - Stoptimer.StartSpeed) / acc);

                    Stoptimer.Start(position.Altitude, position.Accuracy, newelapsedmillis, position.Latitude, position.Longitude);
                }

                // A standing start (StartSpeed below 1) is backdated to motion detection instead,
                // but only if that detection is under 5 s old. Otherwise the timer does not start
                // on this fix.
                if (Stoptimer.StartSpeed < 1 && (clock.ElapsedMilliseconds - motionDetectionTimestamp) < 5000)
                {
                    long newelapsedmillis = clock.ElapsedMilliseconds - motionDetectionTimestamp;
                    Stoptimer.Start(position.Altitude , position.Accuracy, newelapsedmillis, motionDetectionLat, motionDetectionLong);

                }
            }

            // Finish and abort checks run only while moving above 0.5 speed units.
            if (Stoptimer.Type == Type.Speed && Stoptimer.IsRunning() && currentSpeed > 0.5)
            {
                if (currentSpeed >= Stoptimer.EndSpeed)
                {
                    // calculate the time when the device was exactly at EndSpeed
                    acc = (currentSpeed - lastSpeed) / (clock.ElapsedMilliseconds - lastClockMilliseconds);
                    // Time since EndSpeed was crossed, in ms. Example: 95 to 105 over 1000 ms
                    // gives acc 0.01, so with EndSpeed 100 the result is 5 / 0.01 = 500 ms.
                    long newelapsedmillis = (long)((currentSpeed - Stoptimer.EndSpeed) / acc);

                    if (string.Compare((string)Xamarin.Forms.Application.Current.Properties["Unit"], "km") == 0)
                        acc = (currentSpeed - lastSpeed) / 3.6 / ((clock.ElapsedMilliseconds - lastClockMilliseconds) / 1000.0);
                    else
                        acc = (currentSpeed - lastSpeed) / 2.23694 / ((clock.ElapsedMilliseconds - lastClockMilliseconds) / 1000.0);
                        // calculate the part of the last segment when we were exactly at EndSpeed:
                        // since then the car covered EndSpeed (in m/s) * t + acc / 2 * t²
                    double endSpeed = Stoptimer.EndSpeed / (string.Compare((string)Xamarin.Forms.Application.Current.Properties["Unit"], "km") == 0 ? 3.6 : 2.23694);
                    // The driven distance minus what was covered after crossing EndSpeed, giving
                    // the distance at the moment EndSpeed was reached. It is passed as Stop's last
                    // argument, with 0 in the top-speed slot.
                    double distance = Stoptimer.GetDrivenDistance() - (endSpeed * (newelapsedmillis / 1000.0)) - (acc / 2 * (newelapsedmillis / 1000.0) * (newelapsedmillis / 1000.0));

                    // stop timer and record last timestamp
                    Stoptimer.Stop(position.Altitude, newelapsedmillis, 0, distance);
                }
                else if (currentSpeed < (lastSpeed - 3) && lastSpeed > 0.5)
                {
                    // at least 3 units of speed backwards => reset timer
                    Stoptimer.Reset();
                }
            }
        }

        /// <summary>
        /// Clears both timers, shows the unit labels that the finished-distance display may have
        /// hidden, then redraws.
        /// </summary>
        private void OnReset(object sender, EventArgs e)
        {
            Timer1.Reset();
            Timer1DistanceUnit.IsVisible = true;
            if (Timer2 != null)
            {
                Timer2.Reset();
                Timer2DistanceUnit.IsVisible = true;
            }
            UpdateTimerViews();
        }

        /// <summary>
        /// Fills App.LastRun from the finished timers and then opens the naming popup. Only LastRun
        /// is prepared here, and nothing is stored by this method.
        /// </summary>
        private async void OnSave(object sender, EventArgs e)
        {
            App.LastRun = new Run();
            // ID -1 and the empty name mark a run that has not yet been named or given an
            // identity.
            App.LastRun.ID = -1;
            // datetime holds the UTC time of the most recent timer start recorded in
            // OnGpsUpdateHandleTimer.
            App.LastRun.RaceUtcDateTime = datetime;

            // The unit is recorded with the run because stored speeds are in the unit active at
            // save time.
            if (string.Compare((string)Xamarin.Forms.Application.Current.Properties["Unit"], "km") == 0)
                App.LastRun.Unit = Unit.kmh;
            else
                App.LastRun.Unit = Unit.mph;
            App.LastRun.Name = "";

            // A timer with no result (Millis 0) leaves its fields in the new Run at their
            // defaults.
            if (Timer1.Millis > 0)
            {
                App.LastRun.Type1 = Timer1.Type;
                App.LastRun.StartSpeed1 = Timer1.StartSpeed;
                App.LastRun.EndSpeed1 = Timer1.EndSpeed;
                App.LastRun.EndDistance1 = Timer1.EndDistance;
                App.LastRun.StartAltitude1 = Timer1.StartAlt;
                App.LastRun.EndAltitude1 = Timer1.EndAlt;
                // Millis is converted to seconds, so 8760 becomes 8.76.
                App.LastRun.Time1 = Timer1.Millis / 1000.0;
                App.LastRun.GpsAccurancy1 = Timer1.GpsAccuracy;
            }

            // Both conditions are required: Timer2 may be null, and it is only saved when it holds
            // a result.
            if (Timer2 != null && Timer2.Millis > 0)
            {
                App.LastRun.Type2 = Timer2.Type;
                App.LastRun.StartSpeed2 = Timer2.StartSpeed;
                App.LastRun.EndSpeed2 = Timer2.EndSpeed;
                App.LastRun.EndDistance2 = Timer2.EndDistance;
                App.LastRun.StartAltitude2 = Timer2.StartAlt;
                App.LastRun.EndAltitude2 = Timer2.EndAlt;
                App.LastRun.Time2 = Timer2.Millis / 1000.0;
                App.LastRun.GpsAccurancy2 = Timer2.GpsAccuracy;
            }

            await Navigation.PushPopupAsync(new EnterRunNamePopupPage());
        }

        protected override bool OnBackButtonPressed()
        {
            // The alert task is not awaited, so the method returns at once. The "Shutdown" message
            // is sent only after the user answers "Yes".
            DisplayAlert("Exit", "Do you want to close GPS Race Timer?", "Yes", "No").ContinueWith(task =>
            {
                if (task.Result) { 
                    //The Task was successful and the user pressed "Yes", send message to close application
                    MessagingCenter.Send(this, "Shutdown");
                }
            }
            );
            // Returning true marks the back press as handled, so the page stays open unless the
            // confirmation leads to shutdown.
            return true;
        }
    }
}
