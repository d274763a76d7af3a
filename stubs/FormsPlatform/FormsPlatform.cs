// Stand-in for the phone's Xamarin.Forms platform, without any renderer: the services that
// Xamarin.Forms asks of its platform. Work for the main thread runs at once on the calling thread.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsPlatform
{
    public static class Forms
    {
        public static void Init()
        {
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        }
    }

    class PlatformServices : IPlatformServices
    {
        // Android's sizes for Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption.
        static readonly double[] namedSizes = { 14, 10, 14, 17, 22, 16, 14, 24, 16, 12 };

        public bool IsInvokeRequired => false;

        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => action();

        public Ticker CreateTicker() => new TimerTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public Color GetNamedColor(string name) => Color.Default;

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => namedSizes[(int)size];

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>The phone's browser opens the address.</summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("Browser: " + uri);

        public void QuitApplication()
        {
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(state =>
            {
                if (!callback()) timer.Dispose();
            }, null, interval, interval);
        }
    }

    class TimerTicker : Ticker
    {
        Timer _timer;

        protected override void EnableTimer() => _timer = new Timer(state => SendSignals(), null, 16, 16);

        protected override void DisableTimer() => _timer?.Dispose();
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
