// Part of the phone stand-in: the Xamarin.Forms platform services that a platform head
// (Forms.Init on Android or iOS) installs, here without renderers: the main thread is the
// MainLoop, timers and the animation ticker run on it, and the theme is the phone's setting.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    public class PlatformServices : IPlatformServices
    {
        private static readonly HttpClient _http = new HttpClient();
        private readonly MainLoop _loop;

        public PlatformServices(MainLoop loop, string runtimePlatform)
        {
            _loop = loop;
            RuntimePlatform = runtimePlatform;
        }

        public string RuntimePlatform { get; }

        // The phone's light or dark setting; the `theme` command changes it.
        public OSAppTheme RequestedTheme { get; set; } = OSAppTheme.Light;

        public bool IsInvokeRequired => !_loop.IsMainThread;

        public void BeginInvokeOnMainThread(Action action)
        {
            _loop.Post(action);
        }

        // The callback runs on the main thread after each interval for as long as it returns true.
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick()
            {
                if (callback())
                {
                    _loop.PostAfter(interval, Tick);
                }
            }
            _loop.PostAfter(interval, Tick);
        }

        public Ticker CreateTicker()
        {
            return new LoopTicker(_loop);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                var text = new StringBuilder();
                foreach (var b in hash)
                {
                    text.Append(b.ToString("x2"));
                }
                return text.ToString();
            }
        }

        // The platform's font sizes in points for the named sizes.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            var ios = RuntimePlatform == Device.iOS;
            switch (size)
            {
                case NamedSize.Default:
                    return ios ? 17 : 14;
                case NamedSize.Micro:
                    return ios ? 12 : 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return ios ? 17 : 18;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return ios ? 17 : 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return ios ? 17 : 96;
                case NamedSize.Subtitle:
                    return ios ? 22 : 16;
                case NamedSize.Title:
                    return ios ? 28 : 24;
                default:
                    throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await _http.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync();
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException("The phone stand-in has no isolated storage.");
        }

        public void OpenUriAction(Uri uri)
        {
            Console.WriteLine($"[phone] opens {uri}");
        }

        public void QuitApplication()
        {
            Console.WriteLine("[phone] the app quits");
        }

        // Nothing is drawn, so a view measures as nothing.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(Size.Zero);
        }
    }

    // Animation frames every 16 ms on the main thread while an animation runs.
    internal class LoopTicker : Ticker
    {
        private readonly MainLoop _loop;
        private int _run;

        public LoopTicker(MainLoop loop)
        {
            _loop = loop;
        }

        protected override void EnableTimer()
        {
            var run = ++_run;
            void Tick()
            {
                if (run == _run)
                {
                    SendSignals();
                    _loop.PostAfter(TimeSpan.FromMilliseconds(16), Tick);
                }
            }
            _loop.PostAfter(TimeSpan.FromMilliseconds(16), Tick);
        }

        protected override void DisableTimer()
        {
            _run++;
        }
    }

    // A phone screen of 1080 x 2340 pixels at 2.625 pixels a point.
    internal class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 2340);

        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);

        public override double ScalingFactor => 2.625;
    }

    // Application reads the platform's system resources (the Device.Styles keys); this phone
    // defines none of them.
    internal class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }
}
