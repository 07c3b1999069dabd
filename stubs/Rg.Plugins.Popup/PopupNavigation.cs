// Stand-in for Rg.Plugins.Popup: popup pages shown one above the other on a single popup stack.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        private static readonly List<PopupPage> popupStack = new List<PopupPage>();

        public static IReadOnlyList<PopupPage> PopupStack => popupStack;

        /// <summary>
        /// Raised for each popup as it is shown.
        /// </summary>
        public static event Action<PopupPage> Shown;

        public static Task PushAsync(PopupPage page)
        {
            popupStack.Add(page);
            page.IsPlatformEnabled = true;
            page.SendAppearing();
            Shown?.Invoke(page);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes the top popup; with none shown there is nothing to remove.
        /// </summary>
        public static Task PopAsync()
        {
            if (popupStack.Count > 0)
            {
                PopupPage page = popupStack[popupStack.Count - 1];
                popupStack.RemoveAt(popupStack.Count - 1);
                page.SendDisappearing();
            }
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            return PopupNavigation.PushAsync(page);
        }

        public static Task PopPopupAsync(this INavigation navigation, bool animate = true)
        {
            return PopupNavigation.PopAsync();
        }
    }
}
