/*
 * Sets up the app on startup. It writes default settings into the persisted Properties dictionary,
 * and only for keys that are not already there. It then builds the shared static state: the last
 * run, the menu page, and a database with a Run table. The menu page becomes the main page. When
 * the app sleeps, OnSleep stops the shared location service, but only if it is running, and
 * records that it did so. OnResume restarts the service only in that case.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Race2
{
    public partial class App
    {
        public static int Highlight;
        public static Database database;
        public static MenuPage main;
        /// <summary>
        /// Created once during type initialization and shared by every caller; OnSleep and OnResume
        /// pause and restart this single instance.
        /// </summary>
        public static LocationService locationService = new LocationService(5);
        public static Run LastRun { get; set; }
        public static bool advise = false;
        /// <summary>
        /// Set only when OnSleep actually stopped a running service, so OnResume never starts a
        /// service that was idle before sleep.
        /// </summary>
        private bool locationServiceWasRunning;

        public App()
        {
            InitializeComponent();

            Highlight = 1;

            // Unit and timer settings are seeded only while no "first" key exists, so saved
            // choices are otherwise left untouched.
            if (!Current.Properties.ContainsKey("first"))
            {
                SetDefaultTimers();
            }

            if (!Current.Properties.ContainsKey("LastAppRatingRequest"))
            {
                SetDefaultAppRatingRequestSettings();
            }

            // Both a missing version and "1.0" become "1.1"; any other stored value is kept, since
            // String.Compare returns 0 only for equal strings.
            if (!(Current.Properties.ContainsKey("Version")) || String.Compare((string)Current.Properties["Version"], "1.0") == 0)
            {
                Current.Properties["Version"] = "1.1";
            }
            if (!Current.Properties.ContainsKey("SoundEnabled"))
            {
                // Flags are stored as the strings "true" and "false", not booleans, so readers
                // must compare or parse text.
                Current.Properties["SoundEnabled"] = "false";
            }

            LastRun = new Run();
            // MenuPage is constructed before database is assigned, so anything its construction
            // reads from App.database is still unset then.
            main = new MenuPage();
            database = new Database("Race");
            database.CreateTable<Run>();

            MainPage = main;
        }

        /// <summary>
        /// Backdates the last rating request to six days before now, converted to UTC. ToString
        /// uses the current culture's format, so reading the value back needs a matching parse.
        /// </summary>
        void SetDefaultAppRatingRequestSettings()
        {
            DateTime lastdatecheck = DateTime.Now;

            lastdatecheck = lastdatecheck.AddDays(-6);

            DateTime universaltime = lastdatecheck.ToUniversalTime();

            Current.Properties["LastAppRatingRequest"] = universaltime.ToString();
            Current.Properties["AppRatingRequestEnabled"] = "true";

        }

        /// <summary>
        /// Only en-US, en-GB and en-CA get miles with 0–60 and the quarter mile (timer 2 keeps
        /// 60–120 for a switch to Speed); every other culture gets kilometres with 0–100 and
        /// 100–200.
        /// </summary>
        protected void SetDefaultTimers()
        {
            //Defaults from US 0-60mph
            if ((CultureInfo.CurrentCulture.Name == "en-US")
                || (CultureInfo.CurrentCulture.Name == "en-GB")
                || (CultureInfo.CurrentCulture.Name == "en-CA"))
            {
                Current.Properties["Unit"] = "mi";
                Current.Properties["Timer1Type"] = "Speed";
                Current.Properties["Timer1Start"] = "0";
                Current.Properties["Timer1End"] = "60";
                Current.Properties["Timer1Distance"] = "1/4";
                Current.Properties["Timer2Enabled"] = "true";
                Current.Properties["Timer2Type"] = "Distance";
                Current.Properties["Timer2Start"] = "60";
                Current.Properties["Timer2End"] = "120";
                // Both branches store the distance as the fraction text "1/4" rather than a
                // number.
                Current.Properties["Timer2Distance"] = "1/4";
            }
            else
            {
                Current.Properties["Unit"] = "km";
                Current.Properties["Timer1Type"] = "Speed";
                Current.Properties["Timer1Start"] = "0";
                Current.Properties["Timer1End"] = "100";
                Current.Properties["Timer1Distance"] = "1/4";
                Current.Properties["Timer2Enabled"] = "true";
                Current.Properties["Timer2Type"] = "Speed";
                Current.Properties["Timer2Start"] = "100";
                Current.Properties["Timer2End"] = "200";
                Current.Properties["Timer2Distance"] = "1/4";
            }
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
            // Stop requesting for location updates when the app goes into the background.
            // After the app was brought back into the foreground, the location updates are restarted.
            if (locationService.IsRunning())
            {
                locationService.StopRequestingLocations();
                locationServiceWasRunning = true;
            }
        }

        protected override async void OnResume()
        {
            // Restart requesting for location updates.
            if (locationServiceWasRunning)
            {
                locationServiceWasRunning = false;
                // The flag is cleared before awaiting, so another resume during the await will not
                // start the service a second time.
                await locationService.StartRequestingLocations();
            }
        }
    }
}
