/*
 * Builds the settings page entirely in code. A background image fills an AbsoluteLayout, and a
 * vertical stack drawn over it holds rounded cards for two timers, unit, finish sound and backup,
 * with an info icon at the bottom. Static factory helpers give every card, row, divider and label
 * the same styling. The fields keep references to the labels and rows created here and stay null
 * until InitializeComponent has run.
 */
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Race2
{
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Alpha 227 of 255 (about 89% opaque) lets the background image show faintly through every
        /// card.
        /// </summary>
        private static readonly Color CardColor = Color.FromRgba(211, 211, 211, 227);

        private CachedImage BgImage;
        /// <summary>
        /// The timer 1 card's labels and rows: type, speed range, distance range, start, end and
        /// distance, each with its unit label.
        /// </summary>
        private Label Timer1TypeValue;
        private StackLayout Timer1SpeedRange;
        private Label Timer1RangeValue;
        private Label Timer1RangeUnit;
        private StackLayout Timer1DistanceRange;
        private Label Timer1DistanceRangeValue;
        private StackLayout Timer1SpeedStartLayout;
        private Label Timer1StartValue;
        private Label Timer1StartUnit;
        private StackLayout Timer1SpeedEndLayout;
        private Label Timer1EndValue;
        private Label Timer1EndUnit;
        private StackLayout Timer1DistanceLayout;
        private Label Timer1DistanceValue;
        private Label Timer1DistanceUnit;
        /// <summary>
        /// The switch sits in the timer 2 header row, and its Toggled event is wired to
        /// OnTimer2SwitchToggled.
        /// </summary>
        private Switch Timer2Button;
        private BoxView Timer2BoxView;
        private StackLayout Timer2TypeLayout;
        private Label Timer2TypeValue;
        private StackLayout Timer2SpeedRange;
        private Label Timer2RangeValue;
        private Label Timer2RangeUnit;
        private StackLayout Timer2DistanceRange;
        private Label Timer2DistanceRangeValue;
        private StackLayout Timer2SpeedStartLayout;
        private Label Timer2StartValue;
        private Label Timer2StartUnit;
        private StackLayout Timer2SpeedEndLayout;
        private Label Timer2EndValue;
        private Label Timer2EndUnit;
        private StackLayout Timer2DistanceLayout;
        private Label Timer2DistanceValue;
        private Label Timer2DistanceUnit;
        private Label UnitValue;
        private Switch SoundButton;
        private Label ExportLabel;
        private Label ImportLabel;
        private CachedImage InfoButton;

        /// <summary>
        /// The background image is added to the AbsoluteLayout before the stack, so the stack draws
        /// on top of it. Bounds (0,0,1,1) with AbsoluteLayoutFlags.All are proportional, so both
        /// children fill the whole page.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Settings";

            var rootLayout = new AbsoluteLayout();

            BgImage = new CachedImage
            {
                Source = "Highway1HDRatio_small.jpg",
                Aspect = Aspect.AspectFill
            };
            AbsoluteLayout.SetLayoutBounds(BgImage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(BgImage, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(BgImage);

            var mainLayout = new StackLayout { Spacing = 0 };
            AbsoluteLayout.SetLayoutBounds(mainLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainLayout, AbsoluteLayoutFlags.All);

            // Timer 1
            var timer1Content = new StackLayout { Spacing = 1 };
            timer1Content.Children.Add(CreateRow(CreateHeaderLabel("Timer 1")));
            timer1Content.Children.Add(CreateDivider());

            Timer1TypeValue = CreateValueLabel("Speed");
            timer1Content.Children.Add(CreateRow(CreateCaptionLabel("Type", false), Timer1TypeValue));

            Timer1RangeValue = CreateValueLabel(null);
            Timer1RangeUnit = CreateValueLabel(null);
            Timer1SpeedRange = CreateRow(CreateCaptionLabel("Range", false), Timer1RangeValue, Timer1RangeUnit);
            timer1Content.Children.Add(Timer1SpeedRange);

            Timer1DistanceRangeValue = CreateValueLabel(null);
            Timer1DistanceRange = CreateRow(CreateCaptionLabel("Distance", false), Timer1DistanceRangeValue);
            timer1Content.Children.Add(Timer1DistanceRange);

            Timer1StartValue = CreateNumberLabel(LayoutOptions.End);
            Timer1StartUnit = CreateValueLabel(null);
            Timer1SpeedStartLayout = CreateRow(CreateCaptionLabel("Start", true), Timer1StartValue, Timer1StartUnit);
            timer1Content.Children.Add(Timer1SpeedStartLayout);

            Timer1EndValue = CreateNumberLabel(LayoutOptions.End);
            Timer1EndUnit = CreateValueLabel(null);
            Timer1SpeedEndLayout = CreateRow(CreateCaptionLabel("End", true), Timer1EndValue, Timer1EndUnit);
            timer1Content.Children.Add(Timer1SpeedEndLayout);

            Timer1DistanceValue = CreateNumberLabel(LayoutOptions.EndAndExpand);
            Timer1DistanceUnit = CreateValueLabel(null);
            Timer1DistanceLayout = CreateRow(Timer1DistanceValue, Timer1DistanceUnit);
            timer1Content.Children.Add(Timer1DistanceLayout);

            mainLayout.Children.Add(CreateCard(timer1Content));

            // Timer 2
            var timer2Content = new StackLayout { Spacing = 1 };

            Timer2Button = new Switch { HorizontalOptions = LayoutOptions.End };
            Timer2Button.Toggled += OnTimer2SwitchToggled;
            timer2Content.Children.Add(CreateRow(CreateHeaderLabel("Timer 2"), Timer2Button));

            Timer2BoxView = CreateDivider();
            timer2Content.Children.Add(Timer2BoxView);

            Timer2TypeValue = CreateValueLabel("Speed");
            Timer2TypeLayout = CreateRow(CreateCaptionLabel("Type", false), Timer2TypeValue);
            timer2Content.Children.Add(Timer2TypeLayout);

            Timer2RangeValue = CreateValueLabel(null);
            Timer2RangeUnit = CreateValueLabel(null);
            Timer2SpeedRange = CreateRow(CreateCaptionLabel("Range", false), Timer2RangeValue, Timer2RangeUnit);
            timer2Content.Children.Add(Timer2SpeedRange);

            Timer2DistanceRangeValue = CreateValueLabel(null);
            Timer2DistanceRange = CreateRow(CreateCaptionLabel("Distance", false), Timer2DistanceRangeValue);
            timer2Content.Children.Add(Timer2DistanceRange);

            Timer2StartValue = CreateNumberLabel(LayoutOptions.End);
            Timer2StartUnit = CreateValueLabel(null);
            Timer2SpeedStartLayout = CreateRow(CreateCaptionLabel("Start", true), Timer2StartValue, Timer2StartUnit);
            timer2Content.Children.Add(Timer2SpeedStartLayout);

            Timer2EndValue = CreateNumberLabel(LayoutOptions.End);
            Timer2EndUnit = CreateValueLabel(null);
            Timer2SpeedEndLayout = CreateRow(CreateCaptionLabel("End", true), Timer2EndValue, Timer2EndUnit);
            timer2Content.Children.Add(Timer2SpeedEndLayout);

            Timer2DistanceValue = CreateNumberLabel(LayoutOptions.EndAndExpand);
            Timer2DistanceUnit = CreateValueLabel(null);
            Timer2DistanceLayout = CreateRow(Timer2DistanceValue, Timer2DistanceUnit);
            timer2Content.Children.Add(Timer2DistanceLayout);

            mainLayout.Children.Add(CreateCard(timer2Content));

            // Unit
            UnitValue = CreateValueLabel(null);
            mainLayout.Children.Add(CreateCard(CreateRow(CreateCaptionLabel("Unit", false), UnitValue)));

            // Finish sound
            SoundButton = new Switch { HorizontalOptions = LayoutOptions.End };
            SoundButton.Toggled += OnSoundSwitchToggled;
            mainLayout.Children.Add(CreateCard(CreateRow(CreateCaptionLabel("Enable finish sound", false), SoundButton)));

            // Backup
            ExportLabel = CreateValueLabel("Export");
            ExportLabel.HorizontalOptions = LayoutOptions.Center;
            ExportLabel.Margin = new Thickness(0, 0, 20, 0);
            ImportLabel = CreateValueLabel("Import");
            mainLayout.Children.Add(CreateCard(CreateRow(CreateCaptionLabel("Backup", false), ExportLabel, ImportLabel)));

            // Info
            InfoButton = new CachedImage
            {
                Source = "InfoIcon.png",
                Aspect = Aspect.AspectFill
            };
            var infoLayout = new StackLayout
            {
                WidthRequest = 30,
                HeightRequest = 30
            };
            infoLayout.Children.Add(InfoButton);
            var infoFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(4),
                Margin = new Thickness(5, 5, 5, 5),
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                Content = infoLayout
            };
            mainLayout.Children.Add(infoFrame);

            rootLayout.Children.Add(mainLayout);
            Content = rootLayout;
        }

        /// <summary>
        /// Wraps content in a padded, shadowless, rounded frame using the shared translucent card
        /// colour.
        /// </summary>
        private static Frame CreateCard(View content)
        {
            return new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10),
                Margin = new Thickness(5),
                BackgroundColor = CardColor,
                HasShadow = false,
                CornerRadius = 10,
                BorderColor = Color.Transparent,
                Content = content
            };
        }

        /// <summary>
        /// Adds children left to right in argument order. A caption built with StartAndExpand takes
        /// the spare width, which pushes the value labels to the right edge.
        /// </summary>
        private static StackLayout CreateRow(params View[] children)
        {
            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            foreach (var child in children)
            {
                row.Children.Add(child);
            }
            return row;
        }

        /// <summary>
        /// A one-unit-high dark grey line placed under a card header.
        /// </summary>
        private static BoxView CreateDivider()
        {
            return new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 1,
                Color = Color.DarkGray
            };
        }

        private static Label CreateHeaderLabel(string text)
        {
            return new Label
            {
                Text = text,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                HeightRequest = 30
            };
        }

        /// <summary>
        /// Pass true for the Start and End rows so the caption lines up with their vertically
        /// centred number labels.
        /// </summary>
        private static Label CreateCaptionLabel(string text, bool centerVertically)
        {
            var label = new Label
            {
                Text = text,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold
            };
            if (centerVertically)
            {
                label.VerticalTextAlignment = TextAlignment.Center;
            }
            return label;
        }

        /// <summary>
        /// Passing null gives an empty label whose text has to be set later.
        /// </summary>
        private static Label CreateValueLabel(string text)
        {
            return new Label
            {
                Text = text,
                TextColor = Color.DarkBlue,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.End,
                FontSize = 18
            };
        }

        /// <summary>
        /// The fixed width of 35 with right-aligned text keeps numbers lined up across rows. The
        /// distance rows have no caption, so they pass EndAndExpand to let the number take the
        /// spare width instead.
        /// </summary>
        private static Label CreateNumberLabel(LayoutOptions horizontalOptions)
        {
            return new Label
            {
                TextColor = Color.DarkBlue,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = horizontalOptions,
                FontSize = 18,
                WidthRequest = 35
            };
        }
    }
}
