/*
 * Merges two location sources into one GeolocationChanged event raised on the main thread.
 * StartRequestingLocations keeps trying to start the Plugin.Geolocator listener until it listens,
 * subscribes to its PositionChanged, and starts a polling loop that asks for a position whenever
 * no event has been raised for more than 1100 ms. Every position goes through
 * InvokeGeolocationChangedEvent, which stamps lastUpdate, and the polling loop reads that stamp to
 * decide whether to poll. StopRequestingLocations stops the listener, cancels the loops and clears
 * running, which also ends a start that is still retrying.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Geolocator;
using Xamarin.Essentials;

namespace Race2
{
    public class LocationService
    {
        /// <summary>
        /// Used only by the Xamarin.Essentials request in StartPeriodicLocationRequests; the
        /// listener path sets its own DesiredAccuracy.
        /// </summary>
        private GeolocationAccuracy accuracy;
        public event EventHandler<GeolocationChangedEventArgs> GeolocationChanged;
        /// <summary>
        /// Each source is created when its loop starts and stays null until then, which is why Stop
        /// checks for null before cancelling.
        /// </summary>
        private CancellationTokenSource tokenSourceListening;
        private CancellationTokenSource tokenSourceManual;
        private CancellationToken tokenListening;
        private CancellationToken tokenManual;

        /// <summary>
        /// The retry loop in StartRequestingLocations checks this flag, so clearing it in Stop
        /// abandons a start that has not succeeded yet.
        /// </summary>
        private bool running = false;
        /// <summary>
        /// Starts at the Unix epoch, so the first fix with any later timestamp passes the
        /// newer-than check.
        /// </summary>
        private DateTimeOffset oldTimestamp = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
        /// <summary>
        /// Unix milliseconds of the last raised event, set at construction, so a polling loop
        /// started more than 1100 ms after construction polls at once.
        /// </summary>
        private long lastUpdate = DateTimeOffset.Now.ToUnixTimeMilliseconds();

        /// <summary>
        /// Values 1 to 5 map to Lowest through Best; any other value, such as 0 or 6, gives
        /// Default.
        /// </summary>
        public LocationService(int _geolocationAccuracy)
        {
            switch (_geolocationAccuracy)
            {
                case 1:
                    accuracy = GeolocationAccuracy.Lowest;
                    break;
                case 2:
                    accuracy = GeolocationAccuracy.Low;
                    break;
                case 3:
                    accuracy = GeolocationAccuracy.Medium;
                    break;
                case 4:
                    accuracy = GeolocationAccuracy.High;
                    break;
                case 5:
                    accuracy = GeolocationAccuracy.Best;
                    break;
                default:
                    accuracy = GeolocationAccuracy.Default;
                    break;
            }
        }

        /// <summary>
        /// The Task.Run is awaited, so this returns only once the listener is running or running
        /// has been cleared, and the handler is subscribed after that.
        /// </summary>
        public async Task StartRequestingLocations()
        {
            running = true;
            if (!CrossGeolocator.Current.IsListening)
            {
                await Task.Run(async () =>
                {
                    var Started = false;
                    CrossGeolocator.Current.DesiredAccuracy = 1;
                    // Starting the listener can throw or fail silently, so it retries every 500 ms
                    // until IsListening reports true or StopRequestingLocations ends the requests.
                    while (!Started && running)
                    {
                        try
                        {
                            // The listener is started with a 0.1 s minimum interval, a 0.1 minimum
                            // distance and heading included.
                            await CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromSeconds(0.1), 0.1, true, new Plugin.Geolocator.Abstractions.ListenerSettings
                            {
                                ActivityType = Plugin.Geolocator.Abstractions.ActivityType.Other,
                                AllowBackgroundUpdates = false,
                                DeferLocationUpdates = false,
                                DeferralDistanceMeters = 0.01,
                                DeferralTime = TimeSpan.FromSeconds(0.1),
                                ListenForSignificantChanges = false,
                                PauseLocationUpdatesAutomatically = false
                            });

                        }
                        catch (Exception)
                        {
                            // do nothing
                        }
                        // Success is read from IsListening rather than from the call not throwing,
                        // since an exception is swallowed above.
                        Started = CrossGeolocator.Current.IsListening;
                        if (Started)
                        {
                            // The polling loop starts only after the listener is up.
                            MonitorLocationUpdates();
                            break;
                        }
                        else
                        {
                            await Task.Delay(500);
                        }
                    }
                    return;
                });
            }
            // Removing before adding keeps exactly one subscription when this runs again, for
            // example through ResetLocationService, even if the listener was already listening.
            CrossGeolocator.Current.PositionChanged -= CrossGeolocatorPositionChanged;
            CrossGeolocator.Current.PositionChanged += CrossGeolocatorPositionChanged;
        }
        /// <summary>
        /// Loops every 500 ms plus the request time, up to the 1.1 s timeout. Exceptions are
        /// swallowed and location keeps its last value, so the timestamp check stops that old fix
        /// from being raised twice.
        /// </summary>
        private async Task StartPeriodicLocationRequests()
        {
            tokenSourceListening = new CancellationTokenSource();
            tokenListening = tokenSourceListening.Token;
            var request = new GeolocationRequest(accuracy, TimeSpan.FromSeconds(1.1));
            Location location = null;
            running = true;

            await Task.Run(async () =>
            {
                while (!tokenListening.IsCancellationRequested)
                {
                    try
                    {
                        location = await Geolocation.GetLocationAsync(request);
                    }
                    catch (FeatureNotSupportedException)
                    {
                    }
                    catch (FeatureNotEnabledException)
                    {
                    }
                    catch (PermissionException)
                    {
                    }
                    catch (Exception)
                    {
                    }

                    if (location != null && location.Timestamp > oldTimestamp)
                    {
                        InvokeGeolocationChangedEvent(new Position(location));
                        oldTimestamp = location.Timestamp;
                    }
                    await Task.Delay(500);
                }
                return;
            }, tokenListening);
        }

        /// <summary>
        /// Runs even if nothing was started; running is cleared only after the listener has
        /// stopped.
        /// </summary>
        public async Task StopRequestingLocations()
        {
            await CrossGeolocator.Current.StopListeningAsync();

            if (tokenSourceListening != null)
            {
                tokenSourceListening.Cancel();
            }

            if (tokenSourceManual != null)
            {
                tokenSourceManual.Cancel();
            }

            running = false;
        }

        /// <summary>
        /// Declared async void, so the caller gets no task and this returns before the restart
        /// finishes.
        /// </summary>
        public async void ResetLocationService()
        {
            await StopRequestingLocations();
            await StartRequestingLocations();
        }

        public bool IsRunning()
        {
            return running;
        }
        /// <summary>
        /// Started without awaiting; it runs until tokenManual is cancelled by Stop.
        /// </summary>
        private void MonitorLocationUpdates()
        {
            tokenSourceManual = new CancellationTokenSource();
            tokenManual = tokenSourceManual.Token;
            // The loop keeps its own token, so a later start that replaces tokenManual does not
            // keep this loop running after its stop.
            CancellationToken token = tokenManual;

            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // A poll happens only when no event has been raised in the last 1100 ms;
                        // with lastUpdate at 10 000 it polls at 11 200 but not at 11 000.
                        if (lastUpdate < DateTimeOffset.Now.ToUnixTimeMilliseconds() - 1100)
                        {
                            // A poll that times out after 0.5 s or fails is caught below and
                            // retried on the next pass.
                            var p = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(0.5));
                            InvokeGeolocationChangedEvent(new Position(p));
                        }
                    }
                    catch (Exception)
                    {
                        // do nothing
                    }
                    await Task.Delay(500);
                }
                return;
            }, token);
        }

        private void CrossGeolocatorPositionChanged(object sender, Plugin.Geolocator.Abstractions.PositionEventArgs e)
        {
            InvokeGeolocationChangedEvent(new Position(e.Position));
        }

        /// <summary>
        /// lastUpdate is stamped on the calling thread before dispatch, so the polling loop sees it
        /// at once, while handlers run on the main thread and may touch the UI.
        /// </summary>
        private void InvokeGeolocationChangedEvent(Position _location)
        {
            GeolocationChangedEventArgs args = new GeolocationChangedEventArgs();
            args.Geolocation = _location;
            lastUpdate = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            Device.BeginInvokeOnMainThread(() =>
            {
                GeolocationChanged?.Invoke(this, args);
            });
        }
    }

    /// <summary>
    /// Carries the position passed to GeolocationChanged handlers.
    /// </summary>
    public class GeolocationChangedEventArgs : EventArgs
    {
        public Position Geolocation { get; set; }
    }
}
