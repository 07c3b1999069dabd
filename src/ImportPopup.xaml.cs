/*
 * Imports race runs from CSV backup files into the app database through a popup with Continue,
 * Cancel and OK buttons and a Status label. Continue searches for files named
 * GPSRaceTimer_Backup_*.csv: on iOS only the top level of the Documents folder, elsewhere the
 * whole public external folder, searched recursively on a background task once storage permission
 * is granted. ImportRunsFromFile checks the layout of each file and the checksum of each line, and
 * it skips runs whose start time already exists. The outcome is shown in Status, and afterwards
 * only the OK button is left to close the popup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Race2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Sets the start state: Continue and Cancel are shown and usable, and OK stays hidden
        /// until an import has finished.
        /// </summary>
        public ImportPopup()
        {
            InitializeComponent();
            StartStackLayout.IsVisible = true;
            ButtonContinue.IsVisible = true;
            ButtonContinue.IsEnabled = true;
            ButtonCancel.IsVisible = true;
            ButtonCancel.IsEnabled = true;
            ButtonOK.IsVisible = false;
            ButtonOK.IsEnabled = false;
        }

        /// <summary>
        /// Only picks the instruction text for the platform, because the two platforms look for
        /// backup files in different places.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Status.Text = "Please use the Files app to place the backup file in the \"Race Timer\" folder on your iPhone. Then press \"Continue\" to start the import process.";
            }
            else
            {
                Status.Text = "Please place the backup file in a folder of the internal storage of your device. Then press \"Continue\" to start the import process.";
            }
        }

        /// <summary>
        /// Shared handler for all three buttons; the sender can match at most one of the three
        /// checks. OK and Cancel both close the popup with an animation.
        /// </summary>
        private async void OnClicked(object s, EventArgs e)
        {
            Button sender = (Button)s;

            if (sender == ButtonOK)
            {
                await Navigation.PopPopupAsync(true);
            }

            if (sender == ButtonCancel)
            {
                await Navigation.PopPopupAsync(true);
            }

            if (sender == ButtonContinue)
            {
                // Disabling Continue while the import runs keeps it from being started twice.
                // Cancel stays enabled, so the user can still close the popup.
                StartStackLayout.IsVisible = true;
                ButtonContinue.IsVisible = true;
                ButtonContinue.IsEnabled = false;
                ButtonCancel.IsVisible = true;
                ButtonCancel.IsEnabled = true;
                ButtonOK.IsVisible = false;
                ButtonOK.IsEnabled = false;
                Status.Text = "Import running...";
                // Both counters are declared here so the Android background lambda can update them
                // and the summary below can read them after the await.
                int foundFiles = 0;
                int importedRuns = 0;
                try
                {
                    // No permission request and no recursion on iOS: subfolders of Documents are
                    // not searched.
                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        string[] fileList = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GPSRaceTimer_Backup_*.csv");
                        foundFiles = fileList.Length;
                        foreach (string file in fileList)
                        {
                            importedRuns += ImportRunsFromFile(file);
                        }
                    }
                    else
                    {
                        // If permission is not granted, nothing is searched and foundFiles stays
                        // 0, so the user sees the "could not find any backup file" message and not
                        // the permission message.
                        var status = await CheckAndRequestStoragePermission();
                        if (status == PermissionStatus.Granted)
                        {
                            List<string> fileList = new List<string>();
                            // The platform-specific root folder comes from the IPathService
                            // implementation registered with DependencyService.
                            String rootPath = DependencyService.Get<IPathService>().getAndroidPublicExternalFolder();
                            // The search and parsing run off the UI thread because a recursive
                            // scan of external storage can take a while. The outer await resumes
                            // only after cts.Cancel has run.
                            await Task.Run(async () =>
                            {
                                var cts = new CancellationTokenSource();
                                CancellationToken ct = cts.Token;
                                // The animation checks the token every 500 ms and stops once
                                // cts.Cancel below runs.
                                Task.Run(async () =>
                                {
                                    // The three texts differ only in where the dots sit, so
                                    // cycling through them every 500 ms makes the dots appear to
                                    // move while the status width stays the same.
                                    string[] statusTexts = { "Import running...  ", "Import running ... ", "Import running  ..." };
                                    int animationCounter = 0;
                                    do
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            // A tick that runs after the import has ended must
                                            // not overwrite its result.
                                            if (ct.IsCancellationRequested)
                                            {
                                                return;
                                            }
                                            Status.Text = statusTexts[animationCounter];
                                            // The counter wraps after index 2, giving the sequence
                                            // 0, 1, 2, 0, ..., which matches the three entries of
                                            // statusTexts.
                                            animationCounter++;
                                            if (animationCounter > 2)
                                            {
                                                animationCounter = 0;
                                            }
                                        });
                                        await Task.Delay(500);
                                    } while (!ct.IsCancellationRequested);
                                }, ct);
                                // The search recurses through the whole public folder. Any folder
                                // that throws aborts the entire import and leads to the permission
                                // message in the catch; the animation stops in either case.
                                try
                                {
                                    fileList = GetFiles(rootPath, "GPSRaceTimer_Backup_*.csv");
                                    foundFiles = fileList.Count;
                                    foreach (string file in fileList)
                                    {
                                        importedRuns += ImportRunsFromFile(file);
                                    }
                                }
                                finally
                                {
                                    cts.Cancel();
                                }
                            });
                        }
                    }

                    // Builds the singular or plural wording. For example, 1 file and 3 runs gives
                    // "Found 1 backup file and imported 3 runs". Duplicate lines and lines that
                    // fail validation are not counted, which is why the text mentions skipped
                    // duplicates.
                    if (foundFiles > 0)
                    {
                        string filesText = "files";
                        if (foundFiles == 1)
                        {
                            filesText = "file";
                        }
                        string runsText = "runs";
                        if (importedRuns == 1)
                        {
                            runsText = "run";
                        }
                        Status.Text = "Found " + foundFiles + " backup " + filesText + " and imported " + importedRuns + " " + runsText + " (maybe skipped some duplicates).";
                    }
                    else
                    {
                        Status.Text = "Import failed: Could not find any backup file. Please copy a file to your device.";
                    }

                }
                catch (Exception)
                {
                    // Reached by any exception from the search or from reading a file, for example
                    // an unreadable folder during the recursive scan. Errors in single lines are
                    // caught inside ImportRunsFromFile and never get this far.
                    Status.Text = "Import of backup files failed. Please check of GPS Race Timer has the permission to access the file system of your device.";
                }

                // Runs after success and after failure alike, leaving only OK, so the import
                // cannot be started again from the same popup.
                StartStackLayout.IsVisible = false;
                ButtonContinue.IsVisible = false;
                ButtonContinue.IsEnabled = false;
                ButtonCancel.IsVisible = false;
                ButtonCancel.IsEnabled = false;
                ButtonOK.IsVisible = true;
                ButtonOK.IsEnabled = true;
            }
        }

        /// <summary>
        /// Pressed and released feedback: the button turns gray while it is held down and goes back
        /// to light gray when released.
        /// </summary>
        void OnPressed(object s, EventArgs e)
        {
            Button sender = (Button)s;
            sender.BackgroundColor = Color.Gray;
            sender.TextColor = Color.Black;
        }

        void OnReleased(object s, EventArgs e)
        {
            Button sender = (Button)s;
            sender.BackgroundColor = Color.LightGray;
            sender.TextColor = Color.Black;
        }

        /// <summary>
        /// Depth-first search that lists the matches in a folder before descending into its
        /// subfolders. It returns an empty list when nothing matches, and any exception from a
        /// folder propagates to the caller.
        /// </summary>
        private List<string> GetFiles(string path, string searchPattern)
        {
            List<string> files = new List<string>();
            foreach (string file in Directory.GetFiles(path, searchPattern))
            {
                files.Add(file);
            }

            foreach (string folder in Directory.GetDirectories(path))
            {
                files.AddRange(GetFiles(folder, searchPattern));
            }

            return files;
        }

        /// <summary>
        /// Returns the number of runs saved from one file. A file is accepted only if it has at
        /// least three lines, its first line contains the expected header and its last line
        /// contains "version=". Every line between them is treated as one run, so a five-line file
        /// yields candidates at indexes 1 to 3.
        /// </summary>
        int ImportRunsFromFile(string file)
        {
            int importedRuns = 0;
            string[] lines = File.ReadAllLines(file);
            // Contains is used instead of equality, so a header with a prefix such as a byte order
            // mark, or with extra text around it, still passes.
            if (lines.Length > 2 && lines[0].Contains("ID;RaceUtcDateTime;Unit;Name;Type1;StartSpeed1;EndSpeed1;EndDistance1;StartAltitude1;EndAltitude1;Time1;GpsAccuracy1;Type2;StartSpeed2;EndSpeed2;EndDistance2;StartAltitude2;EndAltitude2;Time2;GpsAccuracy2;Hash") && lines[lines.Length - 1].Contains("version="))
            {
                for (int i = 1; i <= lines.Length - 2; i++)
                {
                    // There must be exactly 21 fields, which means 20 semicolons. A Name
                    // containing a semicolon shifts the count and causes the line to be skipped.
                    if (lines[i].Split(';').Length == 21)
                    {
                        try
                        {
                            string[] currentLine = lines[i].Split(';');
                            Run importRun = new Run();
                            importRun.RaceUtcDateTime = DateTime.Parse(currentLine[1]);
                            // Any unit text other than "mph" becomes kmh, and any type text other
                            // than "Speed" becomes Distance, so an unknown value is mapped rather
                            // than rejected.
                            if (currentLine[2].Equals("mph"))
                            {
                                importRun.Unit = Unit.mph;
                            }
                            else
                            {
                                importRun.Unit = Unit.kmh;
                            }
                            importRun.Name = currentLine[3];
                            if (currentLine[4].Equals("Speed"))
                            {
                                importRun.Type1 = Type.Speed;
                            }
                            else
                            {
                                importRun.Type1 = Type.Distance;
                            }
                            // The numbers are parsed with the invariant culture, so "12.5" is read
                            // with a dot as the decimal separator whatever the device locale is.
                            importRun.StartSpeed1 = Convert.ToDouble(currentLine[5], System.Globalization.CultureInfo.InvariantCulture);
                            importRun.EndSpeed1 = Convert.ToDouble(currentLine[6], System.Globalization.CultureInfo.InvariantCulture);
                            importRun.EndDistance1 = Convert.ToDouble(currentLine[7], System.Globalization.CultureInfo.InvariantCulture);
                            importRun.StartAltitude1 = Convert.ToDouble(currentLine[8], System.Globalization.CultureInfo.InvariantCulture);
                            importRun.EndAltitude1 = Convert.ToDouble(currentLine[9], System.Globalization.CultureInfo.InvariantCulture);
                            importRun.Time1 = Convert.ToDouble(currentLine[10], System.Globalization.CultureInfo.InvariantCulture);
                            importRun.GpsAccurancy1 = Convert.ToDouble(currentLine[11], System.Globalization.CultureInfo.InvariantCulture);
                            if (currentLine[12].Equals("Speed"))
                            {
                                importRun.Type2 = Type.Speed;
                            }
                            else
                            {
                                importRun.Type2 = Type.Distance;
                            }
                            importRun.StartSpeed2 = Convert.ToDouble(currentLine[13], System.Globalization.CultureInfo.InvariantCulture);
                            importRun.EndSpeed2 = Convert.ToDouble(currentLine[14], System.Globalization.CultureInfo.InvariantCulture);
                            importRun.EndDistance2 = Convert.ToDouble(currentLine[15], System.Globalization.CultureInfo.InvariantCulture);
                            importRun.StartAltitude2 = Convert.ToDouble(currentLine[16], System.Globalization.CultureInfo.InvariantCulture);
                            importRun.EndAltitude2 = Convert.ToDouble(currentLine[17], System.Globalization.CultureInfo.InvariantCulture);
                            importRun.Time2 = Convert.ToDouble(currentLine[18], System.Globalization.CultureInfo.InvariantCulture);
                            importRun.GpsAccurancy2 = Convert.ToDouble(currentLine[19], System.Globalization.CultureInfo.InvariantCulture);
                            string md5Checksum = currentLine[20];
                            // Cuts the line at its last semicolon, removing the hash field and its
                            // separator. For "a;b;...;3F2A", the text "a;b;..." is what gets
                            // hashed.
                            string currentLineWithoutHash = lines[i].Substring(0, lines[i].LastIndexOf(';'));
                            // The checksum is the MD5 of the line without its hash plus the text
                            // "ImportExport", written as uppercase hex. Any edit to a field makes
                            // the values differ, and the line is silently skipped.
                            var bytesOfCheck = Encoding.ASCII.GetBytes(currentLineWithoutHash + "ImportExport");
                            var hashOfCheck = ByteArrayToString(new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(bytesOfCheck));
                            if (md5Checksum.Equals(hashOfCheck))
                            {
                                // A run counts as a duplicate when any stored run has the same
                                // start time in the "s" format, which is precise to the second.
                                // Two runs that differ only by milliseconds, or only by name or
                                // results, are treated as the same run.
                                var runs = App.database.GetItems<Run>().OrderByDescending(run => run.RaceUtcDateTime);
                                bool found = false;
                                foreach (Run run in runs)
                                {
                                    if (run.RaceUtcDateTime.ToString("s").Equals(importRun.RaceUtcDateTime.ToString("s")))
                                    {
                                        found = true;
                                    }
                                }
                                if (!found)
                                {
                                    App.database.SaveItem(importRun);
                                    importedRuns++;
                                }
                            }
                        }
                        catch (Exception)
                        { }
                    }
                }
            }
            return importedRuns;
        }

        /// <summary>
        /// Converts each byte into two uppercase hex digits, so 0x0F becomes "0F" and an MD5 digest
        /// of 16 bytes becomes 32 characters. The StringBuilder capacity is only the starting size
        /// and grows as text is appended.
        /// </summary>
        static string ByteArrayToString(byte[] arrInput)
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
        /// Skips the prompt if access is already granted. Otherwise it asks the user and returns
        /// the result, which can be Denied or another status other than Granted.
        /// </summary>
        private async Task<PermissionStatus> CheckAndRequestStoragePermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            if (status == PermissionStatus.Granted)
            {
                return status;
            }

            status = await Permissions.RequestAsync<Permissions.StorageWrite>();

            return status;
        }
    }
}
