// Stand-in of the phone's Xamarin.Forms platform: what Forms.Init gives Xamarin.Forms on Android (platform services,
// device info, system resources), for this machine. Opened addresses (Device.OpenUri, which
// Essentials' Launcher calls) are handed to the text screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsPlatform
{
    /// <summary>
    /// Device.PlatformServices of an Android phone whose UI thread is the main loop.
    /// </summary>
    public sealed class PlatformServices : IPlatformServices
    {
        private readonly MainLoop loop;

        /// <summary>
        /// Receives every address the app opens.
        /// </summary>
        public event Action<Uri> UriOpened;

        public PlatformServices(MainLoop loop)
        {
            this.loop = loop;
        }

        public bool IsInvokeRequired => !loop.IsOnLoopThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(action);

        public Ticker CreateTicker() => new LoopTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        /// <summary>
        /// Android's sizes of the named font sizes.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default:
                    return typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType) ? 18 : 14;
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Medium:
                    return 18;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Title:
                    return 24;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// A rough size of the view's text at its font size (there is no native view to measure).
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            double fontSize = view is IFontElement font ? font.FontSize : 14;
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? (view as Picker)?.Title ?? "";
            double width = view is ListView || view is WebView ? widthConstraint : text.Length * fontSize * 0.6;
            double height = fontSize * 1.4;
            if (view is Button || view is Entry || view is Editor || view is Picker)
            {
                width += 32;
                height += 24;
            }
            else if (view is Switch || view is CheckBox)
            {
                width = 52;
                height = 32;
            }
            if (!double.IsInfinity(widthConstraint))
            {
                width = Math.Min(width, widthConstraint);
            }
            return new SizeRequest(new Size(width, height));
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on this platform");

        public void OpenUriAction(Uri uri) => UriOpened?.Invoke(uri);

        public void QuitApplication()
        {
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Post(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }
    }

    /// <summary>
    /// The animation clock: ticks every 16 ms on the main loop while animations run (the loop counts it as work).
    /// </summary>
    public sealed class LoopTicker : Ticker
    {
        private readonly MainLoop loop;
        private Timer timer;

        public LoopTicker(MainLoop loop)
        {
            this.loop = loop;
        }

        protected override void EnableTimer()
        {
            if (timer != null)
            {
                return;
            }
            loop.OperationStarted();
            timer = new Timer(_ => loop.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            if (timer == null)
            {
                return;
            }
            timer.Dispose();
            timer = null;
            loop.OperationCompleted();
        }
    }

    /// <summary>
    /// A phone screen of 360 x 640 at scale 3.
    /// </summary>
    public sealed class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    /// <summary>
    /// The platform's Device.Styles.
    /// </summary>
    public sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            foreach (var key in new[] { Device.Styles.BodyStyleKey, Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey,
                                        Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
            {
                resources[key] = new Style(typeof(Label));
            }
            return resources;
        }
    }
}
