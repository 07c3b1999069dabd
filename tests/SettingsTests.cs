/*
 * Drives the settings page of a running app through an AppHost, the same way a user would. Taps
 * set a value through an action sheet. Switches are toggled directly. Each test then checks three
 * things: the string stored in the application properties, the visible labels, and which layout
 * rows are shown. The helpers wrap the common steps: opening the page from the menu, answering a
 * sheet, and reading a label's text or a view's visibility. The first test also opens the race
 * page afterwards, to confirm that the stored choices reach it.
 */
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace Race2.Tests
{
    /// <summary>
    /// Each choice is a tap on its value, answered in the action sheet as a user would.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// Chooses the menu entry, then casts whatever page the host shows next; the cast fails if
        /// the menu does not lead to a SettingsPage.
        /// </summary>
        private static SettingsPage Open(AppHost host)
        {
            host.Choose("SettingsLabel");
            return (SettingsPage)host.CurrentPage;
        }

        /// <summary>
        /// The answer is given before the tap, so it is ready for the sheet that the tap opens; a
        /// null answer stands for dismissing the sheet without a choice.
        /// </summary>
        private static void Choose(AppHost host, SettingsPage page, string view, string answer)
        {
            host.Answer(answer);
            host.Tap(AppHost.View<View>(page, view));
        }

        /// <summary>
        /// Reads the label's text through host.Invoke, the same path the tests use when they toggle
        /// switches.
        /// </summary>
        private static string Text(AppHost host, Page page, string label)
        {
            return host.Invoke(() => AppHost.View<Label>(page, label).Text);
        }

        /// <summary>
        /// Reads IsVisible through host.Invoke, just as Text does.
        /// </summary>
        private static bool Visible(AppHost host, Page page, string view)
        {
            return host.Invoke(() => AppHost.View<View>(page, view).IsVisible);
        }

        [Fact]
        public void PresetsAndSwitchesAreStoredAndUsedByTheNextRacePage()
        {
            using (var host = new AppHost("en-US"))
            {
                SettingsPage page = Open(host);
                // With the en-US locale, the first timer starts on the 0 to 60 preset, in mph.
                Assert.Equal("0 - 60", Text(host, page, "Timer1RangeValue"));
                Assert.Equal("mph", Text(host, page, "Timer1RangeUnit"));

                // Choosing Distance is expected to hide the speed range row and show the distance
                // row.
                Choose(host, page, "Timer1TypeValue", "Distance");
                Assert.Equal("Timer 1 type:", host.Sheets.Last().Title);
                Assert.Equal("Distance", host.Property("Timer1Type"));
                Assert.True(Visible(host, page, "Timer1DistanceRange"));
                Assert.False(Visible(host, page, "Timer1SpeedRange"));
                // The property keeps only the fraction, "1/8", while the label adds the unit, "1/8
                // mi".
                Choose(host, page, "Timer1DistanceRangeValue", "1/8 mi");
                Assert.Equal("1/8", host.Property("Timer1Distance"));
                Assert.Equal("1/8 mi", Text(host, page, "Timer1DistanceRangeValue"));

                Choose(host, page, "Timer2TypeValue", "Speed");
                // A speed preset is split into two properties: "50 - 75" is stored as Timer2Start
                // 50 and Timer2End 75.
                Choose(host, page, "Timer2RangeValue", "50 - 75");
                Assert.Equal("50", host.Property("Timer2Start"));
                Assert.Equal("75", host.Property("Timer2End"));
                Assert.Equal("50 - 75", Text(host, page, "Timer2RangeValue"));

                // The switch value is stored as the string "true", not as a bool.
                host.Invoke(() => AppHost.View<Switch>(page, "SoundButton").IsToggled = true);
                Assert.Equal("true", host.Property("SoundEnabled"));

                // The race page turns the stored choices into its own wording, such as "1/8 Mile"
                // and "50 - 75 mph".
                host.Choose("RaceLabel");
                Assert.Equal("1/8 Mile", Text(host, host.CurrentPage, "Timer1Type"));
                Assert.Equal("50 - 75 mph", Text(host, host.CurrentPage, "Timer2Type"));

                // Leaving for the race page replaced the settings page, so the variable is pointed
                // at the new instance.
                page = Open(host);
                host.Invoke(() => AppHost.View<Switch>(page, "Timer2Button").IsToggled = false);
                Assert.Equal("false", host.Property("Timer2Enabled"));
                Assert.False(Visible(host, page, "Timer2TypeLayout"));
                Assert.False(Visible(host, page, "Timer2SpeedRange"));
                host.Choose("RaceLabel");
                // With Timer2Enabled set to false, the race page is expected to hide the whole
                // second timer frame.
                Assert.False(host.Invoke(() => AppHost.View<Frame>(host.CurrentPage, "Timer2Frame").IsVisible));
            }
        }

        [Fact]
        public void UserDefinedStartAndEndKeepTheStartBelowTheEnd()
        {
            using (var host = new AppHost("de-DE"))
            {
                SettingsPage page = Open(host);
                // Under de-DE, choosing User defined shows separate start and end rows, and the
                // end begins at 80.
                Choose(host, page, "Timer1RangeValue", "User defined");
                Assert.Equal("User defined", Text(host, page, "Timer1RangeValue"));
                Assert.True(Visible(host, page, "Timer1SpeedStartLayout"));
                Assert.True(Visible(host, page, "Timer1SpeedEndLayout"));
                Assert.Equal("80", Text(host, page, "Timer1EndValue"));

                // A start of 120 is not below the end of 80, so the test expects the end to be
                // raised to 130, ten above the start.
                Choose(host, page, "Timer1StartValue", "120");
                Assert.Equal("120", host.Property("Timer1Start"));
                Assert.Equal("130", host.Property("Timer1End"));
                Assert.Equal("130", Text(host, page, "Timer1EndValue"));

                // Tapping the unit label beside the end value also answers the end sheet; an end
                // of 50 is below the start of 120, so the start drops to 40, ten below the end.
                Choose(host, page, "Timer1EndUnit", "50");
                Assert.Equal("40", host.Property("Timer1Start"));
                Assert.Equal("40", Text(host, page, "Timer1StartValue"));
                Assert.Equal("50", Text(host, page, "Timer1EndValue"));

                // A sheet dismissed without a choice keeps the stored value.
                Choose(host, page, "Timer1StartValue", null);
                Choose(host, page, "Timer1EndValue", null);
                Assert.Equal("40", host.Property("Timer1Start"));
                Assert.Equal("50", host.Property("Timer1End"));
            }
        }

        [Fact]
        public void TheUnitConvertsRangesAndCustomDistancesBothWays()
        {
            using (var host = new AppHost("en-US"))
            {
                SettingsPage page = Open(host);
                // Setup in miles: Timer1 becomes 30 to 80, Timer2 keeps its speed range, and a
                // user-defined distance of 1.0 is entered.
                Choose(host, page, "Timer1RangeValue", "User defined");
                Choose(host, page, "Timer1StartValue", "30");
                Choose(host, page, "Timer2DistanceRangeValue", "User defined");
                Choose(host, page, "Timer2DistanceValue", "1.0");
                // A dismissed sheet after the entry must leave the custom distance row in place.
                Choose(host, page, "Timer2DistanceValue", null);
                Assert.True(Visible(host, page, "Timer2DistanceLayout"));

                // Switching to km is expected to convert every value: 30 and 80 mph become 48 and
                // 129 km/h, 60 and 120 become 100 and 200, and 1 mi becomes 1.6 km.
                Choose(host, page, "UnitValue", "Kilometer");
                Assert.Equal("km", host.Property("Unit"));
                Assert.Equal("48", host.Property("Timer1Start"));
                Assert.Equal("129", host.Property("Timer1End"));
                Assert.Equal("100", host.Property("Timer2Start"));
                Assert.Equal("200", host.Property("Timer2End"));
                Assert.Equal("1.6", host.Property("Timer2Distance"));
                Assert.Equal("km", Text(host, page, "UnitValue"));
                Assert.Equal("km/h", Text(host, page, "Timer1StartUnit"));
                Assert.Equal("km", Text(host, page, "Timer2DistanceUnit"));

                // Switching back to miles must land on the earlier values of 30, 80, 60, 120 and
                // 1, not on leftovers from the km conversion; the distance now shows as "1" rather
                // than "1.0".
                Choose(host, page, "UnitValue", "Mile");
                Assert.Equal("mi", host.Property("Unit"));
                Assert.Equal("30", host.Property("Timer1Start"));
                Assert.Equal("80", host.Property("Timer1End"));
                Assert.Equal("60", host.Property("Timer2Start"));
                Assert.Equal("120", host.Property("Timer2End"));
                Assert.Equal("1", host.Property("Timer2Distance"));
                Assert.Equal("1", Text(host, page, "Timer2DistanceValue"));
            }
        }

        [Fact]
        public void TheInfoIconOpensTheInfoPopupAndItsXClosesIt()
        {
            using (var host = new AppHost("en-US"))
            {
                SettingsPage page = Open(host);
                host.Tap(AppHost.View<View>(page, "InfoButton"));
                // Single also asserts that exactly one popup is open.
                var info = Assert.IsType<InfoPopupPage>(PopupNavigation.PopupStack.Single());
                host.Tap(AppHost.View<Label>(info, "CloseButton"));
                Assert.Empty(PopupNavigation.PopupStack);
            }
        }
    }
}
