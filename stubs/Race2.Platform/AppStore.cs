// Stand-in for the app store: prints each request and opens nothing.
using System;
using System.Collections.Generic;

namespace Race2.Platform
{
    public class AppStore : IAppStoreService
    {
        public List<string> Requests { get; } = new List<string>();

        public void OpenCurrentAppInStoreAndroid()
        {
            Request("open the app in the store (Android)");
        }

        public void RequestAppRatingIOS()
        {
            Request("request an app rating (iOS)");
        }

        private void Request(string request)
        {
            Requests.Add(request);
            Console.WriteLine("App store: " + request);
        }
    }
}
