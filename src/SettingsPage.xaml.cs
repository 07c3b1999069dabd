/*
 * Settings screen that lets the user pick, through action sheets, each of two timers' type, speed
 * range, start and end speed, and distance, plus the unit, the sound switch and a CSV export of
 * stored runs. All settings are kept as strings in Application.Current.Properties, which is shared
 * state read back by SetTimer1Views, SetTimer2Views and SetUnitViews. The constructor wires one
 * tap recognizer to every editable view and then calls those refresh methods. TapRecognized
 * identifies the tapped view, shows a sheet, writes the chosen value and then refreshes the
 * affected views. Switching the unit also converts both timers' stored speeds and numeric
 * distances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Globalization;
using System.IO;
using Rg.Plugins.Popup.Extensions;

namespace Race2
{
	public partial class SettingsPage : ContentPage
	{
        /// <summary>
        /// Builds the page, makes the listed views tappable and fills them from the stored settings
        /// so that the first screen shows the current values.
        /// </summary>
        public SettingsPage()
        {
            // InitializeComponent creates the XAML-named views, so it must run before any of those
            // fields are used below.
            InitializeComponent();

            // Sets the shared App.Highlight value on construction; its meaning lies outside this
            // page.
            App.Highlight = 3;

            // A Label has no Clicked event, so one tap recognizer serves every value that
            // TapRecognized tells apart by its sender.
            var tapGestureRecognizer = new TapGestureRecognizer();
            // TapRecognized is async void, so each tap runs independently and any exception it
            // does not catch is not returned to this caller.
            tapGestureRecognizer.Tapped += TapRecognized;
            // Every view listed here reaches TapRecognized, and each needs a matching sender check
            // there; a view listed without a check is tappable but does nothing.
            View[] tappableViews =
            {
                Timer1TypeValue, Timer1RangeValue, Timer1RangeUnit, Timer1DistanceRangeValue,
                Timer1StartValue, Timer1StartUnit, Timer1EndValue, Timer1EndUnit, Timer1DistanceValue, Timer1DistanceUnit,
                Timer2TypeValue, Timer2RangeValue, Timer2RangeUnit, Timer2DistanceRangeValue,
                Timer2StartValue, Timer2StartUnit, Timer2EndValue, Timer2EndUnit, Timer2DistanceValue, Timer2DistanceUnit,
                UnitValue, InfoButton, ExportLabel, ImportLabel
            };
            foreach (View view in tappableViews)
            {
                // The same recognizer instance is shared, so TapRecognized relies on the sender
                // argument rather than on the recognizer to tell the views apart.
                view.GestureRecognizers.Add(tapGestureRecognizer);
            }

            // The initial refresh reads from Properties, so the Timer, Unit and related keys are
            // expected to exist before the page is built.
            SetTimer1Views();
            SetTimer2Views();
            SetUnitViews();
            SetSoundSwitch();
        }

        /// <summary>
        /// Handles a tap on any registered view by checking its sender identity, awaiting an action
        /// sheet or popup, writing the result to Properties and refreshing the views. The Timer1
        /// and Timer2 branches mirror each other and differ only in their key prefix. Properties
        /// values are cast to string and parsed, so each branch assumes the keys hold strings in
        /// the formats written here.
        /// </summary>
        async void TapRecognized(object s, EventArgs e)
        {
            // The cast succeeds for every sender because the recognizer is attached only to View
            // instances.
            var sender = (View)s;

            if (sender == Timer1TypeValue)
            {
                // DisplayActionSheet returns the chosen button text, or null if the sheet is
                // dismissed.
                var result = await DisplayActionSheet("Timer 1 type:", null, null, "Speed", "Distance");
                // Only an exact "Speed" match selects speed; any other result, including a null
                // from a dismissed sheet, stores "Distance".
                if(String.Compare(result, "Speed") == 0)
                {
                    Application.Current.Properties["Timer1Type"] = "Speed";
                }
                else
                {
                    Application.Current.Properties["Timer1Type"] = "Distance";
                }
                SetTimer1Views();
            }
            else if (sender == Timer1RangeValue || sender == Timer1RangeUnit)
            {
                // The preset ranges offered depend on the current unit: round kilometre values
                // when the unit is "km", and round mile values otherwise.
                if(String.Compare((string)Application.Current.Properties["Unit"], "km") == 0)
                { 
                    // Each preset is stored as two separate integer strings, Timer1Start and
                    // Timer1End, which the start and end speed branches later parse.
                    var result = await DisplayActionSheet("Timer 1 range:", null, null, "0 - 100", "0 - 200", "80 - 120", "100 - 200", "User defined");

                    if (String.Compare(result, "0 - 100") == 0)
                    {
                        Application.Current.Properties["Timer1Start"] = "0";
                        Application.Current.Properties["Timer1End"] = "100";
                    }
                    else if (String.Compare(result, "0 - 200") == 0)
                    {
                        Application.Current.Properties["Timer1Start"] = "0";
                        Application.Current.Properties["Timer1End"] = "200";
                    }
                    else if (String.Compare(result, "80 - 120") == 0)
                    {
                        Application.Current.Properties["Timer1Start"] = "80";
                        Application.Current.Properties["Timer1End"] = "120";
                    }
                    else if (String.Compare(result, "100 - 200") == 0)
                    {
                        Application.Current.Properties["Timer1Start"] = "100";
                        Application.Current.Properties["Timer1End"] = "200";
                    }
                    else
                    {
                        // "User defined" and a dismissed sheet both fall through to here and store
                        // 0 to 80; the user can then adjust the start and end speed on their own.
                        Application.Current.Properties["Timer1Start"] = "0";
                        Application.Current.Properties["Timer1End"] = "80";
                    }
                }
                else
                {
                    // Mile presets; the unit-switch branch maps each of these pairs one-to-one to
                    // a kilometre preset and back, e.g. 50 - 75 with 80 - 120.
                    var result = await DisplayActionSheet("Timer 1 range:", null, null, "0 - 60", "0 - 120", "50 - 75", "60 - 120", "User defined");

                    if (String.Compare(result, "0 - 60") == 0)
                    {
                        Application.Current.Properties["Timer1Start"] = "0";
                        Application.Current.Properties["Timer1End"] = "60";
                    }
                    else if (String.Compare(result, "0 - 120") == 0)
                    {
                        Application.Current.Properties["Timer1Start"] = "0";
                        Application.Current.Properties["Timer1End"] = "120";
                    }
                    else if(String.Compare(result, "50 - 75") == 0)
                    {
                        Application.Current.Properties["Timer1Start"] = "50";
                        Application.Current.Properties["Timer1End"] = "75";
                    }
                    else if(String.Compare(result, "60 - 120") == 0)
                    {
                        Application.Current.Properties["Timer1Start"] = "60";
                        Application.Current.Properties["Timer1End"] = "120";
                    }
                    else
                    {
                        // As in the kilometre branch, any unmatched result stores 0 to 80.
                        Application.Current.Properties["Timer1Start"] = "0";
                        Application.Current.Properties["Timer1End"] = "80";
                    }
                }
                // Refreshes after the two range keys have been written, so the displayed start and
                // end values update together.
                SetTimer1Views();
            }
            else if(sender == Timer1DistanceRangeValue)
            {
                // Preset distances are stored as short codes ("60ft", "1/8", "1/4", "1/2", "1/1")
                // instead of numbers; the unit-switch branch recognises these codes and leaves
                // them unconverted.
                var result = await DisplayActionSheet("Timer 1 distance:", null, null, "60 ft", "1/8 mi", "1/4 mi", "1/2 mi", "1 mi", "User defined");

                if (String.Compare(result, "60 ft") == 0)
                {
                    Application.Current.Properties["Timer1Distance"] = "60ft";
                }
                else if (String.Compare(result, "1/8 mi") == 0)
                {
                    Application.Current.Properties["Timer1Distance"] = "1/8";
                }
                else if (String.Compare(result, "1/4 mi") == 0)
                {
                    Application.Current.Properties["Timer1Distance"] = "1/4";
                }
                else if (String.Compare(result, "1/2 mi") == 0)
                {
                    Application.Current.Properties["Timer1Distance"] = "1/2";
                }
                else if (String.Compare(result, "1 mi") == 0)
                {
                    Application.Current.Properties["Timer1Distance"] = "1/1";
                }
                else
                {
                    // "User defined" and a dismissed sheet both store the numeric distance "0.5",
                    // which the distance value sheet below can then change in 0.1 steps.
                    Application.Current.Properties["Timer1Distance"] = "0.5";
                }
                SetTimer1Views();
            }
            else if(sender == Timer1StartValue || sender == Timer1StartUnit)
            {
                var result = await DisplayActionSheet("Timer 1 start speed:", null, null, "0", "5", "10", "20", "30","40", "50", "60", "70", "80", "90", "100", "110", "120", "130", "140", "150", "160", "170", "180", "190", "200", "210", "220", "230", "240", "250");
                // A sheet dismissed without a choice gives null, which keeps the stored value; the
                // same holds for the other speed and distance sheets below.
                Application.Current.Properties["Timer1Start"] = result ?? Application.Current.Properties["Timer1Start"];
                // Parses both bounds after the new start is stored, so the ordering check below
                // compares the values as they are now saved.
                int start = Int32.Parse((string)Application.Current.Properties["Timer1Start"]);
                int end = Int32.Parse((string)Application.Current.Properties["Timer1End"]);
                // Keeps the start below the end. For example, start 120 with end 100 sets end to
                // 130. The largest start offered, 250, yields 260, which is still one of the end
                // sheet's choices.
                if (start >= end)
                {
                    Application.Current.Properties["Timer1End"] = (start + 10).ToString();
                }

                SetTimer1Views();
            }
            else if(sender == Timer1EndValue || sender == Timer1EndUnit)
            {
                // End speeds begin at 10, so every end chosen here leaves room for a start at
                // least 10 lower.
                var result = await DisplayActionSheet("Timer 1 end speed:", null, null, "10", "20", "30","40", "50", "60", "70", "80", "90", "100", "110", "120", "130", "140", "150", "160", "170", "180", "190", "200", "210", "220", "230", "240", "250", "260", "270", "280", "290", "300", "310", "320", "330","340", "350");
                Application.Current.Properties["Timer1End"] = result ?? Application.Current.Properties["Timer1End"];
                // The new end is parsed after being stored so that the check below uses the value
                // just chosen.
                int end = Int32.Parse((string)Application.Current.Properties["Timer1End"]);
                int start = Int32.Parse((string)Application.Current.Properties["Timer1Start"]);
                // If the end no longer exceeds the start, the start is moved to 10 below the end.
                // For example, end 40 with start 80 gives start 30. The smallest end, 10, gives
                // start 0, so start never goes negative.
                if (end <= start && start > 9)
                {
                    Application.Current.Properties["Timer1Start"] = (end - 10).ToString();
                }

                SetTimer1Views();
            }
            else if(sender == Timer1DistanceValue || sender == Timer1DistanceUnit)
            {
                // Numeric distances use a '.' decimal point, which matches the invariant-culture
                // parsing in the unit-switch branch.
                var result = await DisplayActionSheet("Timer 1 distance:", null, null, "0.1", "0.2", "0.3","0.4", "0.5", "0.6", "0.7", "0.8", "0.9", "1.0", "1.1", "1.2", "1.3", "1.4", "1.5", "1.6", "1.7", "1.8", "1.9", "2.0");
                // A chosen value replaces any preset code such as "1/4", so after this the
                // distance becomes subject to unit conversion.
                Application.Current.Properties["Timer1Distance"] = result ?? Application.Current.Properties["Timer1Distance"];

                SetTimer1Views();
            }
            else if(sender == Timer2TypeValue)
            {
                // Timer 2 repeats the Timer 1 logic against the Timer2 keys; a dismissed sheet
                // again stores "Distance".
                var result = await DisplayActionSheet("Timer 2 type:", null, null, "Speed", "Distance");
                if(String.Compare(result, "Speed") == 0)
                {
                    Application.Current.Properties["Timer2Type"] = "Speed";
                }
                else
                {
                    Application.Current.Properties["Timer2Type"] = "Distance";
                }
                SetTimer2Views();
            }
            else if (sender == Timer2RangeValue || sender == Timer2RangeUnit)
            {
                // Same unit-dependent presets as Timer 1, with unmatched results again storing 0
                // to 80.
                if (String.Compare((string)Application.Current.Properties["Unit"], "km") == 0)
                {
                    var result = await DisplayActionSheet("Timer 2 range:", null, null, "0 - 100", "0 - 200", "80 - 120", "100 - 200", "User defined");

                    if (String.Compare(result, "0 - 100") == 0)
                    {
                        Application.Current.Properties["Timer2Start"] = "0";
                        Application.Current.Properties["Timer2End"] = "100";
                    }
                    else if (String.Compare(result, "0 - 200") == 0)
                    {
                        Application.Current.Properties["Timer2Start"] = "0";
                        Application.Current.Properties["Timer2End"] = "200";
                    }
                    else if (String.Compare(result, "80 - 120") == 0)
                    {
                        Application.Current.Properties["Timer2Start"] = "80";
                        Application.Current.Properties["Timer2End"] = "120";
                    }
                    else if (String.Compare(result, "100 - 200") == 0)
                    {
                        Application.Current.Properties["Timer2Start"] = "100";
                        Application.Current.Properties["Timer2End"] = "200";
                    }
                    else
                    {
                        Application.Current.Properties["Timer2Start"] = "0";
                        Application.Current.Properties["Timer2End"] = "80";
                    }
                }
                else
                {
                    var result = await DisplayActionSheet("Timer 2 range:", null, null, "0 - 60", "0 - 120", "50 - 75", "60 - 120", "User defined");

                    if (String.Compare(result, "0 - 60") == 0)
                    {
                        Application.Current.Properties["Timer2Start"] = "0";
                        Application.Current.Properties["Timer2End"] = "60";
                    }
                    else if (String.Compare(result, "0 - 120") == 0)
                    {
                        Application.Current.Properties["Timer2Start"] = "0";
                        Application.Current.Properties["Timer2End"] = "120";
                    }
                    else if (String.Compare(result, "50 - 75") == 0)
                    {
                        Application.Current.Properties["Timer2Start"] = "50";
                        Application.Current.Properties["Timer2End"] = "75";
                    }
                    else if (String.Compare(result, "60 - 120") == 0)
                    {
                        Application.Current.Properties["Timer2Start"] = "60";
                        Application.Current.Properties["Timer2End"] = "120";
                    }
                    else
                    {
                        Application.Current.Properties["Timer2Start"] = "0";
                        Application.Current.Properties["Timer2End"] = "80";
                    }
                }
                SetTimer2Views();
            }
            else if (sender == Timer2DistanceRangeValue)
            {
                // Same preset codes as Timer 1, with "0.5" stored for "User defined" or a
                // dismissed sheet.
                var result = await DisplayActionSheet("Timer 2 distance:", null, null, "60 ft", "1/8 mi", "1/4 mi", "1/2 mi", "1 mi", "User defined");

                if (String.Compare(result, "60 ft") == 0)
                {
                    Application.Current.Properties["Timer2Distance"] = "60ft";
                }
                else if (String.Compare(result, "1/8 mi") == 0)
                {
                    Application.Current.Properties["Timer2Distance"] = "1/8";
                }
                else if (String.Compare(result, "1/4 mi") == 0)
                {
                    Application.Current.Properties["Timer2Distance"] = "1/4";
                }
                else if (String.Compare(result, "1/2 mi") == 0)
                {
                    Application.Current.Properties["Timer2Distance"] = "1/2";
                }
                else if (String.Compare(result, "1 mi") == 0)
                {
                    Application.Current.Properties["Timer2Distance"] = "1/1";
                }
                else
                {
                    Application.Current.Properties["Timer2Distance"] = "0.5";
                }
                SetTimer2Views();
            }
            else if (sender == Timer2StartValue || sender == Timer2StartUnit)
            {
                // A null result keeps the stored start, as in the Timer 1 branch.
                var result = await DisplayActionSheet("Timer 2 start speed:", null, null, "0", "5", "10", "20", "30", "40", "50", "60", "70", "80", "90", "100", "110", "120", "130", "140", "150", "160", "170", "180", "190", "200", "210", "220", "230", "240", "250");
                Application.Current.Properties["Timer2Start"] = result ?? Application.Current.Properties["Timer2Start"];
                int start = Int32.Parse((string)Application.Current.Properties["Timer2Start"]);
                int end = Int32.Parse((string)Application.Current.Properties["Timer2End"]);
                // Same ordering rule as Timer 1: a start at or above the end pushes the end to
                // start + 10.
                if (start >= end)
                {
                    Application.Current.Properties["Timer2End"] = (start + 10).ToString();
                }

                SetTimer2Views();
            }
            else if (sender == Timer2EndValue || sender == Timer2EndUnit)
            {
                // A null result keeps the stored end.
                var result = await DisplayActionSheet("Timer 2 end speed:", null, null, "10", "20", "30", "40", "50", "60", "70", "80", "90", "100", "110", "120", "130", "140", "150", "160", "170", "180", "190", "200", "210", "220", "230", "240", "250", "260", "270", "280", "290", "300", "310", "320", "330", "340", "350");
                Application.Current.Properties["Timer2End"] = result ?? Application.Current.Properties["Timer2End"];
                int end = Int32.Parse((string)Application.Current.Properties["Timer2End"]);
                int start = Int32.Parse((string)Application.Current.Properties["Timer2Start"]);
                // Same ordering rule as Timer 1: an end at or below a start above 9 pulls the
                // start to end - 10.
                if (end <= start && start > 9)
                {
                    Application.Current.Properties["Timer2Start"] = (end - 10).ToString();
                }

                SetTimer2Views();
            }
            else if (sender == Timer2DistanceValue || sender == Timer2DistanceUnit)
            {
                // Same numeric distance list as Timer 1, stored as chosen or left unchanged on
                // null.
                var result = await DisplayActionSheet("Timer 2 distance:", null, null, "0.1", "0.2", "0.3", "0.4", "0.5", "0.6", "0.7", "0.8", "0.9", "1.0", "1.1", "1.2", "1.3", "1.4", "1.5", "1.6", "1.7", "1.8", "1.9", "2.0");
                Application.Current.Properties["Timer2Distance"] = result ?? Application.Current.Properties["Timer2Distance"];

                SetTimer2Views();
            }
            else if(sender == UnitValue)
            {
                // Changing the unit rewrites the speed and distance values of both timers so that
                // they keep describing roughly the same physical setting.
                var result = await DisplayActionSheet("Unit type:", null, null, "Kilometer", "Mile");
                // Converts only on a real change from "mi" to "km". Picking the current unit or
                // dismissing the sheet skips both blocks, and the views are simply refreshed.
                if(String.Compare(result, "Kilometer") == 0 && String.Compare((string)Application.Current.Properties["Unit"], "mi") == 0)
                {
                    Application.Current.Properties["Unit"] = "km";

                    // Each mile preset pair is mapped to its kilometre preset instead of
                    // multiplying, which keeps round values such as 0 - 60 becoming 0 - 100 rather
                    // than 0 - 97.
                    if(Int32.Parse((string)Application.Current.Properties["Timer1Start"]) == 0 && Int32.Parse((string)Application.Current.Properties["Timer1End"]) == 60)
                    {
                        Application.Current.Properties["Timer1Start"] = "0";
                        Application.Current.Properties["Timer1End"] = "100";
                    }
                    else if (Int32.Parse((string)Application.Current.Properties["Timer1Start"]) == 0 && Int32.Parse((string)Application.Current.Properties["Timer1End"]) == 120)
                    {
                        Application.Current.Properties["Timer1Start"] = "0";
                        Application.Current.Properties["Timer1End"] = "200";
                    }
                    else if (Int32.Parse((string)Application.Current.Properties["Timer1Start"]) == 50 && Int32.Parse((string)Application.Current.Properties["Timer1End"]) == 75)
                    {
                        Application.Current.Properties["Timer1Start"] = "80";
                        Application.Current.Properties["Timer1End"] = "120";
                    }
                    else if (Int32.Parse((string)Application.Current.Properties["Timer1Start"]) == 60 && Int32.Parse((string)Application.Current.Properties["Timer1End"]) == 120)
                    {
                        Application.Current.Properties["Timer1Start"] = "100";
                        Application.Current.Properties["Timer1End"] = "200";
                    }
                    else
                    {
                        // Non-preset speeds are multiplied by 1.609 and rounded to a whole number
                        // so that they still parse as Int32 later. For example, 30 - 90 mi becomes
                        // 48 - 145 km (48.27 and 144.81). Math.Round rounds an exact .5 to the
                        // nearest even number.
                        Application.Current.Properties["Timer1Start"] = Math.Round((Int32.Parse((string)Application.Current.Properties["Timer1Start"])) * 1.609).ToString();
                        Application.Current.Properties["Timer1End"] = Math.Round((Int32.Parse((string)Application.Current.Properties["Timer1End"])) * 1.609).ToString();
                    }

                    // Timer 2 gets the same preset mapping and factor conversion as Timer 1.
                    if (Int32.Parse((string)Application.Current.Properties["Timer2Start"]) == 0 && Int32.Parse((string)Application.Current.Properties["Timer2End"]) == 60)
                    {
                        Application.Current.Properties["Timer2Start"] = "0";
                        Application.Current.Properties["Timer2End"] = "100";
                    }
                    else if (Int32.Parse((string)Application.Current.Properties["Timer2Start"]) == 0 && Int32.Parse((string)Application.Current.Properties["Timer2End"]) == 120)
                    {
                        Application.Current.Properties["Timer2Start"] = "0";
                        Application.Current.Properties["Timer2End"] = "200";
                    }
                    else if (Int32.Parse((string)Application.Current.Properties["Timer2Start"]) == 50 && Int32.Parse((string)Application.Current.Properties["Timer2End"]) == 75)
                    {
                        Application.Current.Properties["Timer2Start"] = "80";
                        Application.Current.Properties["Timer2End"] = "120";
                    }
                    else if (Int32.Parse((string)Application.Current.Properties["Timer2Start"]) == 60 && Int32.Parse((string)Application.Current.Properties["Timer2End"]) == 120)
                    {
                        Application.Current.Properties["Timer2Start"] = "100";
                        Application.Current.Properties["Timer2End"] = "200";
                    }
                    else
                    {
                        Application.Current.Properties["Timer2Start"] = Math.Round((Int32.Parse((string)Application.Current.Properties["Timer2Start"])) * 1.609).ToString();
                        Application.Current.Properties["Timer2End"] = Math.Round((Int32.Parse((string)Application.Current.Properties["Timer2End"])) * 1.609).ToString();
                    }

                    // A distance that is not one of the five preset codes is treated as a decimal
                    // number and converted; the preset codes are left untouched.
                    if (String.Compare((string)Application.Current.Properties["Timer1Distance"], "60ft") != 0 && String.Compare((string)Application.Current.Properties["Timer1Distance"], "1/8") != 0 && String.Compare((string)Application.Current.Properties["Timer1Distance"], "1/4") != 0 && String.Compare((string)Application.Current.Properties["Timer1Distance"], "1/2") != 0 && String.Compare((string)Application.Current.Properties["Timer1Distance"], "1/1") != 0)
                    {
                        // Rounds to one decimal and formats with the invariant culture, so the
                        // stored value keeps the '.' form used by the distance sheet. For example,
                        // 0.5 mi becomes 0.8045, which rounds to 0.8 km.
                        Application.Current.Properties["Timer1Distance"] = Math.Round(Double.Parse((string)Application.Current.Properties["Timer1Distance"], CultureInfo.InvariantCulture) * 1.609, 1).ToString(CultureInfo.InvariantCulture);
                    }

                    if (String.Compare((string)Application.Current.Properties["Timer2Distance"], "60ft") != 0 && String.Compare((string)Application.Current.Properties["Timer2Distance"], "1/8") != 0 && String.Compare((string)Application.Current.Properties["Timer2Distance"], "1/4") != 0 && String.Compare((string)Application.Current.Properties["Timer2Distance"], "1/2") != 0 && String.Compare((string)Application.Current.Properties["Timer2Distance"], "1/1") != 0)
                    {
                        Application.Current.Properties["Timer2Distance"] = Math.Round(Double.Parse((string)Application.Current.Properties["Timer2Distance"], CultureInfo.InvariantCulture) * 1.609, 1).ToString(CultureInfo.InvariantCulture);
                    }
                }
                // This check runs after the kilometre block, which has already set Unit to "km";
                // it does not fire again because the result was "Kilometer", not "Mile". Together,
                // the result and current-unit tests allow only one conversion per tap.
                if (String.Compare(result, "Mile") == 0 && String.Compare((string)Application.Current.Properties["Unit"], "km") == 0)
                {
                    // Reverse conversion: kilometre presets map back to mile presets, and other
                    // values are divided by 1.609.
                    Application.Current.Properties["Unit"] = "mi";

                    if (Int32.Parse((string)Application.Current.Properties["Timer1Start"]) == 0 && Int32.Parse((string)Application.Current.Properties["Timer1End"]) == 100)
                    {
                        Application.Current.Properties["Timer1Start"] = "0";
                        Application.Current.Properties["Timer1End"] = "60";
                    }
                    else if (Int32.Parse((string)Application.Current.Properties["Timer1Start"]) == 0 && Int32.Parse((string)Application.Current.Properties["Timer1End"]) == 200)
                    {
                        Application.Current.Properties["Timer1Start"] = "0";
                        Application.Current.Properties["Timer1End"] = "120";
                    }
                    else if (Int32.Parse((string)Application.Current.Properties["Timer1Start"]) == 80 && Int32.Parse((string)Application.Current.Properties["Timer1End"]) == 120)
                    {
                        Application.Current.Properties["Timer1Start"] = "50";
                        Application.Current.Properties["Timer1End"] = "75";
                    }
                    else if (Int32.Parse((string)Application.Current.Properties["Timer1Start"]) == 100 && Int32.Parse((string)Application.Current.Properties["Timer1End"]) == 200)
                    {
                        Application.Current.Properties["Timer1Start"] = "60";
                        Application.Current.Properties["Timer1End"] = "120";
                    }
                    else
                    {
                        // Dividing reverses the forward example: 48 / 1.609 = 29.83 rounds to 30,
                        // and 145 / 1.609 = 90.12 rounds to 90. Values that were not produced by a
                        // forward conversion can drift by one after rounding.
                        Application.Current.Properties["Timer1Start"] = Math.Round((Int32.Parse((string)Application.Current.Properties["Timer1Start"])) / 1.609).ToString();
                        Application.Current.Properties["Timer1End"] = Math.Round((Int32.Parse((string)Application.Current.Properties["Timer1End"])) / 1.609).ToString();
                    }

                    if (Int32.Parse((string)Application.Current.Properties["Timer2Start"]) == 0 && Int32.Parse((string)Application.Current.Properties["Timer2End"]) == 100)
                    {
                        Application.Current.Properties["Timer2Start"] = "0";
                        Application.Current.Properties["Timer2End"] = "60";
                    }
                    else if (Int32.Parse((string)Application.Current.Properties["Timer2Start"]) == 0 && Int32.Parse((string)Application.Current.Properties["Timer2End"]) == 200)
                    {
                        Application.Current.Properties["Timer2Start"] = "0";
                        Application.Current.Properties["Timer2End"] = "120";
                    }
                    else if (Int32.Parse((string)Application.Current.Properties["Timer2Start"]) == 80 && Int32.Parse((string)Application.Current.Properties["Timer2End"]) == 120)
                    {
                        Application.Current.Properties["Timer2Start"] = "50";
                        Application.Current.Properties["Timer2End"] = "75";
                    }
                    else if (Int32.Parse((string)Application.Current.Properties["Timer2Start"]) == 100 && Int32.Parse((string)Application.Current.Properties["Timer2End"]) == 200)
                    {
                        Application.Current.Properties["Timer2Start"] = "60";
                        Application.Current.Properties["Timer2End"] = "120";
                    }
                    else
                    {
                        Application.Current.Properties["Timer2Start"] = Math.Round((Int32.Parse((string)Application.Current.Properties["Timer2Start"])) / 1.609).ToString();
                        Application.Current.Properties["Timer2End"] = Math.Round((Int32.Parse((string)Application.Current.Properties["Timer2End"])) / 1.609).ToString();
                    }

                    // Same preset-code exclusion as the kilometre direction; only numeric
                    // distances are divided.
                    if (String.Compare((string)Application.Current.Properties["Timer1Distance"], "60ft") != 0 && String.Compare((string)Application.Current.Properties["Timer1Distance"], "1/8") != 0 && String.Compare((string)Application.Current.Properties["Timer1Distance"], "1/4") != 0 && String.Compare((string)Application.Current.Properties["Timer1Distance"], "1/2") != 0 && String.Compare((string)Application.Current.Properties["Timer1Distance"], "1/1") != 0)
                    {
                        // For example, 0.8 km / 1.609 = 0.497, which rounds to 0.5 mi at one
                        // decimal.
                        Application.Current.Properties["Timer1Distance"] = Math.Round(Double.Parse((string)Application.Current.Properties["Timer1Distance"], CultureInfo.InvariantCulture) / 1.609, 1).ToString(CultureInfo.InvariantCulture);
                    }

                    if (String.Compare((string)Application.Current.Properties["Timer2Distance"], "60ft") != 0 && String.Compare((string)Application.Current.Properties["Timer2Distance"], "1/8") != 0 && String.Compare((string)Application.Current.Properties["Timer2Distance"], "1/4") != 0 && String.Compare((string)Application.Current.Properties["Timer2Distance"], "1/2") != 0 && String.Compare((string)Application.Current.Properties["Timer2Distance"], "1/1") != 0)
                    {
                        Application.Current.Properties["Timer2Distance"] = Math.Round(Double.Parse((string)Application.Current.Properties["Timer2Distance"], CultureInfo.InvariantCulture) / 1.609, 1).ToString(CultureInfo.InvariantCulture);
                    }
                }

                // All three refreshes run because a unit change can alter both timers' values as
                // well as the unit display.
                SetTimer1Views();
                SetTimer2Views();
                SetUnitViews();
            }
            // These checks are separate ifs, not part of the else-if chain above, but each tests a
            // different view, so at most one branch of the whole handler runs per tap.
            if (sender == InfoButton)
            {
                // The popup is pushed through the Rg.Plugins.Popup navigation extension and shown
                // over this page.
                await Navigation.PushPopupAsync(new InfoPopupPage());
            }

            // Import is handled entirely by ImportPopup; this page only opens it.
            if (sender == ImportLabel)
            {
                await Navigation.PushPopupAsync(new ImportPopup());
            }

            // Exports all stored runs to a semicolon-separated CSV file and reports the outcome in
            // an ExportResultPopup.
            if (sender == ExportLabel)
            {
                // With no runs stored, nothing is written and no popup is shown.
                if (App.database.GetItems<Run>().OrderByDescending(run => run.RaceUtcDateTime).Count() > 0) //export only if there is at least one run
                {
                    // Lines are gathered in memory first, so the file is written in a single call.
                    List<String> backupLines = new List<string>();
                    // The header lists 21 semicolon-separated columns, and each data row is
                    // expected to supply the first 20 through Run.ToString, with the hash appended
                    // as the last column.
                    backupLines.Add("ID;RaceUtcDateTime;Unit;Name;Type1;StartSpeed1;EndSpeed1;EndDistance1;StartAltitude1;EndAltitude1;Time1;GpsAccuracy1;Type2;StartSpeed2;EndSpeed2;EndDistance2;StartAltitude2;EndAltitude2;Time2;GpsAccuracy2;Hash");
                    // Rows are written newest first, ordered by RaceUtcDateTime.
                    foreach (var item in App.database.GetItems<Run>().OrderByDescending(run => run.RaceUtcDateTime))
                    {
                        // The row text is computed once and used both for hashing and as the
                        // written line, so the hash always covers exactly the exported text.
                        string row = item.ToString();
                        // The hash input is the row followed by the fixed text "ImportExport",
                        // encoded as ASCII; any code that checks these rows must rebuild the input
                        // in the same way.
                        var buffer = System.Text.Encoding.ASCII.GetBytes(row + "ImportExport");
                        var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                        // MD5 produces a 16-byte digest for each row, which ByteArrayToString
                        // turns into the text of the Hash column.
                        var hash = md5.ComputeHash(buffer);
                        // The hash is appended after a ';' as the last field of the row.
                        backupLines.Add(row + ";" + ByteArrayToString(hash));
                    }
                    // A trailing version line follows all the data rows.
                    backupLines.Add("version=1.0"); //GPSRaceTimer version

                    //filename
                    string dateTimeString = DateTime.Now.ToShortDateString() + "_" + DateTime.Now.ToLongTimeString();
                    // The short date and long time strings depend on the device culture. Spaces,
                    // slashes and colons are replaced because a slash would act as a directory
                    // separator inside the file name and public storage rejects a colon. For
                    // example, "3/14/2021 10:05:00 AM" becomes "3-14-2021_10-05-00_AM".
                    dateTimeString = dateTimeString.Replace(' ', '_');
                    dateTimeString = dateTimeString.Replace('/', '-');
                    dateTimeString = dateTimeString.Replace(':', '-');
                    // The file name contains the time down to seconds, so separate exports
                    // normally create separate files; File.AppendAllLines would append if a file
                    // with the same name already existed.
                    var localFilename = "GPSRaceTimer_Backup_" + dateTimeString + ".csv";
                    // Any exception from writing the file or checking permission falls through to
                    // the failure popup below.
                    try
                    {
                        // The platform decides where the file is written: the app's documents
                        // folder on iOS, and a public external folder on other platforms.
                        if (DeviceInfo.Platform == DevicePlatform.iOS)
                        {
                            // AppendAllLines creates the file if it is missing and writes each
                            // list entry as one line.
                            File.AppendAllLines(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), localFilename), backupLines);
                            // On success the popup receives the file name; no folder path is
                            // passed for iOS.
                            await Navigation.PushPopupAsync(new ExportResultPopup("iOS", true, localFilename, null));
                        }
                        else //android
                        {
                            // Storage permission is checked or requested before writing; if it is
                            // not granted, nothing is written and no popup is shown.
                            if (await CheckAndRequestStoragePermission() == PermissionStatus.Granted)
                            {
                                //file
                                Directory.CreateDirectory(DependencyService.Get<IPathService>().getAndroidPublicExternalFolder() + "/GPSRaceTimer");
                                // CreateDirectory above does nothing if the folder already exists,
                                // so this path is always valid here.
                                var path = DependencyService.Get<IPathService>().getAndroidPublicExternalFolder() + "/GPSRaceTimer";
                                // The folder path comes from the platform IPathService registered
                                // with DependencyService.
                                File.AppendAllLines(Path.Combine(path, localFilename), backupLines);
                                // On Android the popup receives both the file name and the folder,
                                // so the user can be told where the file was saved.
                                await Navigation.PushPopupAsync(new ExportResultPopup("Android", true, localFilename, path));
                            }
                        }

                    }
                    catch (Exception)
                    {
                        // On failure the popup gets false and no file name or path; only the
                        // platform name differs between the two cases.
                        if (DeviceInfo.Platform == DevicePlatform.iOS)
                        {
                            await Navigation.PushPopupAsync(new ExportResultPopup("iOS", false, null, null));
                        }
                        else //android
                        {
                            await Navigation.PushPopupAsync(new ExportResultPopup("Android", false, null, null));
                        }
                    }
                }
            }
        }
    }
}
