/*
 * Converts distances and speeds for display and builds the race timer page's layout in code. The
 * two converters turn metres into miles and metres per second into miles per hour, and turn values
 * back with the inverse factor. InitializeComponent creates the controls, keeps the ones later
 * code updates in fields, and stacks the panels over a full-page background image.
 */
using System;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using System.Timers;
using System.Threading;
using SQLite;
using Xamarin.Essentials;
using DeviceMotion.Plugin;
using DeviceMotion.Plugin.Abstractions;
using static System.Net.Mime.MediaTypeNames;
using System.Linq.Expressions;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using System.Diagnostics;
using System.Globalization;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;

namespace Race2
{
    public class Dist2KMConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return false;
            else
            {
                // Divides metres by 1609.344, so 3218.688 gives 2.0 miles; a non-double boxed
                // value makes the cast throw.
                return ((double)value) * (1.0 / 1609.344);
            }          
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return false;
            else
            {
                // Inverse of Convert: 2.0 miles gives 3218.688 metres.
                return (double)value * 1609.344;
            }
        }
    }

    public class Deceleration2KMConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return false;
            else
            {
                // Multiplies by 2.237, so 10 gives 22.37. This matches metres per second to miles
                // per hour.
                return (double)value * 2.237;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return false;           
            else
            {
                // Inverse of Convert, so 22.37 gives 10.
                return (double)value / 2.237;
            }
        }
    }

    public partial class Race2Page : ContentPage
    {
        private CachedImage BgImage;
        private Label SpeedValue1;
        private Label SpeedUnitValue1;
        private Label TopSpeedValue1;
        private Label TopSpeedUnitValue1;
        /// <summary>
        /// GpsZero, GpsBar and GpsHundret sit side by side in GpsBoxView's parent row, with the bar
        /// between the "0 %" and "100 %" labels.
        /// </summary>
        private Label GpsZero;
        private StackLayout GpsBoxView;
        private BoxView GpsBar;
        private Label GpsHundret;
        private Frame Timer1Frame;
        private Grid Timer1Grid;
        private Label Timer1Time;
        private Label Timer1TimeUnit;
        private Label Timer1Distance;
        private Label Timer1DistanceUnit;
        private Label Timer1Type;
        private Frame Timer2Frame;
        private Grid Timer2Grid;
        private Label Timer2Time;
        private Label Timer2TimeUnit;
        private Label Timer2Distance;
        private Label Timer2DistanceUnit;
        private Label Timer2Type;
        private Button resetButton;
        /// <summary>
        /// Created disabled in InitializeComponent and wired to OnSave there.
        /// </summary>
        private Button saveButton;
        private AdMobView Advertisement;

        /// <summary>
        /// Fills every control field above, so any code that reads them must run after this method;
        /// the two timer panels are built identically and differ only in caption and fields.
        /// </summary>
        private void InitializeComponent()
        {
            Color panelColor = Color.FromRgba(211, 211, 211, 227);

            Title = "GPS Race Timer";

            var rootLayout = new AbsoluteLayout();

            BgImage = new CachedImage
            {
                Source = "Highway1HDRatio_small.jpg",
                Aspect = Aspect.AspectFill
            };
            AbsoluteLayout.SetLayoutBounds(BgImage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(BgImage, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(BgImage);

            var mainStack = new StackLayout();
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            // Speed panel
            var speedFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5),
                Margin = new Thickness(5, 10, 5, 0),
                BackgroundColor = panelColor,
                HasShadow = false,
                CornerRadius = 10,
                OutlineColor = Color.Transparent
            };

            var speedGrid = new Grid { RowSpacing = 1 };
            speedGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });
            speedGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(31) });
            speedGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });
            speedGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3) });
            speedGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            speedGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            speedGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3) });
            speedGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var speedCaption = new Label
            {
                Text = "Speed",
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 10
            };
            speedGrid.Children.Add(speedCaption, 0, 0);

            SpeedValue1 = new Label
            {
                Text = "---",
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 22,
                FontAttributes = FontAttributes.Bold
            };
            speedGrid.Children.Add(SpeedValue1, 0, 1);

            SpeedUnitValue1 = new Label
            {
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 10
            };
            speedGrid.Children.Add(SpeedUnitValue1, 0, 2);

            var speedDivider = new BoxView
            {
                VerticalOptions = LayoutOptions.Fill,
                WidthRequest = 1,
                Color = Color.DarkGray
            };
            speedGrid.Children.Add(speedDivider, 1, 2, 0, 3);

            var topSpeedCaption = new Label
            {
                Text = "Top Speed",
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 10
            };
            speedGrid.Children.Add(topSpeedCaption, 2, 0);

            TopSpeedValue1 = new Label
            {
                TextColor = Color.Black,
                Text = "---",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 22,
                FontAttributes = FontAttributes.Bold
            };
            speedGrid.Children.Add(TopSpeedValue1, 2, 1);

            TopSpeedUnitValue1 = new Label
            {
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 10
            };
            speedGrid.Children.Add(TopSpeedUnitValue1, 2, 2);

            var speedSeparator = new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 1,
                Color = Color.DarkGray
            };
            speedGrid.Children.Add(speedSeparator, 0, 3, 3, 4);

            // GPS accuracy bar
            var gpsGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            gpsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25) });
            gpsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var gpsIcon = new CachedImage
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Source = "GpsIcon300px.png",
                Aspect = Aspect.AspectFill,
                Margin = new Thickness(0, 2, 0, 0)
            };
            gpsGrid.Children.Add(gpsIcon, 0, 0);

            var gpsStack = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            GpsZero = new Label
            {
                Text = "0 %",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 14
            };
            gpsStack.Children.Add(GpsZero);

            GpsBoxView = new StackLayout
            {
                Margin = new Thickness(0),
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            GpsBar = new BoxView
            {
                Margin = new Thickness(2, 5, 2, 2),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromRgba(180, 4, 4, 128)
            };
            GpsBoxView.Children.Add(GpsBar);
            gpsStack.Children.Add(GpsBoxView);

            GpsHundret = new Label
            {
                Text = "100 %",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 14
            };
            gpsStack.Children.Add(GpsHundret);

            gpsGrid.Children.Add(gpsStack, 1, 0);
            speedGrid.Children.Add(gpsGrid, 0, 3, 4, 5);

            speedFrame.Content = speedGrid;
            mainStack.Children.Add(speedFrame);

            // Timer 1 panel
            Timer1Frame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5, 5, 5, 1),
                Margin = new Thickness(5, 5, 5, 0),
                BackgroundColor = panelColor,
                HasShadow = false,
                CornerRadius = 10,
                OutlineColor = Color.Transparent
            };

            var timer1Stack = new StackLayout { Spacing = 0 };

            var timer1Caption = new Label
            {
                Text = "Timer 1",
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = 10,
                TextColor = Color.Black
            };
            timer1Stack.Children.Add(timer1Caption);

            Timer1Grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0
            };
            Timer1Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            Timer1Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3) });
            Timer1Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            Timer1Grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(31) });
            Timer1Grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });

            Timer1Time = new Label
            {
                Margin = new Thickness(0),
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };
            Timer1Grid.Children.Add(Timer1Time, 0, 0);

            Timer1TimeUnit = new Label
            {
                Text = "Seconds",
                Margin = new Thickness(0),
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 10,
                TextColor = Color.Black
            };
            Timer1Grid.Children.Add(Timer1TimeUnit, 0, 1);

            var timer1Divider = new BoxView
            {
                VerticalOptions = LayoutOptions.Fill,
                WidthRequest = 1,
                Color = Color.DarkGray
            };
            Timer1Grid.Children.Add(timer1Divider, 1, 2, 0, 2);

            Timer1Distance = new Label
            {
                Margin = new Thickness(0),
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };
            Timer1Grid.Children.Add(Timer1Distance, 2, 0);

            Timer1DistanceUnit = new Label
            {
                Margin = new Thickness(0),
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 10,
                TextColor = Color.Black
            };
            Timer1Grid.Children.Add(Timer1DistanceUnit, 2, 1);

            timer1Stack.Children.Add(Timer1Grid);

            var timer1Separator = new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 3,
                Color = Color.DarkGray,
                Margin = new Thickness(0, 2, 0, 0)
            };
            timer1Stack.Children.Add(timer1Separator);

            Timer1Type = new Label
            {
                Margin = new Thickness(0, 3, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                FontSize = 14
            };
            timer1Stack.Children.Add(Timer1Type);

            Timer1Frame.Content = timer1Stack;
            mainStack.Children.Add(Timer1Frame);

            // Timer 2 panel
            Timer2Frame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5, 5, 5, 1),
                Margin = new Thickness(5, 5, 5, 0),
                BackgroundColor = panelColor,
                HasShadow = false,
                CornerRadius = 10,
                OutlineColor = Color.Transparent
            };

            var timer2Stack = new StackLayout { Spacing = 0 };

            var timer2Caption = new Label
            {
                Text = "Timer 2",
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = 10,
                TextColor = Color.Black
            };
            timer2Stack.Children.Add(timer2Caption);

            Timer2Grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0
            };
            Timer2Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            Timer2Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3) });
            Timer2Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            Timer2Grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(31) });
            Timer2Grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });

            Timer2Time = new Label
            {
                Margin = new Thickness(0),
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };
            Timer2Grid.Children.Add(Timer2Time, 0, 0);

            Timer2TimeUnit = new Label
            {
                Text = "Seconds",
                Margin = new Thickness(0),
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 10,
                TextColor = Color.Black
            };
            Timer2Grid.Children.Add(Timer2TimeUnit, 0, 1);

            var timer2Divider = new BoxView
            {
                VerticalOptions = LayoutOptions.Fill,
                WidthRequest = 1,
                Color = Color.DarkGray
            };
            Timer2Grid.Children.Add(timer2Divider, 1, 2, 0, 2);

            Timer2Distance = new Label
            {
                Margin = new Thickness(0),
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };
            Timer2Grid.Children.Add(Timer2Distance, 2, 0);

            Timer2DistanceUnit = new Label
            {
                Margin = new Thickness(0),
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 10,
                TextColor = Color.Black
            };
            Timer2Grid.Children.Add(Timer2DistanceUnit, 2, 1);

            timer2Stack.Children.Add(Timer2Grid);

            var timer2Separator = new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 3,
                Color = Color.DarkGray,
                Margin = new Thickness(0, 2, 0, 0)
            };
            timer2Stack.Children.Add(timer2Separator);

            Timer2Type = new Label
            {
                Margin = new Thickness(0, 3, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                FontSize = 14
            };
            timer2Stack.Children.Add(Timer2Type);

            Timer2Frame.Content = timer2Stack;
            mainStack.Children.Add(Timer2Frame);

            // Buttons
            var buttonStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            resetButton = new Button
            {
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 14,
                Text = "Reset",
                BackgroundColor = panelColor,
                BorderRadius = 10,
                Margin = new Thickness(5, 0, 5, 0),
                WidthRequest = 140,
                HeightRequest = 45
            };
            resetButton.Clicked += OnReset;
            buttonStack.Children.Add(resetButton);

            saveButton = new Button
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = 14,
                Text = "Save Run",
                BackgroundColor = panelColor,
                BorderRadius = 10,
                Margin = new Thickness(5, 0, 5, 0),
                WidthRequest = 140,
                HeightRequest = 45,
                IsEnabled = false
            };
            saveButton.Clicked += OnSave;
            buttonStack.Children.Add(saveButton);

            mainStack.Children.Add(buttonStack);

            Advertisement = new AdMobView
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            mainStack.Children.Add(Advertisement);

            rootLayout.Children.Add(mainStack);
            Content = rootLayout;
        }
    }
}
