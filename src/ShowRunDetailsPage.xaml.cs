/*
 * Shows the details of the run held in App.LastRun. The constructor fills every label once from
 * that run, and the two timers go through identical blocks that pick a speed-range or
 * distance-range layout and convert units. Tapping the name opens a rename popup, and its
 * "NameUpdate" message refreshes the name while the page is shown. Tapping delete removes the run
 * from the database and swaps the detail page for the runs list. App.LastRun must be set before
 * this page is constructed.
 */
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Race2
{
	public partial class ShowRunDetailsPage : ContentPage
	{
		public ShowRunDetailsPage ()
		{
			InitializeComponent ();
			App.Highlight = 2;
			if (Device.RuntimePlatform == "iOS")
			{
				Advertisement.AdUnitId = "ca-app-pub-0000000000000000/IOS_AD_UNIT_ID";
			}
			else if (Device.RuntimePlatform == "Android")
			{
				Advertisement.AdUnitId = "ca-app-pub-0000000000000000/ANDROID_AD_UNIT_ID";
			}
			// Formats with the current UI culture's date-time format info, so the display follows
			// the device language.
			DateTimeValue.Text = App.LastRun.RaceUtcDateTime.ToLocalTime().ToString(CultureInfo.CurrentUICulture.DateTimeFormat);
			NameValue.Text = App.LastRun.Name;

			// A time under 0.05 would round to 0.0 at one decimal, so the whole timer section is
			// hidden instead.
			if (App.LastRun.Time1 < 0.05)
			{
				Timer1.IsVisible = false;
			}
			else
			{
				Timer1.IsVisible = true;
			}

			// Speed timers show a start-to-end speed range and the distance covered; any other
			// type shows a distance label and the top speed.
			if(App.LastRun.Type1 == Type.Speed)
			{
				Timer1SpeedRange.IsVisible = true;
				Timer1DistanceRange.IsVisible = false;
				Timer1EndDistance.IsVisible = true;
				Timer1TopSpeed.IsVisible = false;
				StartSpeed1Value.Text = App.LastRun.StartSpeed1.ToString();
				EndSpeed1Value.Text = App.LastRun.EndSpeed1.ToString();
				if (App.LastRun.Unit == Unit.kmh)
				{
					Timer1EndDistanceValue.Text = App.LastRun.EndDistance1.ToString();
					SpeedUnit1Value.Text = "km/h";
					Timer1EndDistanceUnit.Text = "m";
				}
				else
				{
					// Stored distances are metres; for mph runs they are shown in feet, e.g. 100
					// becomes 328.084, rounded to 328.
					Timer1EndDistanceValue.Text = Math.Round(App.LastRun.EndDistance1 * 3.28084, 0).ToString();
					SpeedUnit1Value.Text = "mph";
					Timer1EndDistanceUnit.Text = "ft";
				}
			}
			else
			{
				Timer1SpeedRange.IsVisible = false;
				Timer1DistanceRange.IsVisible = true;
				Timer1EndDistance.IsVisible = false;
				Timer1TopSpeed.IsVisible = true;

				// Exact matches on these stored distances get fixed labels; any other value falls
				// to default and is shown as a decimal in the run's unit.
				switch (App.LastRun.EndDistance1)
				{
					case 18:
						Distance1Value.Text = "60";
						DistanceUnit1Value.Text = "ft";
						break;
					case 201:
						Distance1Value.Text = "1/8";
						DistanceUnit1Value.Text = "mi";
						break;
					case 402:
						Distance1Value.Text = "1/4";
						DistanceUnit1Value.Text = "mi";
						break;
					case 805:
						Distance1Value.Text = "1/2";
						DistanceUnit1Value.Text = "mi";
						break;
					case 1609:
						Distance1Value.Text = "1";
						DistanceUnit1Value.Text = "mi";
						break;
					default:
						if (App.LastRun.Unit == Unit.kmh)
						{
							Distance1Value.Text = (Math.Round((App.LastRun.EndDistance1 / 1000), 1)).ToString(CultureInfo.InvariantCulture);
							DistanceUnit1Value.Text = "km";
						}
						else
						{
							// Non-metric distances are converted to miles at one decimal, e.g.
							// 2500 / 1609.34 ≈ 1.553, shown as "1.6".
							Distance1Value.Text = (Math.Round((App.LastRun.EndDistance1 / 1609.34), 1)).ToString(CultureInfo.InvariantCulture);
							DistanceUnit1Value.Text = "mi";
						}
						break;
				}
				Timer1TopSpeedValue.Text = Math.Round(App.LastRun.EndSpeed1).ToString();
				if (App.LastRun.Unit == Unit.kmh)
				{
					Timer1TopSpeedUnit.Text = "km/h";
				}
				else
				{
					Timer1TopSpeedUnit.Text = "mph";
				}
			}

			Time1Value.Text = Math.Round(App.LastRun.Time1, 1).ToString();
			// Turns the GPS accuracy into a quality score where lower accuracy values score
			// higher: 5 gives 100, 10 gives 90, and 60 gives -10, clamped to 0 below.
			int res = ((int)Math.Floor((10.0 - ((App.LastRun.GpsAccurancy1 / 5.0) - 1.0)) * 10));
			if (res > 100)
			{
				GpsQuality1Value.Text = "100";
			}
			else if (res < 0)
			{
				GpsQuality1Value.Text = "0";
			}
			else
			{
				GpsQuality1Value.Text = res.ToString();
			}



			// Second timer repeats the first timer's logic field for field; a change to one block
			// should be mirrored in the other.
			if (App.LastRun.Time2 < 0.05)
			{
				Timer2.IsVisible = false;
			}
			else
			{
				Timer2.IsVisible = true;
			}

			if (App.LastRun.Type2 == Type.Speed)
			{
				Timer2SpeedRange.IsVisible = true;
				Timer2DistanceRange.IsVisible = false;
				Timer2EndDistance.IsVisible = true;
				Timer2TopSpeed.IsVisible = false;
				StartSpeed2Value.Text = App.LastRun.StartSpeed2.ToString();
				EndSpeed2Value.Text = App.LastRun.EndSpeed2.ToString();
				if (App.LastRun.Unit == Unit.kmh)
				{
					Timer2EndDistanceValue.Text = App.LastRun.EndDistance2.ToString();
					SpeedUnit2Value.Text = "km/h";
					Timer2EndDistanceUnit.Text = "m";
				}
				else
				{
					Timer2EndDistanceValue.Text = Math.Round(App.LastRun.EndDistance2 * 3.28084, 0).ToString();
					SpeedUnit2Value.Text = "mph";
					Timer2EndDistanceUnit.Text = "ft";
				}
			}
			else
			{
				Timer2SpeedRange.IsVisible = false;
				Timer2DistanceRange.IsVisible = true;
				Timer2EndDistance.IsVisible = false;
				Timer2TopSpeed.IsVisible = true;



				switch (App.LastRun.EndDistance2)
				{
					case 18:
						Distance2Value.Text = "60";
						DistanceUnit2Value.Text = "ft";
						break;
					case 201:
						Distance2Value.Text = "1/8";
						DistanceUnit2Value.Text = "mi";
						break;
					case 402:
						Distance2Value.Text = "1/4";
						DistanceUnit2Value.Text = "mi";
						break;
					case 805:
						Distance2Value.Text = "1/2";
						DistanceUnit2Value.Text = "mi";
						break;
					case 1609:
						Distance2Value.Text = "1";
						DistanceUnit2Value.Text = "mi";
						break;
					default:
						if (App.LastRun.Unit == Unit.kmh)
						{
							Distance2Value.Text = (Math.Round((App.LastRun.EndDistance2 / 1000), 1)).ToString(CultureInfo.InvariantCulture);
							DistanceUnit2Value.Text = "km";
						}
						else
						{
							Distance2Value.Text = (Math.Round((App.LastRun.EndDistance2 / 1609.34), 1)).ToString(CultureInfo.InvariantCulture);
							DistanceUnit2Value.Text = "mi";
						}
						break;
				}
				Timer2TopSpeedValue.Text = Math.Round(App.LastRun.EndSpeed2).ToString();
				if (App.LastRun.Unit == Unit.kmh)
				{
					Timer2TopSpeedUnit.Text = "km/h";
				}
				else
				{
					Timer2TopSpeedUnit.Text = "mph";
				}
			}

			Time2Value.Text = Math.Round(App.LastRun.Time2, 1).ToString();
			res = ((int)Math.Floor((10.0 - ((App.LastRun.GpsAccurancy2 / 5.0) - 1.0)) * 10));
			if (res > 100)
			{
				GpsQuality2Value.Text = "100";
			}
			else if (res < 0)
			{
				GpsQuality2Value.Text = "0";
			}
			else
			{
				GpsQuality2Value.Text = res.ToString();
			}

			// One recognizer serves both views; TapRecognized tells them apart by comparing the
			// sender.
			var tapRecognizer = new TapGestureRecognizer();
			tapRecognizer.Tapped += TapRecognized;
			NameValue.GestureRecognizers.Add(tapRecognizer);
			DeleteButton.GestureRecognizers.Add(tapRecognizer);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Subscribes on each appearance and unsubscribes on disappearing, so only one handler
			// is registered at a time and no update reaches a page that is off screen.
			MessagingCenter.Subscribe<EnterRunNamePopupPage>(this, "NameUpdate", (sender) =>
			{
				NameValue.Text = App.LastRun.Name;
			});
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			MessagingCenter.Unsubscribe<EnterRunNamePopupPage>(this, "NameUpdate");
		}

		async void TapRecognized(object s, EventArgs e)
		{
			var UiObject = (View)s;
			if (UiObject == DeleteButton)
			{
				bool answer = await DisplayAlert("Delete", "Do you really want to delete this run?", "Yes", "No");
				if (answer)
				{
					// After deletion App.LastRun still holds the removed run, so the detail is
					// replaced with a fresh runs list rather than staying on this page.
					App.database.DeleteItem<Run>(App.LastRun.ID);
					App.main.Detail = new NavigationPage(new ShowRunsPage())
					{
						BarBackgroundColor = Color.LightGray,
						BarTextColor = Color.Black
					};
					// Sets IsPresented false so the new detail page is shown with the menu closed.
					App.main.IsPresented = false;
				}
			}
			if (UiObject == NameValue) 
			{
				await Navigation.PushPopupAsync(new EnterRunNamePopupPage());
			}
		}

		protected override bool OnBackButtonPressed()
		{
			// Pops without animation and returns true, which tells the platform the back press is
			// handled and skips its default handling.
			Navigation.PopAsync(false);
			return true;
		}
	}
}
