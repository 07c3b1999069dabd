using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Race2.Host;
using Race2.Platform;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

// Xamarin.Forms, DependencyService and MessagingCenter are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Race2.Tests
{
    /// <summary>
    /// Starts the app as the host does, on a main loop of its own, and plays the user: taps,
    /// presses and the answers to alerts and action sheets.
    /// </summary>
    public sealed class AppHost : IDisposable
    {
        private readonly Queue<string> answers = new Queue<string>();

        public MainLoop Loop { get; } = new MainLoop();
        public App App { get; private set; }
        public string DataFolder { get; }
        public string PublicFolder { get; }
        public List<AlertArguments> Alerts { get; } = new List<AlertArguments>();
        public List<ActionSheetArguments> Sheets { get; } = new List<ActionSheetArguments>();

        /// <summary>
        /// Starts the app; the notice popup of the first start is left out unless asked for.
        /// </summary>
        public AppHost(string culture, string dataFolder = null, bool notice = false)
        {
            App.advise = !notice;
            DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "race2-test-" + Guid.NewGuid().ToString("N"));
            PublicFolder = Path.Combine(DataFolder, "public");
            while (PopupNavigation.PopupStack.Count > 0)
            {
                PopupNavigation.PopAsync();
            }
            var thread = new Thread(Loop.Run) { IsBackground = true, CurrentCulture = new CultureInfo(culture), CurrentUICulture = new CultureInfo(culture) };
            thread.Start();
            App = Invoke(() =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
                {
                    Alerts.Add(alert);
                    if (answers.Count > 0)
                    {
                        alert.SetResult(answers.Dequeue() == alert.Accept);
                    }
                });
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, sheet) =>
                {
                    Sheets.Add(sheet);
                    if (answers.Count > 0)
                    {
                        sheet.SetResult(answers.Dequeue());
                    }
                });
                return Program.Start(DataFolder, PublicFolder, Loop);
            });
        }

        public Page CurrentPage => Invoke(() => ((NavigationPage)App.main.Detail).CurrentPage);

        /// <summary>
        /// The answers, in order, to the next alerts (by button text) and action sheets.
        /// </summary>
        public void Answer(params string[] next)
        {
            Invoke(() =>
            {
                foreach (string answer in next)
                {
                    answers.Enqueue(answer);
                }
            });
        }

        public T Invoke<T>(Func<T> func)
        {
            if (Environment.CurrentManagedThreadId == Loop.ThreadId)
            {
                return func();
            }
            var result = new TaskCompletionSource<T>();
            Loop.Post(s =>
            {
                try
                {
                    result.SetResult(func());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            }, null);
            if (!result.Task.Wait(TimeSpan.FromSeconds(10)))
            {
                throw new TimeoutException("The main loop did not answer. " + Loop.Error, Loop.Error);
            }
            return result.Task.Result;
        }

        public void Invoke(Action action)
        {
            Invoke(() =>
            {
                action();
                return true;
            });
        }

        public void WaitFor(Func<bool> condition, double seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!Invoke(condition))
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("The condition did not come true.", Loop.Error);
                }
                Thread.Sleep(20);
            }
        }

        public void Tap(View view)
        {
            Invoke(() => ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view));
        }

        /// <summary>
        /// A press as a user makes it: pressed, released, clicked.
        /// </summary>
        public void Press(Button button)
        {
            Invoke(() =>
            {
                IButtonController controller = button;
                controller.SendPressed();
                controller.SendReleased();
                controller.SendClicked();
            });
        }

        public void Choose(string menuEntry)
        {
            Tap(View<Label>(App.main, menuEntry));
        }

        public string Property(string key)
        {
            return Invoke(() => (string)Application.Current.Properties[key]);
        }

        /// <summary>
        /// Leaves the app as going to the background does, which stores its settings.
        /// </summary>
        public void Sleep()
        {
            Invoke(() => App.SendSleep());
        }

        /// <summary>
        /// A named view of a page, which the page keeps in a private field.
        /// </summary>
        public static T View<T>(object page, string name)
        {
            return (T)page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
        }

        /// <summary>
        /// Closes the app's window: the page shown disappears, then the loop ends.
        /// </summary>
        public void Dispose()
        {
            if (!Loop.HasQuit)
            {
                Invoke(() => App.main.Detail.SendDisappearing());
            }
            Loop.Quit();
            Assert.Null(Loop.Error);
        }
    }
}
