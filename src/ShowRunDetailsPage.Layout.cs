/*
 * Builds the run details page in code: a full-screen background image behind a vertical stack of a
 * header panel, two identical timer panels, a trash-icon frame and an ad view. The fields are the
 * pieces other code fills or shows, and they stay null until InitializeComponent assigns them.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Race2
{
    public partial class ShowRunDetailsPage : ContentPage
    {
        private CachedImage BgImage;
        private Label NameValue;
        private Label DateTimeValue;
        private Label Timer1Headline;
        private Label StartSpeed1Value;
        private Label EndSpeed1Value;
        private Label SpeedUnit1Value;
        /// <summary>
        /// Timer1SpeedRange, Timer1DistanceRange, Timer1EndDistance and Timer1TopSpeed all start
        /// hidden.
        /// </summary>
        private StackLayout Timer1SpeedRange;
        private Label Distance1Value;
        private Label DistanceUnit1Value;
        private StackLayout Timer1DistanceRange;
        private Label Time1Value;
        private Label GpsQuality1Value;
        private Label Timer1EndDistanceValue;
        private Label Timer1EndDistanceUnit;
        private StackLayout Timer1EndDistance;
        private Label Timer1TopSpeedValue;
        private Label Timer1TopSpeedUnit;
        private StackLayout Timer1TopSpeed;
        private Frame Timer1;
        /// <summary>
        /// The Timer 2 fields mirror the Timer 1 fields one for one.
        /// </summary>
        private Label Timer2Headline;
        private Label StartSpeed2Value;
        private Label EndSpeed2Value;
        private Label SpeedUnit2Value;
        private StackLayout Timer2SpeedRange;
        private Label Distance2Value;
        private Label DistanceUnit2Value;
        private StackLayout Timer2DistanceRange;
        private Label Time2Value;
        private Label GpsQuality2Value;
        private Label Timer2EndDistanceValue;
        private Label Timer2EndDistanceUnit;
        private StackLayout Timer2EndDistance;
        private Label Timer2TopSpeedValue;
        private Label Timer2TopSpeedUnit;
        private StackLayout Timer2TopSpeed;
        private Frame Timer2;
        /// <summary>
        /// No tap handler is attached to DeleteButton here.
        /// </summary>
        private CachedImage DeleteButton;
        private AdMobView Advertisement;

        /// <summary>
        /// The image and the stack both use proportional bounds (0,0,1,1) to fill the
        /// AbsoluteLayout. The image is added first, so it is drawn behind the stack.
        /// </summary>
        private void InitializeComponent()
        {
            Color panelColor = Color.FromRgba(211, 211, 211, 227);

            Title = "Run Details";

            BgImage = new CachedImage
            {
                Source = ImageSource.FromFile("Highway1HDRatio_small.jpg"),
                Aspect = Aspect.AspectFill
            };
            AbsoluteLayout.SetLayoutBounds(BgImage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(BgImage, AbsoluteLayoutFlags.All);

            // Header with run name and date
            NameValue = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.DarkBlue,
                FontSize = 22,
                FontAttributes = FontAttributes.Bold
            };
            DateTimeValue = new Label
            {
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14
            };
            StackLayout headerStackLayout = new StackLayout
            {
                Children = { NameValue, DateTimeValue }
            };
            AbsoluteLayout.SetLayoutBounds(headerStackLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(headerStackLayout, AbsoluteLayoutFlags.All);
            Frame headerFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5),
                Margin = new Thickness(5, 10, 5, 10),
                BackgroundColor = panelColor,
                HasShadow = false,
                CornerRadius = 10f,
                OutlineColor = Color.Transparent,
                Content = headerStackLayout
            };

            // Timer 1
            Timer1Headline = new Label
            {
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 10,
                Text = "Timer 1"
            };

            StartSpeed1Value = new Label { TextColor = Color.Black, FontSize = 18 };
            Label lowHyphen1Value = new Label { Text = " - ", TextColor = Color.Black, FontSize = 18 };
            EndSpeed1Value = new Label { TextColor = Color.Black, FontSize = 18 };
            SpeedUnit1Value = new Label { TextColor = Color.Black, FontSize = 18 };
            Timer1SpeedRange = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false,
                Children = { StartSpeed1Value, lowHyphen1Value, EndSpeed1Value, SpeedUnit1Value }
            };

            Distance1Value = new Label { TextColor = Color.Black, FontSize = 18 };
            DistanceUnit1Value = new Label { TextColor = Color.Black, FontSize = 18 };
            Timer1DistanceRange = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false,
                Children = { Distance1Value, DistanceUnit1Value }
            };

            Time1Value = new Label
            {
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = 22,
                FontAttributes = FontAttributes.Bold
            };
            Label secondTimer1Value = new Label
            {
                Text = "s",
                TextColor = Color.Black,
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.End
            };
            StackLayout time1StackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Children = { Time1Value, secondTimer1Value }
            };

            BoxView boxView1 = new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 1,
                Color = Color.DarkGray
            };

            CachedImage gpsQualityIcon1 = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Start,
                Source = ImageSource.FromFile("GpsIcon300px.png"),
                Aspect = Aspect.AspectFill
            };
            GpsQuality1Value = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };
            Label percent1Label = new Label
            {
                Text = "%",
                TextColor = Color.Black,
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center
            };
            StackLayout gpsQuality1StackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children = { gpsQualityIcon1, GpsQuality1Value, percent1Label }
            };

            CachedImage distace1EndIcon = new CachedImage
            {
                HorizontalOptions = LayoutOptions.End,
                Source = ImageSource.FromFile("distance.png"),
                Aspect = Aspect.AspectFill
            };
            Timer1EndDistanceValue = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };
            Timer1EndDistanceUnit = new Label
            {
                TextColor = Color.Black,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };
            Timer1EndDistance = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsVisible = false,
                Children = { distace1EndIcon, Timer1EndDistanceValue, Timer1EndDistanceUnit }
            };

            CachedImage timer1TopSpeedIcon = new CachedImage
            {
                HorizontalOptions = LayoutOptions.End,
                Source = ImageSource.FromFile("BlitzerIcon.png"),
                Aspect = Aspect.AspectFill
            };
            Timer1TopSpeedValue = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };
            Timer1TopSpeedUnit = new Label
            {
                TextColor = Color.Black,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };
            Timer1TopSpeed = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsVisible = false,
                Children = { timer1TopSpeedIcon, Timer1TopSpeedValue, Timer1TopSpeedUnit }
            };

            StackLayout dataStackLayout = new StackLayout
            {
                Margin = new Thickness(0, 4, 0, 0),
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 25,
                Children = { gpsQuality1StackLayout, Timer1EndDistance, Timer1TopSpeed }
            };

            StackLayout timer1StackLayout = new StackLayout
            {
                Spacing = 1,
                Margin = new Thickness(0, 0, 0, 0),
                Children =
                {
                    Timer1Headline,
                    Timer1SpeedRange,
                    Timer1DistanceRange,
                    time1StackLayout,
                    boxView1,
                    dataStackLayout
                }
            };
            AbsoluteLayout.SetLayoutBounds(timer1StackLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(timer1StackLayout, AbsoluteLayoutFlags.All);

            Timer1 = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5),
                Margin = new Thickness(5, 0, 5, 10),
                BackgroundColor = panelColor,
                HasShadow = false,
                CornerRadius = 10f,
                OutlineColor = Color.Transparent,
                Content = timer1StackLayout
            };

            // Timer 2
            Timer2Headline = new Label
            {
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 10,
                Text = "Timer 2"
            };

            StartSpeed2Value = new Label { TextColor = Color.Black, FontSize = 18 };
            Label lowHyphen2Value = new Label { Text = " - ", TextColor = Color.Black, FontSize = 18 };
            EndSpeed2Value = new Label { TextColor = Color.Black, FontSize = 18 };
            SpeedUnit2Value = new Label { TextColor = Color.Black, FontSize = 18 };
            Timer2SpeedRange = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false,
                Children = { StartSpeed2Value, lowHyphen2Value, EndSpeed2Value, SpeedUnit2Value }
            };

            Distance2Value = new Label { TextColor = Color.Black, FontSize = 18 };
            DistanceUnit2Value = new Label { TextColor = Color.Black, FontSize = 18 };
            Timer2DistanceRange = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false,
                Children = { Distance2Value, DistanceUnit2Value }
            };

            Time2Value = new Label
            {
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = 22,
                FontAttributes = FontAttributes.Bold
            };
            Label secondTimer2Value = new Label
            {
                Text = "s",
                TextColor = Color.Black,
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.End
            };
            StackLayout time2StackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Children = { Time2Value, secondTimer2Value }
            };

            BoxView boxView2 = new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 1,
                Color = Color.DarkGray
            };

            CachedImage gpsQualityIcon2 = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Start,
                Source = ImageSource.FromFile("GpsIcon300px.png"),
                Aspect = Aspect.AspectFill
            };
            GpsQuality2Value = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };
            Label percent2Label = new Label
            {
                Text = "%",
                TextColor = Color.Black,
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center
            };
            StackLayout gpsQuality2StackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children = { gpsQualityIcon2, GpsQuality2Value, percent2Label }
            };

            CachedImage distace2EndIcon = new CachedImage
            {
                HorizontalOptions = LayoutOptions.End,
                Source = ImageSource.FromFile("distance.png"),
                Aspect = Aspect.AspectFill
            };
            Timer2EndDistanceValue = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };
            Timer2EndDistanceUnit = new Label
            {
                TextColor = Color.Black,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };
            Timer2EndDistance = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsVisible = false,
                Children = { distace2EndIcon, Timer2EndDistanceValue, Timer2EndDistanceUnit }
            };

            CachedImage timer2TopSpeedIcon = new CachedImage
            {
                HorizontalOptions = LayoutOptions.End,
                Source = ImageSource.FromFile("BlitzerIcon.png"),
                Aspect = Aspect.AspectFill
            };
            Timer2TopSpeedValue = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };
            Timer2TopSpeedUnit = new Label
            {
                TextColor = Color.Black,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };
            Timer2TopSpeed = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsVisible = false,
                Children = { timer2TopSpeedIcon, Timer2TopSpeedValue, Timer2TopSpeedUnit }
            };

            StackLayout data2StackLayout = new StackLayout
            {
                Margin = new Thickness(0, 4, 0, 0),
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 25,
                Children = { gpsQuality2StackLayout, Timer2EndDistance, Timer2TopSpeed }
            };

            StackLayout timer2StackLayout = new StackLayout
            {
                Spacing = 1,
                Children =
                {
                    Timer2Headline,
                    Timer2SpeedRange,
                    Timer2DistanceRange,
                    time2StackLayout,
                    boxView2,
                    data2StackLayout
                }
            };
            AbsoluteLayout.SetLayoutBounds(timer2StackLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(timer2StackLayout, AbsoluteLayoutFlags.All);

            Timer2 = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5),
                Margin = new Thickness(5, 0, 5, 10),
                BackgroundColor = panelColor,
                HasShadow = false,
                CornerRadius = 10f,
                OutlineColor = Color.Transparent,
                Content = timer2StackLayout
            };

            // Delete button
            DeleteButton = new CachedImage
            {
                Source = ImageSource.FromFile("trashcan.png"),
                Aspect = Aspect.AspectFill
            };
            StackLayout deleteStackLayout = new StackLayout
            {
                WidthRequest = 30,
                HeightRequest = 30,
                Children = { DeleteButton }
            };
            AbsoluteLayout.SetLayoutBounds(deleteStackLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(deleteStackLayout, AbsoluteLayoutFlags.All);
            Frame deleteFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(4),
                Margin = new Thickness(5, 5, 5, 5),
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                OutlineColor = Color.Black,
                Content = deleteStackLayout
            };

            Advertisement = new AdMobView
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            StackLayout mainStackLayout = new StackLayout
            {
                Children = { headerFrame, Timer1, Timer2, deleteFrame, Advertisement }
            };
            AbsoluteLayout.SetLayoutBounds(mainStackLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStackLayout, AbsoluteLayoutFlags.All);

            AbsoluteLayout absoluteLayout = new AbsoluteLayout();
            absoluteLayout.Children.Add(BgImage);
            absoluteLayout.Children.Add(mainStackLayout);

            Content = absoluteLayout;
        }
    }
}
