// Stand-in for the phone's Xamarin.Forms platform services: the runtime platform (Android), the main
// thread, timers, named sizes, system resources and the storage of Application.Properties.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ME.Host
{
    sealed class PlatformServices : IPlatformServices
    {
        readonly MainLoop loop;

        public PlatformServices(MainLoop loop) => this.loop = loop;

        public bool IsInvokeRequired => !loop.IsMainThread;

        /// <summary>
        /// Always Light here, whereas the real platform follows the device's theme setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);

        public Ticker CreateTicker() => new LoopTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Title => 24,
            NamedSize.Header => 14,
            NamedSize.Subtitle => 16,
            NamedSize.Caption => 12,
            _ => 14
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        /// <summary>
        /// Throws here, whereas the real Android platform returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The app's properties are kept by PropertiesFile");

        /// <summary>
        /// Only prints the URI; the real Android platform opens it in another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("OPEN: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Post(__ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null), null, interval, interval);
        }

        /// <summary>
        /// Only prints; the real Android platform closes the app.
        /// </summary>
        public void QuitApplication() => Console.WriteLine("QUIT");

        /// <summary>
        /// Gives a fixed size, at most 100 wide and 40 high, instead of measuring the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(widthConstraint, 100), 40));
    }

    sealed class LoopTicker : Ticker
    {
        readonly MainLoop loop;
        Timer timer;

        public LoopTicker(MainLoop loop) => this.loop = loop;

        protected override void EnableTimer() =>
            timer = new Timer(_ => loop.Post(__ => SendSignals(), null), null, 16, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }

    sealed class PhoneInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties, kept in a JSON file between starts.</summary>
    sealed class PropertiesFile : IDeserializer
    {
        readonly string path;

        public PropertiesFile(string path) => this.path = path;

        public Task<IDictionary<string, object>> DeserializePropertiesAsync() =>
            Task.FromResult<IDictionary<string, object>>(File.Exists(path)
                // Dates stay the strings that the app stored.
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path),
                    new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })
                : new Dictionary<string, object>());

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(properties, Formatting.Indented));
            return Task.CompletedTask;
        }
    }
}
