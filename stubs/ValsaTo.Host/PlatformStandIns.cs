// Stands in for the phone's Xamarin.Forms platform: the platform services that Forms.Init sets up
// on Android (timers, main thread, named sizes, ticker, screen info, system styles, the
// Application.Properties store and the isolated store used by UriImageSource).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ValsaTo.Host
{
    public sealed class HostPlatformServices : IPlatformServices
    {
        readonly UiLoop loop;
        readonly string dataDir;
        public Action<Uri> OpenUri;
        public Action Quit;

        public HostPlatformServices(UiLoop loop, string dataDir) { this.loop = loop; this.dataDir = dataDir; }

        public bool IsInvokeRequired => !loop.IsUiThread;
        /// <summary>
        /// The theme is fixed at Light, where Android's services read the system's night mode
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(action);

        public Ticker CreateTicker() => new HostTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
        }

        public Color GetNamedColor(string name) => Color.Default;

        // Android's sizes in sp.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 18;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 14;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default:
                    return typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType) ? 18 : 14;
            }
        }

        /// <summary>
        /// No native view is measured here, unlike Android's renderers. A Label's or Button's text
        /// is given 8 units per character plus 16, capped at widthConstraint (5 characters give
        /// 56), and every view is 40 high, so layouts that depend on measured sizes come out
        /// differently than on the phone.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? "";
            return new SizeRequest(new Size(Math.Min(widthConstraint, 8 * text.Length + 16), 40));
        }

        /// <summary>
        /// Only file URIs are opened. Any other URI yields a null stream instead of the HTTP
        /// download that Android's services perform.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            => Task.FromResult<Stream>(uri.IsFile ? File.OpenRead(uri.LocalPath) : null);

        public IIsolatedStorageFile GetUserStoreForApplication() => new DirStore(Path.Combine(dataDir, "isolated"));

        /// <summary>
        /// With OpenUri unset this does nothing, where Android starts an activity for the address.
        /// </summary>
        public void OpenUriAction(Uri uri) => OpenUri?.Invoke(uri);

        public void QuitApplication() => Quit?.Invoke();

        // Android's Handler.PostDelayed: one shot, re-armed while the callback returns true.
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Post(() =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else { loop.Timers.TryRemove(timer, out var __); timer.Dispose(); }
            }));
            loop.Timers[timer] = 0;
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>Animation ticker; SystemEnabled false makes every animation finish at once.</summary>
    public sealed class HostTicker : Ticker
    {
        readonly UiLoop loop;
        Timer timer;
        public HostTicker(UiLoop loop) { this.loop = loop; }
        public override bool SystemEnabled => false;
        protected override void EnableTimer() => timer = new Timer(_ => loop.Post(() => SendSignals()), null, 16, 16);
        protected override void DisableTimer() { timer?.Dispose(); timer = null; }
    }

    /// <summary>The phone of the Android stand-in's display (a 360x640 dp phone at density 3).</summary>
    public sealed class HostDeviceInfo : DeviceInfo
    {
        static Android.Util.DisplayMetrics Display => Android.App.Application.Context.Resources.DisplayMetrics;
        public override Size PixelScreenSize => new Size(Display.WidthPixels, Display.HeightPixels);
        public override Size ScaledScreenSize => new Size(Display.WidthPixels / Display.Density, Display.HeightPixels / Display.Density);
        public override double ScalingFactor => Display.Density;
    }

    /// <summary>The Device.Styles label styles, with Android's text sizes.</summary>
    public sealed class HostSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var d = new ResourceDictionary();
            d[Device.Styles.TitleStyleKey] = LabelStyle(24);
            d[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            d[Device.Styles.BodyStyleKey] = LabelStyle(14);
            d[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            d[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            d[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return d;
        }

        static Style LabelStyle(double size) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
    }

    /// <summary>Application.Properties kept as Android keeps them: a binary DataContract file "PropertyStore.forms".</summary>
    public sealed class HostDeserializer : IDeserializer
    {
        readonly string file;
        public HostDeserializer(string dataDir) { file = Path.Combine(dataDir, "PropertyStore.forms"); }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> result = null;
            if (File.Exists(file))
            {
                using (var stream = File.OpenRead(file))
                using (var reader = XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max))
                    result = (IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(reader);
            }
            return Task.FromResult(result ?? new Dictionary<string, object>());
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var stream = File.Create(file))
            using (var writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
                new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(writer, new Dictionary<string, object>(properties));
            return Task.CompletedTask;
        }
    }

    /// <summary>The isolated store as a plain folder.</summary>
    public sealed class DirStore : IIsolatedStorageFile
    {
        readonly string root;
        public DirStore(string root) { this.root = root; }
        string P(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(P(path)));
            return Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
        }
    }
}
