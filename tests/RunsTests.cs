/*
 * Drives the runs list and run details pages through the side menu. Runs are saved straight into
 * App.database on the main loop, and the list is opened or reopened to pick them up. Taps, toolbar
 * activation and back presses go through AppHost, and alerts get their answers from the queue that
 * Answer fills, compared with each alert's accept text. The tests cover the list's order,
 * formatting and filtering, the rating request, and showing, renaming and deleting a run.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using Race2.Platform;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace Race2.Tests
{
    public class RunsTests
    {
        private static Run SpeedRun()
        {
            return new Run { RaceUtcDateTime = new DateTime(2026, 12, 1, 9, 30, 5, DateTimeKind.Utc), Unit = Unit.kmh, Name = "Autobahn", Type1 = Type.Speed, StartSpeed1 = 0, EndSpeed1 = 100, EndDistance1 = 56, Time1 = 4.02, GpsAccurancy1 = 5 };
        }

        /// <summary>
        /// Dated nine days after SpeedRun, so newest-first order puts this Strip run above
        /// Autobahn. It fills both timers: a quarter mile in mph, and 0-60 mph.
        /// </summary>
        private static Run DistanceRun()
        {
            return new Run
            {
                RaceUtcDateTime = new DateTime(2026, 12, 10, 17, 0, 12, DateTimeKind.Utc), Unit = Unit.mph, Name = "Strip",
                Type1 = Type.Distance, EndDistance1 = 402, EndSpeed1 = 95.3, Time1 = 9.04, GpsAccurancy1 = 7,
                Type2 = Type.Speed, StartSpeed2 = 0, EndSpeed2 = 60, EndDistance2 = 30, Time2 = 2.71, GpsAccurancy2 = 6
            };
        }

        private static void TapRun(AppHost host, ShowRunsPage page, int index)
        {
            var label = host.Invoke(() =>
            {
                var list = AppHost.View<ListView>(page, "RunList");
                // TemplatedItems gives the cell the list built for that row. The casts follow the
                // row template, a Frame holding a StackLayout whose first child is the label to
                // tap, and they fail if that layout changes.
                var cell = (ViewCell)((ITemplatedItemsView<Cell>)list).TemplatedItems[index];
                return (Label)((StackLayout)((Frame)cell.View).Content).Children[0];
            });
            host.Tap(label);
            // Navigation to the details page ends on the main loop some time after the tap, so it
            // is polled for.
            host.WaitFor(() => host.CurrentPage is ShowRunDetailsPage);
        }

        [Fact]
        public void TheListShowsRunsNewestFirstFiltersThemAndOpensOne()
        {
            using (var host = new AppHost("en-US"))
            {
                host.Choose("RunsLabel");
                var page = (ShowRunsPage)host.CurrentPage;
                Assert.True(host.Invoke(() => AppHost.View<Frame>(page, "NoRunsFrame").IsVisible));

                host.Invoke(() =>
                {
                    App.database.SaveItem(SpeedRun());
                    App.database.SaveItem(DistanceRun());
                });
                // The page is chosen again after saving so that it loads the two runs; its Records
                // fill afterwards, hence the wait.
                host.Choose("RunsLabel");
                page = (ShowRunsPage)host.CurrentPage;
                host.WaitFor(() => page.Records.Count == 2);
                Assert.False(host.Invoke(() => AppHost.View<Frame>(page, "NoRunsFrame").IsVisible));
                Assert.Equal(new[] { "Strip", "Autobahn" }, page.Records.Select(r => r.Name));
                // A run with two timers shows one line for each, the distance timer first, with
                // times to one decimal, so 9.04 shows as 9.0.
                Assert.Equal("1/4 mi: 9.0s\n0 - 60 mph: 2.7s", page.Records[0].DisplayTimer);
                Assert.Equal("0 - 100 km/h: 4.0s", page.Records[1].DisplayTimer);
                Assert.StartsWith("Autobahn (12/1/2026)", page.Records[1].DisplayRun);

                // The search button shows the search bar, whose text filters the runs.
                host.Invoke(() => ((IMenuItemController)AppHost.View<ToolbarItem>(page, "SearchItem")).Activate());
                var list = AppHost.View<ListView>(page, "RunList");
                // Activating the search item puts the search bar in the list's header.
                Assert.Same(AppHost.View<SearchBar>(page, "SearchBar"), host.Invoke(() => list.Header));
                host.Invoke(() => AppHost.View<SearchBar>(page, "SearchBar").Text = "km/h");
                // Only Autobahn matches km/h, so row 0 of the filtered list is Autobahn, which the
                // tap below opens and makes App.LastRun.
                Assert.Equal(new[] { "Autobahn" }, host.Invoke(() => ((IEnumerable)list.ItemsSource).Cast<Run>().Select(r => r.Name).ToArray()));

                TapRun(host, page, 0);
                Assert.Equal("Autobahn", host.Invoke(() => App.LastRun.Name));
                Assert.Equal("Autobahn", host.Invoke(() => AppHost.View<Label>(host.CurrentPage, "NameValue").Text));
            }
        }

        [Fact]
        public void AfterAWeekTheRatingRequestOpensTheStore()
        {
            using (var host = new AppHost("en-US"))
            {
                host.Invoke(() =>
                {
                    App.database.SaveItem(SpeedRun());
                    // Eight days back, past the week the test name gives. The string is formed on
                    // the main loop, so it uses that thread's en-US culture.
                    Application.Current.Properties["LastAppRatingRequest"] = DateTime.Now.AddDays(-8).ToUniversalTime().ToString();
                });
                // Queued before any alert comes, so the first alert gets true if its accept button
                // reads this text.
                host.Answer("5 Star Review!");
                // A coin flip decides at each appearance whether the request comes, 2 s later.
                for (int i = 0; i < 12 && host.Alerts.Count == 0; i++)
                {
                    // Each pass opens the list anew and waits 2.3 s, past the 2 s delay. If each
                    // flip is even, twelve passes without a request have a chance of 1 in 4096.
                    host.Choose("RunsLabel");
                    Thread.Sleep(2300);
                }
                Assert.Equal("App Review", host.Alerts.Single().Title);
                var store = (AppStore)DependencyService.Get<IAppStoreService>();
                // Accepting led to exactly one store request and turned further rating requests
                // off.
                Assert.Equal(new[] { "open the app in the store (Android)" }, store.Requests);
                Assert.Equal("false", host.Property("AppRatingRequestEnabled"));
            }
        }

        [Fact]
        public void TheDetailsShowTheRunRenameAndDeleteIt()
        {
            using (var host = new AppHost("en-US"))
            {
                Run saved = DistanceRun();
                host.Invoke(() => App.database.SaveItem(saved));
                // A second Database opened on the test thread reads the run back, so the ToString
                // comparison checks the stored fields against the saved object.
                Run stored = new Database("Race").GetItems<Run>().Single();
                Assert.Equal(saved.ToString(), stored.ToString());

                host.Choose("RunsLabel");
                var runsPage = (ShowRunsPage)host.CurrentPage;
                host.WaitFor(() => runsPage.Records.Count == 1);
                TapRun(host, runsPage, 0);
                Page page = host.CurrentPage;
                string Text(string name) => host.Invoke(() => AppHost.View<Label>(page, name).Text);
                // 402 m shows as 1/4 mi, top speed 95.3 as 95, Time2 2.71 as 2.7, and an end
                // distance of 30 m as 98 ft.
                Assert.Equal("1/4", Text("Distance1Value"));
                Assert.Equal("mi", Text("DistanceUnit1Value"));
                Assert.Equal("95", Text("Timer1TopSpeedValue"));
                Assert.Equal("mph", Text("Timer1TopSpeedUnit"));
                Assert.Equal("96", Text("GpsQuality1Value"));
                Assert.Equal("0", Text("StartSpeed2Value"));
                Assert.Equal("60", Text("EndSpeed2Value"));
                Assert.Equal("2.7", Text("Time2Value"));
                Assert.Equal("98", Text("Timer2EndDistanceValue"));
                Assert.Equal("ft", Text("Timer2EndDistanceUnit"));

                // Back returns to the list, filled anew; a tap on the row opens the run once.
                host.Invoke(() => App.main.SendBackButtonPressed());
                Assert.IsType<ShowRunsPage>(host.CurrentPage);
                // Back returns to the list at once, but its records are loaded again, hence the
                // wait.
                host.WaitFor(() => runsPage.Records.Count == 1);
                host.Invoke(() =>
                {
                    var list = AppHost.View<ListView>(runsPage, "RunList");
                    ((IListViewController)list).NotifyRowTapped(0, ((ITemplatedItemsView<Cell>)list).TemplatedItems[0]);
                });
                host.WaitFor(() => host.CurrentPage is ShowRunDetailsPage);
                // Two pages are on the detail stack, the list and one details page, so the row tap
                // pushed only once.
                Assert.Equal(2, host.Invoke(() => App.main.Detail.Navigation.NavigationStack.Count));
                page = host.CurrentPage;

                // Tapping the name renames the run: it is updated, not added.
                host.Tap(AppHost.View<Label>(page, "NameValue"));
                var popup = (EnterRunNamePopupPage)PopupNavigation.PopupStack.Single();
                Assert.Equal("Strip", host.Invoke(() => AppHost.View<Entry>(popup, "EntryName").Text));
                host.Invoke(() => AppHost.View<Entry>(popup, "EntryName").Text = "Night strip");
                host.Press(AppHost.View<Button>(popup, "ButtonOK"));
                host.WaitFor(() => Text("NameValue") == "Night strip");
                Assert.Equal("Night strip", host.Invoke(() => App.database.GetItems<Run>()).Single().Name);

                // The trash can deletes the run after a Yes, and the list shows again.
                host.Answer("No");
                // No is not the confirmation's accept text, so the alert answers false and the run
                // stays; the Yes queued next confirms the delete.
                host.Tap(AppHost.View<View>(page, "DeleteButton"));
                Assert.Single(host.Invoke(() => App.database.GetItems<Run>()));
                host.Answer("Yes");
                host.Tap(AppHost.View<View>(page, "DeleteButton"));
                host.WaitFor(() => host.CurrentPage is ShowRunsPage);
                Assert.Empty(host.Invoke(() => App.database.GetItems<Run>()));
                // With the last run gone, the list shows its empty frame again.
                Assert.True(host.Invoke(() => AppHost.View<Frame>(host.CurrentPage, "NoRunsFrame").IsVisible));
            }
        }
    }
}
