/*
 * Builds a flyout of three tappable labels and replaces the Detail with a new navigation page each
 * time a label is tapped. All three labels share one tap recognizer, so TapRecognized tells them
 * apart by sender, builds a fresh page and closes the flyout. Opening the flyout recolours the
 * labels from App.Highlight.
 */
using System;
using Xamarin.Forms;

namespace Race2
{
    /// <summary>
    /// The app's main page: a flyout with one entry per page, and the chosen page as Detail.
    /// </summary>
    public class MenuPage : FlyoutPage
    {
        private Label RaceLabel;
        private Label RunsLabel;
        private Label SettingsLabel;

        public MenuPage()
        {
            InitializeComponent();

            // App.database does not exist yet, so only the race page, which does not use it, is
            // built here.
            Detail = CreateDetail(new Race2Page());
            IsPresentedChanged += OnIsPresentedChanged;
        }

        private void InitializeComponent()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += TapRecognized;

            RaceLabel = CreateEntryLabel("GPS Race Timer", tapGestureRecognizer);
            RunsLabel = CreateEntryLabel("Show Runs", tapGestureRecognizer);
            SettingsLabel = CreateEntryLabel("Settings", tapGestureRecognizer);

            var entries = new StackLayout { Spacing = 0, Margin = new Thickness(0, 20, 0, 0) };
            entries.Children.Add(RaceLabel);
            entries.Children.Add(RunsLabel);
            entries.Children.Add(SettingsLabel);

            Flyout = new ContentPage
            {
                Title = "Menu",
                BackgroundColor = Color.White,
                Content = entries
            };
        }

        private static Label CreateEntryLabel(string text, TapGestureRecognizer tapGestureRecognizer)
        {
            var label = new Label
            {
                Text = text,
                TextColor = Color.Black,
                FontSize = 18,
                Padding = new Thickness(10)
            };
            label.GestureRecognizers.Add(tapGestureRecognizer);
            return label;
        }

        private static NavigationPage CreateDetail(Page page)
        {
            return new NavigationPage(page)
            {
                BarBackgroundColor = Color.LightGray,
                BarTextColor = Color.Black
            };
        }

        private void TapRecognized(object s, EventArgs e)
        {
            // Senders are compared by reference with the label fields; a sender that matches none
            // of them leaves Detail unchanged, but the flyout still closes.
            if (s == RaceLabel)
            {
                Detail = CreateDetail(new Race2Page());
            }
            else if (s == RunsLabel)
            {
                // Each tap creates a new page, so the page shown before is dropped rather than
                // reused.
                Detail = CreateDetail(new ShowRunsPage());
            }
            else if (s == SettingsLabel)
            {
                Detail = CreateDetail(new SettingsPage());
            }
            IsPresented = false;
        }

        /// <summary>
        /// App.Highlight is set by the page shown: 1 race, 2 runs and details, 3 settings.
        /// </summary>
        private void OnIsPresentedChanged(object sender, EventArgs e)
        {
            // Colours are set only as the flyout opens, so if Highlight changes while it is open,
            // the change shows at the next opening.
            if (IsPresented)
            {
                RaceLabel.BackgroundColor = App.Highlight == 1 ? Color.LightGray : Color.Transparent;
                RunsLabel.BackgroundColor = App.Highlight == 2 ? Color.LightGray : Color.Transparent;
                SettingsLabel.BackgroundColor = App.Highlight == 3 ? Color.LightGray : Color.Transparent;
            }
        }
    }
}
