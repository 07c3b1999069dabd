using System;
using System.Linq;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;


namespace Race2
{
    public partial class EnterRunNamePopupPage : PopupPage
    {
        public EnterRunNamePopupPage()
        {
            InitializeComponent();

            this.EntryName.Text = App.LastRun.Name;
            EntryName.TextChanged += OnNameTextChanged;
        }




        private void OnPressed(object s, EventArgs e)
        {
            Button sender = (Button)s;
            sender.BackgroundColor = Color.Gray;
            sender.TextColor = Color.Black;
        }


        /// <summary>
        /// Restores the LightGray set in the XAML after the pressed look.
        /// </summary>
        private void OnReleased(object s, EventArgs e)
        {
            Button sender = (Button)s;
            sender.BackgroundColor = Color.LightGray;
            sender.TextColor = Color.Black;
        }


        private async void OnClicked(object s, EventArgs e)
        {
            Button sender = (Button)s;

            // Both buttons share this handler and are told apart by reference.
            if (sender == this.ButtonOK)
            {
                App.LastRun.Name = EntryName.Text;

                // Builds a fresh Run from App.LastRun. ID is copied only for an existing record,
                // so a new run keeps Run's default ID.
                Run run = new Run();

                //Only update an existing record.
                if (App.LastRun.ID > -1)
                {
                    run.ID = App.LastRun.ID;
                }

                run.RaceUtcDateTime = App.LastRun.RaceUtcDateTime;
                run.Unit = App.LastRun.Unit;
                run.Name = App.LastRun.Name;
                run.Type1 = App.LastRun.Type1;
                run.StartSpeed1 = App.LastRun.StartSpeed1;
                run.EndSpeed1 = App.LastRun.EndSpeed1;
                run.EndDistance1 = App.LastRun.EndDistance1;
                run.StartAltitude1 = App.LastRun.StartAltitude1;
                run.EndAltitude1 = App.LastRun.EndAltitude1;
                run.GpsAccurancy1 = App.LastRun.GpsAccurancy1;
                run.Time1 = App.LastRun.Time1;
                run.Type2 = App.LastRun.Type2;
                run.StartSpeed2 = App.LastRun.StartSpeed2;
                run.EndSpeed2 = App.LastRun.EndSpeed2;
                run.EndDistance2 = App.LastRun.EndDistance2;
                run.StartAltitude2 = App.LastRun.StartAltitude2;
                run.EndAltitude2 = App.LastRun.EndAltitude2;
                run.GpsAccurancy2 = App.LastRun.GpsAccurancy2;
                run.Time2 = App.LastRun.Time2;

                App.database.SaveItem(run);

                //When the user comes from the MainPage, then the Run.ID is <0.
                //Then don't send a popup back, but instead open up the just created result.
                //Otherwise the user triggered this popup from the run result, which its ID
                //is already set.
                if (App.LastRun.ID < 0)
                {
                    // The saved run's ID is not read back here, so the newest run by
                    // RaceUtcDateTime is taken as the one just saved. This holds only while no
                    // stored run has a later timestamp.
                    App.LastRun = App.database.GetItems<Run>().OrderByDescending(r => r.RaceUtcDateTime).ElementAt(0);
                    // The popup is closed before the details page is pushed.
                    await Navigation.PopPopupAsync();
                    //Note: This is dirty. We assume that the current Detail page
                    //will be the MainPage... we push the current navigaion with without
                    //animation to make it look better.
                    await App.main.Detail.Navigation.PushAsync(new ShowRunDetailsPage(), false);
                }
                else
                {
                    await Navigation.PopPopupAsync();
                    //Notify MainPage that the name got updated.
                    MessagingCenter.Send(this, "NameUpdate");
                }
            }


            if (sender == this.ButtonCancel)
            {
                await Navigation.PopPopupAsync();
            }
        }


        private void OnNameTextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue.Length > 25)
            {
                // Keeps the first 25 characters, so a 30-character paste becomes 25. Setting Text
                // raises TextChanged again, but at length 25 nothing more is trimmed.
                EntryName.Text = e.NewTextValue.Remove(25);
            }
        }
    }
}
