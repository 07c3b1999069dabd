/*
 * Lists the stored runs newest first, lets the user filter them by text and open one in a details
 * page, and may prompt for an app rating. Each time the page appears, OnAppearing binds a fresh
 * Records collection to RunList and reads all runs from App.database. It fills the list one posted
 * main-thread add at a time, and PrepareRunForDisplaying writes each run's DisplayRun and
 * DisplayTimer text. The tap and click handlers store the chosen run in App.LastRun before pushing
 * ShowRunDetailsPage. The search handlers swap RunList's ItemsSource between Records and a
 * filtered view of it, and the back button asks whether to send a Shutdown message instead of
 * leaving the page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Globalization;
using Xamarin.Forms.Xaml;

namespace Race2
{
    public partial class ShowRunsPage : ContentPage
    {
        /// <summary>
        /// Collection bound to RunList. OnAppearing replaces it with a new instance each time, and
        /// the search handlers filter whichever instance is current.
        /// </summary>
        public ObservableCollection<Run> Records { get; set; }

        public ShowRunsPage()
        {
            InitializeComponent();

            App.Highlight = 2;

            // A row tap raises ItemSelected, the cell's Tapped and ItemTapped in turn. Only the
            // first of them, while this page is still on top, pushes the details page. Clearing
            // SelectedItem fires ItemSelected again with null, which the null checks skip.
            RunList.ItemTapped += async (sender, e) =>
            {
                if (e.Item != null && Navigation.NavigationStack.Last() == this)
                {
                    App.LastRun = (Run)e.Item;
                    ((ListView)sender).SelectedItem = null; //de-select the row
                    await Navigation.PushAsync(new ShowRunDetailsPage(), false);
                }
            };

            RunList.ItemSelected += async (sender, e) =>
            {
                if (e.SelectedItem != null && Navigation.NavigationStack.Last() == this)
                {
                    App.LastRun = (Run)e.SelectedItem;
                    ((ListView)sender).SelectedItem = null; //de-select the row
                    await Navigation.PushAsync(new ShowRunDetailsPage(), false);
                }

            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            App.Highlight = 2;

            // A new collection per appearance drops the rows from earlier visits, so runs are not
            // listed twice after returning from the details page.
            this.Records = new ObservableCollection<Run>();
            this.RunList.ItemsSource = this.Records;
            this.RunList.SelectedItem = null;
            // Removing the header hides the search bar on each return, and ItemsSource already
            // points at the unfiltered list again.
            this.RunList.Header = null;
            this.Records.Clear();


            // Sorts newest race first by RaceUtcDateTime. The ordering is deferred, so Count()
            // below and the loop in the background task each enumerate it.
            IOrderedEnumerable<Run> runs = App.database.GetItems<Run>().OrderByDescending(run => run.RaceUtcDateTime);

            // The empty-state frame and label are set here, before any rows arrive, because rows
            // are only added later through posted calls.
            if (runs.Count() == 0)
            {
                NoRunsFrame.IsVisible = true;
                NoRunsLabel.IsVisible = true;

            }
            else
            {
                NoRunsFrame.IsVisible = false;
                NoRunsLabel.IsVisible = false;
            }

            // The posts are queued one per run, in order. The list therefore fills newest first.
            // Records is bound to the ListView, so it is only changed on the main thread. The
            // posts fill this appearance's collection, not one that a later appearance binds.
            ObservableCollection<Run> records = this.Records;
            Task.Run(async () =>
            {
                foreach (Run run in runs)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        records.Add(PrepareRunForDisplaying(run));

                    });
                }
            });

            // Runs once the adds are queued, not once they have finished, and it queries the
            // database on its own.
            this.AskForAppRating();
        }


        /// <summary>
        /// Writes two display strings onto the run itself and returns the same instance. DisplayRun
        /// is the name plus the race date in local time, in the UI culture's short date pattern.
        /// DisplayTimer holds one or two timer lines, chosen by which of Time1 and Time2 exceed 0.1
        /// s. Times are rounded to one decimal and formatted with the invariant culture, so 9.87
        /// becomes "9.9s". Speed timers read as start and end speed with the unit, for example "0 -
        /// 100 km/h: 6.2s".
        /// </summary>
        private Run PrepareRunForDisplaying(Run run)
        {
            String SpeedUnit = "km/h";
            String DistanceUnit = "km";

            // Any unit other than kmh is treated as imperial, which switches both the speed and
            // the distance labels.
            if(run.Unit == Unit.kmh)
            {
                SpeedUnit = "km/h";
                DistanceUnit = "km";
            }
            else
            {
                SpeedUnit = "mph";
                DistanceUnit = "mi";
            }

            run.DisplayRun = run.Name + " (" + run.RaceUtcDateTime.ToLocalTime().ToString(CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern) + ")";

            // Both timers set: two lines joined by \n, for example "0 - 60 mph: 5.8s\n1/4 mi:
            // 13.4s". A time of exactly 0.1, or both times below it, matches no branch and leaves
            // DisplayTimer as it was.
            if (run.Time1 > 0.1 && run.Time2 > 0.1)
            {
                if (run.Type1 == Type.Speed)
                {
                    run.DisplayTimer = run.StartSpeed1.ToString() + " - " + run.EndSpeed1.ToString() + " " + SpeedUnit + ": " + Math.Round(run.Time1, 1).ToString("#####0.0", CultureInfo.InvariantCulture) + "s\n";
                }
                else
                {
                    // EndDistance1 values equal to one of these exact numbers get a fixed name,
                    // whatever the run's unit. Any other value falls through to a converted
                    // figure.
                    if (run.EndDistance1 == 18)
                        run.DisplayTimer = "60 ft: ";
                    else if (run.EndDistance1 == 201)
                        run.DisplayTimer = "1/8 mi: ";
                    else if (run.EndDistance1 == 402)
                        run.DisplayTimer = "1/4 mi: ";
                    else if (run.EndDistance1 == 805)
                        run.DisplayTimer = "1/2 mi: ";
                    else if (run.EndDistance1 == 1609)
                        run.DisplayTimer = "1 mi: ";
                    else
                    {
                        // Unnamed distances are divided by 1000 for km or by 1609.34 for miles and
                        // rounded to one decimal. For example, 3219 in mph mode gives 2.0002,
                        // rounded to 2.0 and printed as "2 mi: ", because a whole double prints
                        // without decimals.
                        if (run.Unit == Unit.kmh)
                        {
                            run.DisplayTimer = (Math.Round(run.EndDistance1 / 1000.0, 1)).ToString(CultureInfo.InvariantCulture) + " " + DistanceUnit + ": ";
                        }
                        else
                        {
                            run.DisplayTimer = (Math.Round(run.EndDistance1 / 1609.34, 1)).ToString(CultureInfo.InvariantCulture) + " " + DistanceUnit + ": ";
                        }
                    }

                // The distance form gets its time and a newline here, while the speed form above
                // ends with its own \n. Either way the second timer starts on a new line.
                run.DisplayTimer += Math.Round(run.Time1, 1).ToString("#####0.0", CultureInfo.InvariantCulture) + "s\n";
                }

                // next line

                if (run.Type2 == Type.Speed)
                {
                    run.DisplayTimer = run.DisplayTimer + run.StartSpeed2.ToString() + " - " + run.EndSpeed2.ToString() + " " + SpeedUnit + ": " + Math.Round(run.Time2, 1).ToString("#####0.0", CultureInfo.InvariantCulture) + "s";
                }
                else
                {
                    // The second line uses the same labelling as the first, but it appends to
                    // DisplayTimer and ends without a newline.
                    if (run.EndDistance2 == 18)
                        run.DisplayTimer = run.DisplayTimer + "60 ft: ";
                    else if (run.EndDistance2 == 201)
                        run.DisplayTimer = run.DisplayTimer + "1/8 mi: ";
                    else if (run.EndDistance2 == 402)
                        run.DisplayTimer = run.DisplayTimer + "1/4 mi: ";
                    else if (run.EndDistance2 == 805)
                        run.DisplayTimer = run.DisplayTimer + "1/2 mi: ";
                    else if (run.EndDistance2 == 1609)
                        run.DisplayTimer = run.DisplayTimer + "1 mi: ";
                    else
                    {
                        if (run.Unit == Unit.kmh)
                        {
                            run.DisplayTimer = run.DisplayTimer + (Math.Round(run.EndDistance2 / 1000.0, 1)).ToString(CultureInfo.InvariantCulture) + " " + DistanceUnit + ": ";
                        }
                        else
                        {
                            run.DisplayTimer = run.DisplayTimer + (Math.Round(run.EndDistance2 / 1609.34, 1)).ToString(CultureInfo.InvariantCulture) + " " + DistanceUnit + ": ";
                        }
                    }

                    run.DisplayTimer = run.DisplayTimer + Math.Round(run.Time2, 1).ToString("#####0.0", CultureInfo.InvariantCulture) + "s";
                }
            }
            else if (run.Time1 > 0.1 && run.Time2 < 0.1)
            {
                // Only the first timer is set, so it becomes a single line with no trailing
                // newline.
                if (run.Type1 == Type.Speed)
                {
                    run.DisplayTimer = run.StartSpeed1.ToString() + " - " + run.EndSpeed1.ToString() + " " + SpeedUnit + ": " + Math.Round(run.Time1, 1).ToString("#####0.0", CultureInfo.InvariantCulture) + "s";
                }
                else
                {
                    if (run.EndDistance1 == 18)
                        run.DisplayTimer = "60 ft: ";
                    else if (run.EndDistance1 == 201)
                        run.DisplayTimer = "1/8 mi: ";
                    else if (run.EndDistance1 == 402)
                        run.DisplayTimer = "1/4 mi: ";
                    else if (run.EndDistance1 == 805)
                        run.DisplayTimer = "1/2 mi: ";
                    else if (run.EndDistance1 == 1609)
                        run.DisplayTimer = "1 mi: ";
                    else
                    {
                        if (run.Unit == Unit.kmh)
                        {
                            run.DisplayTimer = (Math.Round(run.EndDistance1 / 1000.0, 1)).ToString(CultureInfo.InvariantCulture) + " " + DistanceUnit + ": ";
                        }
                        else
                        {
                            run.DisplayTimer = (Math.Round(run.EndDistance1 / 1609.34, 1)).ToString(CultureInfo.InvariantCulture) + " " + DistanceUnit + ": ";
                        }
                    }

                    run.DisplayTimer += Math.Round(run.Time1, 1).ToString("#####0.0", CultureInfo.InvariantCulture) + "s";
                }
            }
            else if (run.Time1 < 0.1 && run.Time2 > 0.1)
            {
                // Only the second timer is set, so it is written as the sole line with the same
                // labels.
                if (run.Type2 == Type.Speed)
                {
                    run.DisplayTimer = run.StartSpeed2.ToString() + " - " + run.EndSpeed2.ToString() + " " + SpeedUnit + ": " + Math.Round(run.Time2, 1).ToString("#####0.0", CultureInfo.InvariantCulture) + "s";
                }
                else
                {
                    if (run.EndDistance2 == 18)
                        run.DisplayTimer = "60 ft: ";
                    else if (run.EndDistance2 == 201)
                        run.DisplayTimer = "1/8 mi: ";
                    else if (run.EndDistance2 == 402)
                        run.DisplayTimer = "1/4 mi: ";
                    else if (run.EndDistance2 == 805)
                        run.DisplayTimer = "1/2 mi: ";
                    else if (run.EndDistance2 == 1609)
                        run.DisplayTimer = "1 mi: ";
                    else
                    {
                        if (run.Unit == Unit.kmh)
                        {
                            run.DisplayTimer = (Math.Round(run.EndDistance2 / 1000.0, 1)).ToString(CultureInfo.InvariantCulture) + " " + DistanceUnit + ": ";
                        }
                        else
                        {
                            run.DisplayTimer = (Math.Round(run.EndDistance2 / 1609.34, 1)).ToString(CultureInfo.InvariantCulture) + " " + DistanceUnit + ": ";
                        }
                    }

                    run.DisplayTimer += Math.Round(run.Time2, 1).ToString("#####0.0", CultureInfo.InvariantCulture) + "s";
                }
            }

            // The same Run is returned so OnAppearing can add it directly, and its display fields
            // stay set for later searches.
            return run;
        }

        async void OnFrameClicked(object sender, EventArgs e)
        {

            Frame entity = (Frame)sender;

            // ClassId must hold a run ID as text. Int32.Parse throws if it is not a number, and
            // ElementAt(0) throws if no stored run has that ID. The run is read fresh from the
            // database rather than taken from Records.
            App.LastRun = App.database.GetItems<Run>().Where(run => run.ID.Equals(Int32.Parse(entity.ClassId))).ElementAt(0);
            await Navigation.PushAsync(new ShowRunDetailsPage(), false);
        }

        async void OnLabelClicked(object sender, EventArgs e)
        {

            Label entity = (Label)sender;

            // Same lookup as OnFrameClicked, keyed by the label's ClassId.
            App.LastRun = App.database.GetItems<Run>().Where(run => run.ID.Equals(Int32.Parse(entity.ClassId))).ElementAt(0);
            await Navigation.PushAsync(new ShowRunDetailsPage(), false);
        }

        async void OnViewCellClicked(object sender, EventArgs e)
        {

            ViewCell entity = (ViewCell)sender;
            // Same top-of-stack guard as the ListView handlers, so one tap opens a single details
            // page.
            if (Navigation.NavigationStack.Last() != this)
            {
                return;
            }

            App.LastRun = App.database.GetItems<Run>().Where(run => run.ID.Equals(Int32.Parse(entity.ClassId))).ElementAt(0);
            await Navigation.PushAsync(new ShowRunDetailsPage(), false);

        }


        void SearchActivated(System.Object sender, System.EventArgs e)
        {
            // Toggles the search bar as the list header. Hiding it also drops any filter by
            // restoring the full Records list.
            if (this.RunList.Header == null)
                this.RunList.Header = SearchBar;
            else
            {
                this.RunList.Header = null;
                this.RunList.ItemsSource = Records;
            }
        }


        void SearchTextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (e.NewTextValue != null)
            {
                // Filters the current Records by a case-insensitive substring match over
                // DisplayRun and DisplayTimer joined together. An empty search text matches every
                // row.
                this.RunList.ItemsSource = Records
                    .Where(i => (i.DisplayRun.ToLower () + i.DisplayTimer.ToLower()).Contains(e.NewTextValue.ToLower()));
            }
            else
            {
                this.RunList.ItemsSource = Records;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The alert is not awaited because the method must return its result at once. The
            // continuation sends Shutdown only if the user picked Yes.
            DisplayAlert("Exit", "Do you want to close GPS Race Timer?", "Yes", "No").ContinueWith(task =>
            {
                if (task.Result)
                {
                    MessagingCenter.Send(this, "Shutdown");
                }
            });

            return true; // Always prevent going back
        }


        private void AskForAppRating()
        {

            // The rating prompt is only considered once at least one run is stored.
            if (App.database.GetItems<Run>().OrderByDescending(run => run.RaceUtcDateTime).Any())
            {

                // On Android the prompt needs the stored AppRatingRequestEnabled value to be the
                // string "true" and LastAppRatingRequest to parse as a date. Other platforms call
                // RequestAppRatingIOS on every appearance that has runs.
                if (String.Compare(Device.RuntimePlatform, "Android") == 0)
                {
                    if (String.Compare((string)Application.Current.Properties["AppRatingRequestEnabled"], "true") == 0)
                    {
                        DateTime tTimestampNow = DateTime.Now.ToUniversalTime();
                        DateTime tTimestampLastAppRatingRequest;

                        if (DateTime.TryParse(Application.Current.Properties["LastAppRatingRequest"].ToString(), out tTimestampLastAppRatingRequest))
                        {
                            // The last request plus seven days must lie before now, both in UTC.
                            // Random.Next(1, 3) returns 1 or 2, so an eligible appearance prompts
                            // about half the time. A request stored eight days ago passes the date
                            // test, while one stored six days ago does not.
                            tTimestampLastAppRatingRequest = tTimestampLastAppRatingRequest.AddDays(7);
                            if (tTimestampLastAppRatingRequest < tTimestampNow && new Random().Next(1, 3) == 1)
                            {
                                // The prompt is shown after two seconds, and returning false makes
                                // the timer fire only once.
                                Device.StartTimer(TimeSpan.FromSeconds(2), () =>
                                {
                                    ShowMessage();
                                    return false;
                                });
                            }
                        }
                    }

                }
                else
                {
                    DependencyService.Get<IAppStoreService>().RequestAppRatingIOS();
                }


            }


        }

        public async void ShowMessage()
        {
            // The timestamp is saved before the alert, so even a declined prompt restarts the
            // seven-day wait. It is written with ToString in the current culture, which matches
            // the DateTime.TryParse read in AskForAppRating.
            DateTime tTimestampNow = DateTime.Now.ToUniversalTime();
            Application.Current.Properties["LastAppRatingRequest"] = tTimestampNow.ToString();
            var answer = await DisplayAlert("App Review", "Dear User,\nplease give GPS Race Timer a five star rating to support further development and keep this freetime project alive.", "5 Star Review!", "No");
            // Accepting turns off further prompts and opens the store page, while declining keeps
            // prompts enabled.
            if (answer)
            {
                Application.Current.Properties["AppRatingRequestEnabled"] = "false";
                DependencyService.Get<IAppStoreService>().OpenCurrentAppInStoreAndroid();
            }
            else
            {
                Application.Current.Properties["AppRatingRequestEnabled"] = "true";
            }
        }

    }
}
