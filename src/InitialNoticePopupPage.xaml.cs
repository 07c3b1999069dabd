/*
 * Shows a notice as a popup that closes when the OK button is pressed or the close label is
 * tapped. On disappearing, it records in the application properties that the notice was shown.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;

namespace Race2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InitialNoticePopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public InitialNoticePopupPage()
        {
            InitializeComponent();
            // A Label raises no click event, so a tap recognizer is needed for CloseButton to
            // dismiss the popup.
            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += TapRecognized;
            CloseButton.GestureRecognizers.Add(tapGesture);
        }

        private async void OnClicked(object s, EventArgs e)
        {
            Button button = (Button)s;
            if (button == ButtonOK)
            {
                await Navigation.PopPopupAsync();
            }
        }
        private async void TapRecognized(object s, System.EventArgs e)
        {
            Label label = (Label)s;
            if (label == CloseButton)
            {
                await Navigation.PopPopupAsync();
            }
        }
        protected override void OnDisappearing()
        {
            // The flag is stored as the string "false", not a bool, so readers must compare
            // strings.
            Application.Current.Properties["first"] = "false";
        }
    }

}
