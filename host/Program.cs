/*
 * Runs the app on a single-threaded main loop. Main picks the data and public folders, posts Start
 * as the loop's first work, then blocks in Run until the loop quits. Start registers the platform
 * services the app gets through DependencyService, logs shown pages, popups, alerts and action
 * sheets to the console, and then creates, starts and shows the app. The loop ends on Ctrl-C, on a
 * "Shutdown" message or on an exception, and the exit code reports the last case.
 */
using System;
using System.IO;
using Race2.Platform;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Race2.Host
{
    /// <summary>
    /// The platform project's part: sets up the platform, registers the app's platform services,
    /// loads the app and runs the main loop until "Shutdown" or Ctrl-C.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            // Without RACE2_DATA the data goes to race2-data under the working directory, and
            // without RACE2_PUBLIC the public folder is the public subfolder of the data folder.
            string dataFolder = Environment.GetEnvironmentVariable("RACE2_DATA") ?? Path.Combine(Directory.GetCurrentDirectory(), "race2-data");
            string publicFolder = Environment.GetEnvironmentVariable("RACE2_PUBLIC") ?? Path.Combine(dataFolder, "public");
            var loop = new MainLoop();
            Console.CancelKeyPress += (s, e) =>
            {
                // Cancelling keeps the process alive, so Run returns normally and the sleep event
                // is still sent.
                e.Cancel = true;
                loop.Quit();
            };
            App app = null;
            // Start is posted rather than called so that it runs on the loop's thread, with the
            // loop as synchronization context; if it throws, app stays null and no sleep is sent.
            loop.Post(s => app = Start(dataFolder, publicFolder, loop), null);
            loop.Run();
            // Going to the background saves Application.Properties.
            app?.SendSleep();
            return loop.Error == null ? 0 : 1;
        }

        /// <summary>
        /// Runs on the loop: registers the services, creates the app, starts it and shows its
        /// main page.
        /// </summary>
        public static App Start(string dataFolder, string publicFolder, MainLoop loop)
        {
            var platform = new PhonePlatform(dataFolder, loop);
            Directory.CreateDirectory(publicFolder);
            DependencyService.RegisterSingleton<ISQLiteService>(new SQLiteService(dataFolder));
            DependencyService.RegisterSingleton<IPathService>(new PathService(publicFolder));
            DependencyService.RegisterSingleton<IPlatformSoundPlayer>(new SoundOutput(dataFolder));
            DependencyService.RegisterSingleton<IAppStoreService>(new AppStore());

            // Each page type that sends "Shutdown" needs its own subscription, because
            // MessagingCenter matches the sender type given to Send.
            MessagingCenter.Subscribe<Race2Page>(loop, "Shutdown", p => loop.Quit());
            MessagingCenter.Subscribe<ShowRunsPage>(loop, "Shutdown", p => loop.Quit());
            MessagingCenter.Subscribe<SettingsPage>(loop, "Shutdown", p => loop.Quit());

            platform.Shown += page => Console.WriteLine("Page: " + page.Title);
            PopupNavigation.Shown += popup => Console.WriteLine("Popup: " + popup.GetType().Name);
            MessagingCenter.Subscribe<Page, AlertArguments>(loop, Page.AlertSignalName, (page, alert) =>
                Console.WriteLine("Alert: " + alert.Title + ": " + alert.Message + " [" + alert.Accept + "] [" + alert.Cancel + "]"));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(loop, Page.ActionSheetSignalName, (page, sheet) =>
                Console.WriteLine("Action sheet: " + sheet.Title + " [" + string.Join("] [", sheet.Buttons) + "]"));

            var app = new App();
            app.SendStart();
            platform.Show(app.MainPage);
            return app;
        }
    }
}
