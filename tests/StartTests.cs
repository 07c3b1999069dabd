/*
 * Starts the whole app in an AppHost under a chosen locale and checks the first-start and restart
 * behaviour. It covers the defaults picked from the locale, the one-time notice popup, and
 * settings kept in a data folder that a second host reuses. It also checks the menu highlight and
 * the exit confirmation on Back. One test follows the GPS listener across sleep and resume, both
 * on the race page and after leaving it.
 */
using System.Linq;
using System.Threading;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace Race2.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartInMilesShowsTheRacePageAndTheNotice()
        {
            // notice: true makes the first-start notice popup appear.
            using (var host = new AppHost("en-US", notice: true))
            {
                Assert.IsType<Race2Page>(host.CurrentPage);
                Assert.Equal("mi", host.Property("Unit"));
                Assert.Equal("60", host.Property("Timer1End"));
                Assert.Equal("Distance", host.Property("Timer2Type"));
                Assert.Equal("1.1", host.Property("Version"));
                Assert.Equal("false", host.Property("SoundEnabled"));
                Assert.Equal("true", host.Property("AppRatingRequestEnabled"));
                Assert.Equal("0 - 60 mph", AppHost.View<Label>(host.CurrentPage, "Timer1Type").Text);
                Assert.Equal("1/4 Mile", AppHost.View<Label>(host.CurrentPage, "Timer2Type").Text);
                // A fresh start has no stored Run rows.
                Assert.Empty(host.Invoke(() => App.database.GetItems<Run>()));

                var notice = Assert.IsType<InitialNoticePopupPage>(PopupNavigation.PopupStack.Single());
                // Confirming the notice closes the popup and stores "first" as "false", so later
                // starts skip the notice.
                host.Press(AppHost.View<Button>(notice, "ButtonOK"));
                Assert.Empty(PopupNavigation.PopupStack);
                Assert.Equal("false", host.Property("first"));
            }
        }

        [Fact]
        public void FirstStartElsewhereUsesKilometres()
        {
            // Under de-DE, the defaults are km, 0 to 100, and a speed timer running from 100 to
            // 200.
            using (var host = new AppHost("de-DE"))
            {
                Assert.Equal("km", host.Property("Unit"));
                Assert.Equal("100", host.Property("Timer1End"));
                Assert.Equal("Speed", host.Property("Timer2Type"));
                Assert.Equal("100", host.Property("Timer2Start"));
                Assert.Equal("200", host.Property("Timer2End"));
                Assert.Equal("0 - 100 km/h", AppHost.View<Label>(host.CurrentPage, "Timer1Type").Text);

                // Going to the background stops the GPS updates; coming back restarts them.
                host.WaitFor(() => CrossGeolocator.Current.IsListening);
                // Sleep must switch the listener off at once, while resume switches it back on
                // asynchronously, hence WaitFor.
                host.Sleep();
                Assert.False(CrossGeolocator.Current.IsListening);
                host.Invoke(() => host.App.SendResume());
                host.WaitFor(() => CrossGeolocator.Current.IsListening);

                // Once the race page is left, a later sleep and resume leave them off.
                host.Choose("SettingsLabel");
                Assert.False(CrossGeolocator.Current.IsListening);
                host.Sleep();
                host.Invoke(() => host.App.SendResume());
                // Gives a resume time to restart the listener if it were going to, so the assert
                // that follows can catch a wrong restart.
                Thread.Sleep(500);
                Assert.False(CrossGeolocator.Current.IsListening);
            }
        }

        [Fact]
        public void ALaterStartKeepsTheStoredSettings()
        {
            // Kept outside the first using block so the second host can open the same stored data.
            string dataFolder;
            using (var host = new AppHost("en-US"))
            {
                dataFolder = host.DataFolder;
                // Marking "first" as "false" makes the next start behave as a later start.
                host.Invoke(() =>
                {
                    Application.Current.Properties["first"] = "false";
                    Application.Current.Properties["Timer1End"] = "120";
                });
                // The app sleeps before the host is disposed; after that, the second host must
                // read the stored 120.
                host.Sleep();
            }
            // The German locale would default to km, so reading "mi" shows that stored settings
            // win over the locale.
            using (var host = new AppHost("de-DE", dataFolder))
            {
                Assert.Equal("mi", host.Property("Unit"));
                Assert.Equal("120", host.Property("Timer1End"));
                Assert.Equal("0 - 120 mph", AppHost.View<Label>(host.CurrentPage, "Timer1Type").Text);
            }
        }

        [Fact]
        public void TheMenuShowsEachPageAndHighlightsIt()
        {
            using (var host = new AppHost("en-US"))
            {
                host.Choose("RunsLabel");
                Assert.IsType<ShowRunsPage>(host.CurrentPage);
                // Choosing a menu entry closes the menu (IsPresented false) and styles the
                // navigation bar light gray with black text.
                var detail = (NavigationPage)host.Invoke(() => App.main.Detail);
                Assert.Equal(Color.LightGray, detail.BarBackgroundColor);
                Assert.Equal(Color.Black, detail.BarTextColor);
                Assert.False(host.Invoke(() => App.main.IsPresented));

                host.Invoke(() => App.main.IsPresented = true);
                Assert.Equal(Color.LightGray, AppHost.View<Label>(App.main, "RunsLabel").BackgroundColor);
                Assert.Equal(Color.Transparent, AppHost.View<Label>(App.main, "RaceLabel").BackgroundColor);

                host.Choose("SettingsLabel");
                Assert.IsType<SettingsPage>(host.CurrentPage);
                // The index of the current menu entry: 3 for settings and 1 for the race page.
                Assert.Equal(3, App.Highlight);

                host.Choose("RaceLabel");
                Assert.IsType<Race2Page>(host.CurrentPage);
                Assert.Equal(1, App.Highlight);
            }
        }

        [Fact]
        public void BackAsksBeforeTheAppEnds()
        {
            using (var host = new AppHost("en-US"))
            {
                // "No" is answered before Back is pressed, so the confirmation alert gets it and
                // the loop keeps running.
                host.Answer("No");
                host.Invoke(() => App.main.SendBackButtonPressed());
                Assert.Equal("Do you want to close GPS Race Timer?", host.Alerts.Single().Message);
                Assert.False(host.Loop.HasQuit);

                host.Choose("SettingsLabel");
                host.Answer("Yes");
                host.Invoke(() => App.main.SendBackButtonPressed());
                // SpinUntil returns false if the loop has not quit within 5000 ms, which fails the
                // assert.
                Assert.True(SpinWait.SpinUntil(() => host.Loop.HasQuit, 5000));
            }
        }
    }
}
