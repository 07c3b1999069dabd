/*
 * Exercises backup export and import through the settings page as a user would. Runs are saved on
 * the main loop, and the export label writes a file into the GPSRaceTimer folder under the public
 * folder and shows a result popup. The import popup's Continue reads the files back into the
 * database. Popups are read from the process-wide PopupNavigation stack, which the helpers expect
 * to hold exactly one popup and to be empty after OK.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace Race2.Tests
{
    public class BackupTests
    {
        /// <summary>
        /// A property, so each use builds new Run objects: runs saved by one call are not the
        /// objects that later give the expected fields. The first run carries a fractional second
        /// and altitudes; the second fills both timers.
        /// </summary>
        private static Run[] Runs => new[]
        {
            new Run { RaceUtcDateTime = new DateTime(2026, 12, 1, 9, 30, 5, 120), Unit = Unit.kmh, Name = "Autobahn", Type1 = Type.Speed, EndSpeed1 = 100, EndDistance1 = 56.5, StartAltitude1 = 101.25, EndAltitude1 = 99, Time1 = 4.02, GpsAccurancy1 = 5.5, Type2 = Type.Distance },
            new Run { RaceUtcDateTime = new DateTime(2026, 12, 10, 17, 0, 12), Unit = Unit.mph, Name = "Strip", Type1 = Type.Distance, EndDistance1 = 402, EndSpeed1 = 95.3, Time1 = 9.04, GpsAccurancy1 = 7, Type2 = Type.Speed, EndSpeed2 = 60, EndDistance2 = 30, Time2 = 2.71, GpsAccurancy2 = 6 }
        };

        /// <summary>
        /// Saves inside Invoke so the database is used on the main loop, and only then opens the
        /// settings page through the side menu. With no runs given, nothing is saved, as the
        /// empty-case test needs.
        /// </summary>
        private static SettingsPage SettingsWithRuns(AppHost host, params Run[] runs)
        {
            host.Invoke(() =>
            {
                foreach (Run run in runs)
                {
                    App.database.SaveItem(run);
                }
            });
            host.Choose("SettingsLabel");
            return (SettingsPage)host.CurrentPage;
        }

        /// <summary>
        /// The export header begins with ID, so the row text up to its first semicolon is cut off
        /// and runs compare by their other fields, whatever IDs the two copies have; the result
        /// keeps the semicolon. A row without one makes IndexOf give -1 and Substring throw.
        /// </summary>
        private static string Fields(Run run)
        {
            string row = run.ToString();
            return row.Substring(row.IndexOf(';'));
        }

        /// <summary>
        /// Import, Continue, and the status text once the import has ended and, if asked, some
        /// time has passed.
        /// </summary>
        private static string Import(AppHost host, SettingsPage page, int waitMilliseconds = 0)
        {
            host.Tap(AppHost.View<View>(page, "ImportLabel"));
            // Single fails unless the tap opened exactly one popup.
            var popup = (ImportPopup)PopupNavigation.PopupStack.Single();
            host.Press(AppHost.View<Button>(popup, "ButtonContinue"));
            var ok = AppHost.View<Button>(popup, "ButtonOK");
            // OK turning visible marks the end of the import, which runs while this thread polls,
            // so the status is read only after it.
            host.WaitFor(() => ok.IsVisible);
            Thread.Sleep(waitMilliseconds);
            string status = host.Invoke(() => AppHost.View<Label>(popup, "Status").Text);
            host.Press(ok);
            Assert.Empty(PopupNavigation.PopupStack);
            return status;
        }

        [Fact]
        public void ExportThenImportGivesBackTheSameRuns()
        {
            using (var host = new AppHost("de-DE"))
            {
                SettingsPage page = SettingsWithRuns(host, Runs);
                host.Tap(AppHost.View<View>(page, "ExportLabel"));
                var result = (ExportResultPopup)PopupNavigation.PopupStack.Single();
                // Single also proves that the export wrote just one file.
                string file = Directory.GetFiles(Path.Combine(host.PublicFolder, "GPSRaceTimer")).Single();
                Assert.StartsWith("GPSRaceTimer_Backup_", Path.GetFileName(file));
                Assert.DoesNotContain(":", Path.GetFileName(file));
                Assert.Equal("Runs sucessfully exported!", host.Invoke(() => AppHost.View<Label>(result, "ResultSummary").Text));
                Assert.Contains(Path.GetFileName(file), host.Invoke(() => AppHost.View<Label>(result, "Hint").Text));
                host.Press(AppHost.View<Button>(result, "ButtonOK"));
                Assert.Empty(PopupNavigation.PopupStack);
                string[] lines = File.ReadAllLines(file);
                // Four lines: the header, one row for each of the two saved runs, and the version
                // line.
                Assert.Equal(4, lines.Length);
                Assert.StartsWith("ID;RaceUtcDateTime;Unit;Name;Type1;", lines[0]);
                Assert.Matches(";[0-9A-F]{32}$", lines[1]);
                Assert.Equal("version=1.0", lines[3]);

                // The database is emptied first, so every run present after the import must have
                // come from the file.
                host.Invoke(() =>
                {
                    foreach (Run run in App.database.GetItems<Run>())
                    {
                        App.database.DeleteItem<Run>(run.ID);
                    }
                });
                Assert.Equal("Found 1 backup file and imported 2 runs (maybe skipped some duplicates).", Import(host, page));
                // Both sides are sorted, so the order in which the import stores the runs does not
                // matter.
                Assert.Equal(Runs.Select(Fields).OrderBy(f => f), host.Invoke(() => App.database.GetItems<Run>()).Select(Fields).OrderBy(f => f));
            }
        }

        [Fact]
        public void AChangedRowAndADuplicateAreSkipped()
        {
            using (var host = new AppHost("en-US"))
            {
                SettingsPage page = SettingsWithRuns(host, Runs);
                host.Tap(AppHost.View<View>(page, "ExportLabel"));
                // Closes the result popup straight off the stack on the main loop, without
                // pressing its OK.
                host.Invoke(() => PopupNavigation.PopAsync());
                string file = Directory.GetFiles(Path.Combine(host.PublicFolder, "GPSRaceTimer")).Single();
                string[] lines = File.ReadAllLines(file);
                int strip = Array.FindIndex(lines, l => l.Contains(";Strip;"));
                // The search text includes the neighbouring semicolons, so only the Time1 field of
                // the Strip row changes from 9.04 to 8.04.
                lines[strip] = lines[strip].Replace(";9.04;", ";8.04;");
                File.WriteAllLines(file, lines);
                // Strip is deleted so its edited row could come in as new, while Autobahn stays
                // stored and its row is a duplicate; the expected count of 0 shows that neither is
                // imported.
                host.Invoke(() => App.database.DeleteItem<Run>(App.database.GetItems<Run>().Single(r => r.Name == "Strip").ID));

                Assert.Equal("Found 1 backup file and imported 0 runs (maybe skipped some duplicates).", Import(host, page));
                Assert.Equal(new[] { "Autobahn" }, host.Invoke(() => App.database.GetItems<Run>()).Select(r => r.Name));
            }
        }

        [Fact]
        public void WithoutRunsOrFilesNothingIsExportedOrImported()
        {
            using (var host = new AppHost("en-US"))
            {
                SettingsPage page = SettingsWithRuns(host);
                host.Tap(AppHost.View<View>(page, "ExportLabel"));
                // With no runs, the export shows no popup and creates no folder.
                Assert.Empty(PopupNavigation.PopupStack);
                Assert.False(Directory.Exists(Path.Combine(host.PublicFolder, "GPSRaceTimer")));

                Assert.Equal("Import failed: Could not find any backup file. Please copy a file to your device.", Import(host, page));

                host.Tap(AppHost.View<View>(page, "ImportLabel"));
                // Cancel, unlike Continue, closes the popup without importing anything.
                host.Press(AppHost.View<Button>(PopupNavigation.PopupStack.Single(), "ButtonCancel"));
                Assert.Empty(PopupNavigation.PopupStack);

                // A search that fails keeps its message: the running animation has stopped.
                Directory.Delete(host.PublicFolder);
                Assert.StartsWith("Import of backup files failed.", Import(host, page, 1200));
            }
        }

        [Fact]
        public void AFailedWriteShowsTheFailurePopup()
        {
            using (var host = new AppHost("en-US"))
            {
                SettingsPage page = SettingsWithRuns(host, Runs[0]);
                // A plain file at the GPSRaceTimer path keeps the export from creating that
                // folder, so the write fails.
                File.WriteAllText(Path.Combine(host.PublicFolder, "GPSRaceTimer"), "a file where the folder belongs");
                host.Tap(AppHost.View<View>(page, "ExportLabel"));
                // The failure popup is waited for rather than checked at once. It is left open,
                // and the next AppHost empties the popup stack when it starts.
                host.WaitFor(() => PopupNavigation.PopupStack.Count == 1);
                var result = (ExportResultPopup)PopupNavigation.PopupStack.Single();
                Assert.Equal("Exporting runs failed.", host.Invoke(() => AppHost.View<Label>(result, "ResultSummary").Text));
            }
        }
    }
}
