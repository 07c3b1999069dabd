/*
 * Shows a popup that closes itself when its close button is tapped: the constructor attaches a tap
 * recognizer to CloseButton, and the handler pops this popup from navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;

namespace Race2
{
    public partial class InfoPopupPage : PopupPage
    {
        public InfoPopupPage()
        {
            InitializeComponent();

            // Comes after InitializeComponent, which loads the XAML that sets CloseButton.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += TapRecognized;
            CloseButton.GestureRecognizers.Add(tapGestureRecognizer);
        }

        private async void TapRecognized(object s, System.EventArgs e)
        {
            if (s == CloseButton) await Navigation.PopPopupAsync();
        }

    }
}
