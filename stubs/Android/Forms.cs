// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init installs a headless Forms platform; FormsAppCompatActivity hosts the app on the text screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Stubs;
using Xamarin.Forms.Internals;
using AActivity = global::Android.App.Activity;
using AContext = global::Android.Content.Context;
using AView = global::Android.Views.View;
using Bundle = global::Android.OS.Bundle;

namespace Xamarin.Forms.Platform.Android
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }
        public static AContext Context { get; private set; }

        public static void Init(AContext activity, Bundle bundle)
        {
            Context = activity;
            LoadReferences(activity.GetType().Assembly, new HashSet<string>());
            if (IsInitialized) return;
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            TextScreen.Current.Attach();
            IsInitialized = true;
        }

        /// <summary>The app's assemblies are loaded up front, as the phone's runtime does, so GetAssemblies sees them.</summary>
        static void LoadReferences(Assembly assembly, HashSet<string> seen)
        {
            foreach (var name in assembly.GetReferencedAssemblies())
            {
                if (!seen.Add(name.Name) || name.Name.StartsWith("System") || name.Name.StartsWith("Microsoft") || name.Name == "netstandard" || name.Name == "mscorlib")
                    continue;
                try { LoadReferences(Assembly.Load(name), seen); }
                catch (Exception) { }
            }
        }
    }

    public class FormsAppCompatActivity : AActivity
    {
        Application _application;
        bool _started, _paused;

        protected override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            TextScreen.Current.Show(this);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_started) return;
            _started = true;
            _application?.SendStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!_paused) return;
            _paused = false;
            _application?.SendResume();
        }

        protected override void OnPause()
        {
            _paused = true;
            _application?.SendSleep();
            base.OnPause();
        }

        /// <summary>The hardware back key: the top modal page, else the main page; unhandled at the root, the activity closes.</summary>
        public override void OnBackPressed()
        {
            var main = _application?.MainPage;
            var modal = main?.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed()) main.Navigation.PopModalAsync();
                return;
            }
            if (main == null || !main.SendBackButtonPressed())
                base.OnBackPressed();
        }
    }

    public interface IVisualElementRenderer
    {
        AView View { get; }
    }

    public static class Platform
    {
        public static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        /// <summary>The native view drawing an element; headless elements have none.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element) => (IVisualElementRenderer)element?.GetValue(RendererProperty);

        public static void SetRenderer(VisualElement element, IVisualElementRenderer renderer) => element.SetValue(RendererProperty, renderer);
    }

    sealed class HeadlessPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !UiLoop.IsOnLoop;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => DeviceFile.Get("theme", "Light") == "Dark" ? OSAppTheme.Dark : OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => UiLoop.Post(action);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => UiLoop.StartTimer(interval, callback);
        public Ticker CreateTicker() => new LoopTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>Android's default text sizes in sp.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await TextScreen.Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage(Path.Combine(DeviceFile.DataFolder, "isolated"));

        /// <summary>
        /// This only logs the link; Xamarin.Forms on Android starts an activity to view it.
        /// </summary>
        public void OpenUriAction(Uri uri) => DeviceFile.Log("open: " + uri);

        public void QuitApplication() => UiLoop.Post(() => TextScreen.Current.Activity?.Finish());

        /// <summary>No native views: a rough text measure so layouts get a size.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? "";
            var font = (view as Label)?.FontSize ?? 14;
            return new SizeRequest(new Size(Math.Min(widthConstraint, text.Length * font * 0.55), font * 1.3));
        }
    }

    sealed class LoopTicker : Ticker
    {
        bool _on, _running;

        protected override void EnableTimer()
        {
            _on = true;
            if (_running) return;
            _running = true;
            UiLoop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (_on) SendSignals(-1);
                return _running = _on;
            });
        }

        protected override void DisableTimer() => _on = false;
    }

    /// <summary>A 1080x2340 phone at 420 dpi, upright.</summary>
    sealed class PhoneInfo : DeviceInfo
    {
        public PhoneInfo() => CurrentOrientation = DeviceOrientation.Portrait;
        /// <summary>
        /// The size is fixed, while a real DeviceInfo reports the device's display. Scaled, it is
        /// 1080/2.625 ≈ 411 by 2340/2.625 ≈ 891.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 2340);
        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 2340 / ScalingFactor);
        public override double ScalingFactor => 2.625;
    }

    public sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            void Add(string key, NamedSize size)
            {
                var style = new Style(typeof(Label));
                style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) });
                resources[key] = style;
            }
            Add(Device.Styles.TitleStyleKey, NamedSize.Large);
            Add(Device.Styles.SubtitleStyleKey, NamedSize.Medium);
            Add(Device.Styles.BodyStyleKey, NamedSize.Default);
            Add(Device.Styles.CaptionStyleKey, NamedSize.Micro);
            Add(Device.Styles.ListItemTextStyleKey, NamedSize.Default);
            Add(Device.Styles.ListItemDetailTextStyleKey, NamedSize.Small);
            return resources;
        }
    }

    /// <summary>The app's isolated storage: a folder under the app-data folder.</summary>
    sealed class IsolatedStorage : IIsolatedStorageFile
    {
        readonly string _root;
        public IsolatedStorage(string root) { _root = root; Directory.CreateDirectory(root); }
        string Full(string path) => Path.Combine(_root, path);

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
