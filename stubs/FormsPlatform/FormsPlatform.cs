// Stand-in for the phone's Xamarin.Forms platform, without any renderer: the services that
// Xamarin.Forms asks of its platform, and the phone's main thread, where the UI and the work posted
// to it run one at a time.
using System;
using System.Collections.Concurrent;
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
        static readonly MainThread mainThread = new MainThread();

        public static void Init()
        {
            Device.PlatformServices = new PlatformServices(mainThread);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        }
    }

    /// <summary>One thread that runs the work posted to it in order; async code started there continues there.</summary>
    class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _thread;

        public MainThread()
        {
            _thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var action in _queue.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));
    }

    class PlatformServices : IPlatformServices
    {
        // Android's sizes for Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption.
        static readonly double[] namedSizes = { 14, 10, 14, 17, 22, 16, 14, 24, 16, 12 };
        readonly MainThread _mainThread;

        public PlatformServices(MainThread mainThread)
        {
            _mainThread = mainThread;
        }

        public bool IsInvokeRequired => !_mainThread.IsCurrent;

        /// <summary>
        /// Always Unspecified here, while the Android platform reports the system's light or dark
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _mainThread.Post(state => action(), null);

        public Ticker CreateTicker() => new TimerTicker(this);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Every name gives Color.Default here; the Android platform maps some names to Android
        /// system colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => namedSizes[(int)size];

        /// <summary>
        /// An empty size for every view here, as there is no renderer; on Android the view's
        /// renderer measures it.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        /// <summary>
        /// The cancellation token is ignored here; the Android platform passes it on to its
        /// request.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri);

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage();

        /// <summary>The phone's browser opens the address.</summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("Browser: " + uri);

        public void QuitApplication()
        {
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(state => BeginInvokeOnMainThread(() =>
            {
                if (!callback()) timer.Dispose();
            }), null, interval, interval);
        }
    }

    class TimerTicker : Ticker
    {
        readonly PlatformServices _services;
        Timer _timer;

        public TimerTicker(PlatformServices services)
        {
            _services = services;
        }

        protected override void EnableTimer() => _timer = new Timer(state => _services.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer() => _timer?.Dispose();
    }

    /// <summary>The app's own storage, in the device folder.</summary>
    class IsolatedStorage : IIsolatedStorageFile
    {
        static string Full(string path) =>
            Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "isolated", path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult<DateTimeOffset>(File.GetLastWriteTimeUtc(Full(path)));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
