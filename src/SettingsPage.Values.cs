/*
 * Shows the stored settings on the settings page and writes the two switch changes back to
 * storage. All settings live in Application.Current.Properties as strings, so the code compares
 * them as text and parses numbers with int.Parse or invariant-culture Double.Parse. SetTimer1Views
 * and SetTimer2Views read the timer type, the Unit key and the stored speed pair or distance. A
 * value that matches a preset shows the preset label. Any other value shows "User defined" plus
 * its raw numbers. The page also asks for confirmation when the back button is pressed and holds
 * hex and storage permission helpers.
 */
using System;
using System.Xml.Serialization;
using System.Linq;

using System.Threading.Tasks;
using System.Text;
using System.Xml.Schema;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace Race2
{
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Stores the switch state as the text "true" or "false", because SetTimer2Views enables
        /// the second timer only on the exact string "true". It then calls SetTimer2Views at once
        /// so the second timer rows appear or disappear with the switch.
        /// </summary>
        private void OnTimer2SwitchToggled(object sender, ToggledEventArgs e)
        {
            if (e.Value == true)
            {
                Application.Current.Properties["Timer2Enabled"] = "true";
            }
            else
            {
                Application.Current.Properties["Timer2Enabled"] = "false";
            }
            SetTimer2Views();
        }

        /// <summary>
        /// Only stores the value, with no view refresh, because the switch already shows its own
        /// state. SetSoundSwitch reads the same key back into the switch.
        /// </summary>
        private void OnSoundSwitchToggled(object sender, ToggledEventArgs e)
        {
            if (e.Value == true)
            {
                Application.Current.Properties["SoundEnabled"] = "true";
            }
            else
            {
                Application.Current.Properties["SoundEnabled"] = "false";
            }
        }
        /// <summary>
        /// Unit and Timer1Type are read without a ContainsKey check, so both must be stored before
        /// this runs. Any Timer1Type other than the exact, case-sensitive "Speed" takes the
        /// distance branch. For example, Unit "mi" with start "30" and end "90" matches no preset,
        /// so the label shows "User defined" and the start and end rows show 30 and 90.
        /// </summary>
        protected void SetTimer1Views()
        {
            //set first timer type
            if (string.Compare((string)Application.Current.Properties["Timer1Type"], "Speed") == 0)
            {
                Timer1TypeValue.Text = "Speed";
                Timer1DistanceRange.IsVisible = false;
                Timer1DistanceLayout.IsVisible = false;
                Timer1SpeedRange.IsVisible = true;
                // The custom start and end rows stay hidden unless the stored pair matches no
                // preset, and the range unit shows unless it does.
                Timer1SpeedStartLayout.IsVisible = false;
                Timer1SpeedEndLayout.IsVisible = false;
                Timer1RangeUnit.IsVisible = true;
                //set default values for first timer
                if (string.Compare((string)Application.Current.Properties["Unit"], "km") == 0)
                {
                    // If either bound is missing, the range label keeps whatever text it had
                    // before. int.Parse throws on a stored value that is not a whole number.
                    if (Application.Current.Properties.ContainsKey("Timer1Start") && Application.Current.Properties.ContainsKey("Timer1End"))
                    {
                        int start, end;
                        start = int.Parse((string)Application.Current.Properties["Timer1Start"]);
                        end = int.Parse((string)Application.Current.Properties["Timer1End"]);
                        
                        // These are the km/h presets. Only an exact pair of start and end values
                        // matches a preset.
                        if(start == 0 && end == 100)
                        {
                            Timer1RangeValue.Text = "0 - 100";
                        }
                        else if (start == 0 && end == 200)
                        {
                            Timer1RangeValue.Text = "0 - 200";
                        }
                        else if (start == 80 && end == 120)
                        {
                            Timer1RangeValue.Text = "80 - 120";
                        }
                        else if (start == 100 && end == 200)
                        {
                            Timer1RangeValue.Text = "100 - 200";
                        }
                        else
                        {
                            // The range unit is hidden here because the start and end rows show
                            // their own unit labels, which SetUnitViews sets.
                            Timer1RangeValue.Text = "User defined";
                            Timer1RangeUnit.IsVisible = false;
                            Timer1StartValue.Text = start.ToString();
                            Timer1EndValue.Text = end.ToString();
                            Timer1SpeedStartLayout.IsVisible = true;
                            Timer1SpeedEndLayout.IsVisible = true;
                        }
                        
                    }
                }
                else
                {
                    if (Application.Current.Properties.ContainsKey("Timer1Start") && Application.Current.Properties.ContainsKey("Timer1End"))
                    {
                        int start, end;
                        start = int.Parse((string)Application.Current.Properties["Timer1Start"]);
                        end = int.Parse((string)Application.Current.Properties["Timer1End"]);
                        // These are the mph presets, used for every Unit value other than "km".
                        // The same stored pair can therefore show as a preset under one unit and
                        // as "User defined" under the other.
                        if (start == 0 && end == 60)
                        {
                            Timer1RangeValue.Text = "0 - 60";
                        }
                        else if (start == 0 && end == 120)
                        {
                            Timer1RangeValue.Text = "0 - 120";
                        }
                        else if (start == 50 && end == 75)
                        {
                            Timer1RangeValue.Text = "50 - 75";
                        }
                        else if (start == 60 && end == 120)
                        {
                            Timer1RangeValue.Text = "60 - 120";
                        }
                        else
                        {
                            Timer1RangeValue.Text = "User defined";
                            Timer1RangeUnit.IsVisible = false;
                            Timer1StartValue.Text = start.ToString();
                            Timer1EndValue.Text = end.ToString();
                            Timer1SpeedStartLayout.IsVisible = true;
                            Timer1SpeedEndLayout.IsVisible = true;
                        }
                        
                    }
                }
                
                
            }
            else
                //set first timer distance
            {
                Timer1TypeValue.Text = "Distance";
                Timer1SpeedRange.IsVisible = false;
                Timer1SpeedStartLayout.IsVisible = false;
                Timer1SpeedEndLayout.IsVisible = false;
                Timer1DistanceRange.IsVisible = true;
                //set default values for first timer
                Timer1DistanceLayout.IsVisible = false;
                if (Application.Current.Properties.ContainsKey("Timer1Distance"))
                {
                    string data = (string)Application.Current.Properties["Timer1Distance"];
                    // Stored preset tokens are mapped to display labels, so "1/1" shows as "1 mi".
                    // These labels say ft or mi whatever the Unit setting is.
                    if (string.Compare(data, "60ft") == 0)
                    {
                        Timer1DistanceRangeValue.Text = "60 ft";
                    }
                    else if (string.Compare(data, "1/8") == 0)
                    {
                        Timer1DistanceRangeValue.Text = "1/8 mi";
                    }
                    else if (string.Compare(data, "1/4") == 0)
                    {
                        Timer1DistanceRangeValue.Text = "1/4 mi";
                    }
                    else if (string.Compare(data, "1/2") == 0)
                    {
                        Timer1DistanceRangeValue.Text = "1/2 mi";
                    }
                    else if (string.Compare(data, "1/1") == 0)
                    {
                        Timer1DistanceRangeValue.Text = "1 mi";
                    }
                    else
                    {
                        Timer1DistanceRangeValue.Text = "User defined";
                        // The stored value is parsed and printed with the invariant culture, so a
                        // dot decimal separator works on any device locale. For example, "2.345"
                        // is rounded to one decimal and shown as "2.3". A value that is not a
                        // number throws here.
                        Timer1DistanceValue.Text = Math.Round(Double.Parse((string)Application.Current.Properties["Timer1Distance"], System.Globalization.CultureInfo.InvariantCulture), 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                        Timer1DistanceLayout.IsVisible = true;
                    }
                }
            }
        } 

        /// <summary>
        /// Mirrors SetTimer1Views for the second timer, but everything depends on Timer2Enabled.
        /// The method also sets the switch to match, so it can be used both to load the page and to
        /// refresh it after a toggle.
        /// </summary>
        protected void SetTimer2Views()
        {
            // Only the exact string "true" enables the timer. Any other stored text takes the
            // disabled branch. A missing key throws, because the indexer is read without a check.
            if (string.Compare((string)Application.Current.Properties["Timer2Enabled"], "true") == 0)
            {
                Timer2Button.IsToggled = true;
                Timer2BoxView.IsVisible = true;
                Timer2TypeLayout.IsVisible = true;
                //set second timer type
                if (string.Compare((string)Application.Current.Properties["Timer2Type"], "Speed") == 0)
                {
                    Timer2TypeValue.Text = "Speed";
                    Timer2DistanceRange.IsVisible = false;
                    Timer2DistanceLayout.IsVisible = false;
                    Timer2SpeedRange.IsVisible = true;
                    Timer2SpeedStartLayout.IsVisible = false;
                    Timer2SpeedEndLayout.IsVisible = false;
                    Timer2RangeUnit.IsVisible = true;
                    //set default values for second timer
                    if (string.Compare((string)Application.Current.Properties["Unit"], "km") == 0)
                    {
                        // If either bound is missing, Timer2RangeValue keeps its earlier text, the
                        // same as for the first timer.
                        if (Application.Current.Properties.ContainsKey("Timer2Start") && Application.Current.Properties.ContainsKey("Timer2End"))
                        {
                            int start, end;
                            start = int.Parse((string)Application.Current.Properties["Timer2Start"]);
                            end = int.Parse((string)Application.Current.Properties["Timer2End"]);

                            if (start == 0 && end == 100)
                            {
                                Timer2RangeValue.Text = "0 - 100";
                            }
                            else if (start == 0 && end == 200)
                            {
                                Timer2RangeValue.Text = "0 - 200";
                            }
                            else if (start == 80 && end == 120)
                            {
                                Timer2RangeValue.Text = "80 - 120";
                            }
                            else if (start == 100 && end == 200)
                            {
                                Timer2RangeValue.Text = "100 - 200";
                            }
                            else
                            {
                                // This is the custom pair case: the combined range unit is hidden
                                // and the start and end rows with their own units are shown.
                                Timer2RangeValue.Text = "User defined";
                                Timer2RangeUnit.IsVisible = false;
                                Timer2StartValue.Text = start.ToString();
                                Timer2EndValue.Text = end.ToString();
                                Timer2SpeedStartLayout.IsVisible = true;
                                Timer2SpeedEndLayout.IsVisible = true;
                            }

                        }
                    }
                    else
                    {
                        // These are the mph presets for every Unit value other than "km", in the
                        // same table as for the first timer.
                        if (Application.Current.Properties.ContainsKey("Timer2Start") && Application.Current.Properties.ContainsKey("Timer2End"))
                        {
                            int start, end;
                            start = int.Parse((string)Application.Current.Properties["Timer2Start"]);
                            end = int.Parse((string)Application.Current.Properties["Timer2End"]);
                            if (start == 0 && end == 60)
                            {
                                Timer2RangeValue.Text = "0 - 60";
                            }
                            else if (start == 0 && end == 120)
                            {
                                Timer2RangeValue.Text = "0 - 120";
                            }
                            else if (start == 50 && end == 75)
                            {
                                Timer2RangeValue.Text = "50 - 75";
                            }
                            else if (start == 60 && end == 120)
                            {
                                Timer2RangeValue.Text = "60 - 120";
                            }
                            else
                            {
                                Timer2RangeValue.Text = "User defined";
                                Timer2RangeUnit.IsVisible = false;
                                Timer2StartValue.Text = start.ToString();
                                Timer2EndValue.Text = end.ToString();
                                Timer2SpeedStartLayout.IsVisible = true;
                                Timer2SpeedEndLayout.IsVisible = true;
                            }

                        }
                    }


                }
                else
                //set second timer distance
                {
                    Timer2TypeValue.Text = "Distance";
                    Timer2SpeedRange.IsVisible = false;
                    Timer2SpeedStartLayout.IsVisible = false;
                    Timer2SpeedEndLayout.IsVisible = false;
                    Timer2DistanceRange.IsVisible = true;
                    //set default values for second timer
                    Timer2DistanceLayout.IsVisible = false;
                    if (Application.Current.Properties.ContainsKey("Timer2Distance"))
                    {
                        string data = (string)Application.Current.Properties["Timer2Distance"];
                        // Uses the same token-to-label table as the first timer, with a parse of
                        // any other value as a custom distance.
                        if (string.Compare(data, "60ft") == 0)
                        {
                            Timer2DistanceRangeValue.Text = "60 ft";
                        }
                        else if (string.Compare(data, "1/8") == 0)
                        {
                            Timer2DistanceRangeValue.Text = "1/8 mi";
                        }
                        else if (string.Compare(data, "1/4") == 0)
                        {
                            Timer2DistanceRangeValue.Text = "1/4 mi";
                        }
                        else if (string.Compare(data, "1/2") == 0)
                        {
                            Timer2DistanceRangeValue.Text = "1/2 mi";
                        }
                        else if (string.Compare(data, "1/1") == 0)
                        {
                            Timer2DistanceRangeValue.Text = "1 mi";
                        }
                        else
                        {
                            Timer2DistanceRangeValue.Text = "User defined";
                            // The value is rounded to one decimal with the invariant culture, the
                            // same as the first timer's custom distance.
                            Timer2DistanceValue.Text = Math.Round(Double.Parse((string)Application.Current.Properties["Timer2Distance"], System.Globalization.CultureInfo.InvariantCulture), 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            Timer2DistanceLayout.IsVisible = true;
                        }
                    }
                }
            }
            else
            {
                // Hides every second timer row, including both range rows, which the enabled
                // branch would otherwise leave in place. The labels keep their last text until the
                // enabled branch runs again and rewrites them.
                Timer2Button.IsToggled = false;
                Timer2BoxView.IsVisible = false;
                Timer2TypeLayout.IsVisible = false;
                Timer2SpeedRange.IsVisible = false;
                Timer2DistanceRange.IsVisible = false;
                Timer2SpeedStartLayout.IsVisible = false;
                Timer2SpeedEndLayout.IsVisible = false;
                Timer2DistanceLayout.IsVisible = false;
            }
        }

        /// <summary>
        /// Sets only the unit labels of both timers and the unit display; any value other than "km"
        /// shows miles. The preset tables in SetTimer1Views and SetTimer2Views also depend on Unit,
        /// so a unit change needs those methods rerun as well as this one.
        /// </summary>
        protected void SetUnitViews()
        {
            if (string.Compare((string)Application.Current.Properties["Unit"], "km") == 0)
            {
                Timer1RangeUnit.Text = "km/h";
                Timer1StartUnit.Text = "km/h";
                Timer1EndUnit.Text = "km/h";
                Timer1DistanceUnit.Text = "km";

                Timer2RangeUnit.Text = "km/h";
                Timer2StartUnit.Text = "km/h";
                Timer2EndUnit.Text = "km/h";
                Timer2DistanceUnit.Text = "km";

                UnitValue.Text = "km";
            }
            else
            {
                Timer1RangeUnit.Text = "mph";
                Timer1StartUnit.Text = "mph";
                Timer1EndUnit.Text = "mph";
                Timer1DistanceUnit.Text = "mi";

                Timer2RangeUnit.Text = "mph";
                Timer2StartUnit.Text = "mph";
                Timer2EndUnit.Text = "mph";
                Timer2DistanceUnit.Text = "mi";

                UnitValue.Text = "mi";
            }
        }

        /// <summary>
        /// Any stored value other than the exact "true", such as "True", leaves the switch off. A
        /// missing key throws before the switch is touched.
        /// </summary>
        protected void SetSoundSwitch()
        {
            if (string.Compare((string)Application.Current.Properties["SoundEnabled"], "true") == 0)
            {
                SoundButton.IsToggled = true;
            }
            else
            {
                SoundButton.IsToggled = false;
            }
        }

        /// <summary>
        /// Returning true stops the default back navigation right away, whatever the user answers.
        /// The alert is not awaited. The continuation runs after the dialog closes, and task.Result
        /// is true only for "Yes". The page then sends a "Shutdown" message through MessagingCenter
        /// with itself as sender, for whichever subscriber handles closing.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            this.DisplayAlert("Exit", "Do you want to close GPS Race Timer?", "Yes", "No").ContinueWith((task) =>
            {
                if (task.Result)
                {            
                    MessagingCenter.Send(this, "Shutdown");
                }
            });
            return true;
        }

        /// <summary>
        /// Writes two uppercase hex digits for each byte in order. For example, { 0x0A, 0xFF }
        /// gives "0AFF", and an empty array gives an empty string.
        /// </summary>
        private static string ByteArrayToString(byte[] arrInput)
        {
            int i;
            StringBuilder sOutput = new StringBuilder(arrInput.Length);
            for (i = 0; i < arrInput.Length; i++)
            {
                sOutput.Append(arrInput[i].ToString("X2"));
            }
            return sOutput.ToString();
        }

        /// <summary>
        /// Asks for storage write permission only when it is not already granted, so a user who has
        /// granted it sees no prompt. The status returned is the final one and may still be denied,
        /// so callers must check it before writing.
        /// </summary>
        private async Task<PermissionStatus> CheckAndRequestStoragePermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.StorageWrite>();
            }
            return status;
        }
    }
}
