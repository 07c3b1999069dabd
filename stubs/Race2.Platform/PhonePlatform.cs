// Stand-in for the Xamarin.Forms phone platform: sets up Xamarin.Forms and gives the pages shown the lifecycle a phone gives them.
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Race2.Platform
{
    public class PhonePlatform
    {
        /// <summary>
        /// Raised with each page as it is shown.
        /// </summary>
        public event Action<Page> Shown;

        /// <summary>
        /// Sets up Xamarin.Forms to run on the loop, with Application.Properties kept in the data
        /// folder.
        /// </summary>
        public PhonePlatform(string dataFolder, MainLoop loop)
        {
            Directory.CreateDirectory(dataFolder);
            Device.PlatformServices = new PlatformServices(loop);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile(Path.Combine(dataFolder, "PropertyStore.forms")));
        }

        /// <summary>
        /// Shows a page: it and the page it holds become platform-enabled and appear. A flyout's
        /// new Detail and a navigation page's pushed or popped-to page are shown in turn.
        /// </summary>
        public void Show(Page page)
        {
            page.IsPlatformEnabled = true;
            if (page is FlyoutPage flyoutPage)
            {
                flyoutPage.Flyout.IsPlatformEnabled = true;
                flyoutPage.PropertyChanging += OnFlyoutPropertyChanging;
                flyoutPage.PropertyChanged += OnFlyoutPropertyChanged;
                page.SendAppearing();
                Show(flyoutPage.Detail);
                return;
            }
            if (page is NavigationPage navigationPage)
            {
                navigationPage.Pushed += OnPushed;
                navigationPage.Popped += OnPopped;
                page = navigationPage.CurrentPage;
                page.IsPlatformEnabled = true;
                navigationPage.SendAppearing();
            }
            else
            {
                page.SendAppearing();
            }
            Shown?.Invoke(page);
        }

        private void Hide(Page page)
        {
            if (page is NavigationPage navigationPage)
            {
                navigationPage.Pushed -= OnPushed;
                navigationPage.Popped -= OnPopped;
            }
            page.SendDisappearing();
        }

        private void OnFlyoutPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            var flyoutPage = (FlyoutPage)sender;
            if (e.PropertyName == nameof(FlyoutPage.Detail) && flyoutPage.Detail != null)
            {
                Hide(flyoutPage.Detail);
            }
        }

        private void OnFlyoutPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FlyoutPage.Detail))
            {
                Show(((FlyoutPage)sender).Detail);
            }
        }

        private void OnPushed(object sender, NavigationEventArgs e)
        {
            var stack = ((NavigationPage)sender).Navigation.NavigationStack;
            stack[stack.Count - 2].SendDisappearing();
            e.Page.IsPlatformEnabled = true;
            e.Page.SendAppearing();
            Shown?.Invoke(e.Page);
        }

        private void OnPopped(object sender, NavigationEventArgs e)
        {
            e.Page.SendDisappearing();
            Page page = ((NavigationPage)sender).CurrentPage;
            page.IsPlatformEnabled = true;
            page.SendAppearing();
            Shown?.Invoke(page);
        }
    }
}
