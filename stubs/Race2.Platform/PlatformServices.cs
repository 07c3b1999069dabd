// Stand-in for the Xamarin.Forms phone platform's services: main thread, timers, system resources and the stored Application.Properties; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Race2.Platform
{
    public class PlatformServices : IPlatformServices
    {
        private readonly MainLoop loop;

        public PlatformServices(MainLoop loop)
        {
            this.loop = loop;
        }

        public bool IsInvokeRequired => Environment.CurrentManagedThreadId != loop.ThreadId;

        /// <summary>
        /// Fixed at Android in this stub, so Device.RuntimePlatform checks always take the Android
        /// branch.
        /// </summary>
        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here, whereas a device reports the theme set in its system.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            loop.Post(s => action(), null);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Delay(interval).ContinueWith(t => loop.Post(s =>
            {
                if (callback())
                {
                    StartTimer(interval, callback);
                }
            }, null));
        }

        public Ticker CreateTicker()
        {
            return new LoopTicker(loop);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        /// <summary>
        /// Fixed sizes here, ignoring the element type and useOldSizes, whereas Android derives
        /// them from the device's font settings.
        /// </summary>
        public double GetNamedSize(NamedSize size, System.Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 12;
                case NamedSize.Medium:
                    return 16;
                case NamedSize.Large:
                    return 20;
                default:
                    return 14;
            }
        }

        /// <summary>
        /// Nothing is drawn, so no view has a native size.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(Size.Zero);
        }

        public Color GetNamedColor(string name)
        {
            // Always Default here, whereas the Android platform looks up its named system colours.
            return Color.Default;
        }

        public void QuitApplication()
        {
            loop.Quit();
        }

        /// <summary>
        /// These members throw in this stub, whereas the platform hashes, downloads, gives isolated
        /// storage and opens URIs.
        /// </summary>
        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        /// <summary>
        /// Animation frames, about 60 a second, on the main loop.
        /// </summary>
        private class LoopTicker : Ticker
        {
            private readonly MainLoop loop;
            private bool enabled;

            public LoopTicker(MainLoop loop)
            {
                this.loop = loop;
            }

            protected override void EnableTimer()
            {
                enabled = true;
                Tick();
            }

            protected override void DisableTimer()
            {
                enabled = false;
            }

            private void Tick()
            {
                Task.Delay(16).ContinueWith(t => loop.Post(s =>
                {
                    if (enabled)
                    {
                        SendSignals();
                        Tick();
                    }
                }, null));
            }
        }
    }

    public class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // An empty dictionary here, so the platform's system styles, such as
            // Device.Styles.BodyStyle, cannot be found.
            return new ResourceDictionary();
        }
    }

    /// <summary>
    /// Keeps Application.Properties in a file between starts, as the phone keeps them in the app's
    /// storage.
    /// </summary>
    public class PropertiesFile : IDeserializer
    {
        private readonly string path;

        public PropertiesFile(string path)
        {
            this.path = path;
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(path))
            {
                return Task.FromResult<IDictionary<string, object>>(null);
            }
            using (FileStream stream = File.OpenRead(path))
            {
                var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                return Task.FromResult((IDictionary<string, object>)serializer.ReadObject(stream));
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            using (FileStream stream = File.Create(path))
            {
                var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            }
            return Task.CompletedTask;
        }
    }
}
