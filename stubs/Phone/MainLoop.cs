// Stand-in of the phone: the main thread of an Android app (a looper with its
// SynchronizationContext) and the Xamarin.Forms platform services an Android head provides.
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone;

/// <summary>
/// One thread that runs everything posted to it, in order, as the UI thread of a phone.
/// </summary>
public sealed class MainLoop : SynchronizationContext
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread;

    public MainLoop()
    {
        _thread = new Thread(Run) { IsBackground = true, Name = "main" };
        _thread.Start();
    }

    public bool IsMainThread => Thread.CurrentThread == _thread;

    public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));

    public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

    public void Invoke(Action action) => Invoke(() => { action(); return 0; });

    /// <summary>
    /// Runs the function on the main thread and waits for it.
    /// </summary>
    public T Invoke<T>(Func<T> function)
    {
        if (IsMainThread)
        {
            return function();
        }

        var done = new TaskCompletionSource<T>();
        _queue.Add(() =>
        {
            try { done.SetResult(function()); }
            catch (Exception e) { done.SetException(e); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    private void Run()
    {
        SetSynchronizationContext(this);
        foreach (var action in _queue.GetConsumingEnumerable())
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // An Android app would crash here; the stand-in reports it and goes on.
                Console.WriteLine("!! unhandled " + e);
            }
        }
    }
}

public sealed class PlatformServices : IPlatformServices
{
    private readonly MainLoop _loop;
    private readonly string _folder;
    private readonly Func<OSAppTheme> _theme;
    private readonly Action<Uri> _openUri;
    private readonly HashSet<Timer> _timers = new();

    public PlatformServices(MainLoop loop, string folder, Func<OSAppTheme> theme, Action<Uri> openUri)
    {
        _loop = loop;
        _folder = folder;
        _theme = theme;
        _openUri = openUri;
    }

    public bool IsInvokeRequired => !_loop.IsMainThread;
    public OSAppTheme RequestedTheme => _theme();
    public string RuntimePlatform => Device.Android;

    public void BeginInvokeOnMainThread(Action action) => _loop.Post(_ => action(), null);

    public Ticker CreateTicker() => new PhoneTicker(_loop);

    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

    public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

    public string GetMD5Hash(string input) => GetHash(input);

    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small or NamedSize.Caption => 12,
        NamedSize.Medium or NamedSize.Subtitle => 16,
        NamedSize.Large or NamedSize.Title => 22,
        NamedSize.Header => 24,
        _ => 14
    };

    public Color GetNamedColor(string name) => Color.Default;

    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

    public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage(_folder);

    public void OpenUriAction(Uri uri) => _openUri(uri);

    /// <summary>
    /// Calls back on the main thread after each interval for as long as the callback returns true.
    /// </summary>
    public void StartTimer(TimeSpan interval, Func<bool> callback)
    {
        Timer timer = null;
        timer = new Timer(_ => _loop.Post(_ =>
        {
            if (callback())
            {
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }
            else
            {
                lock (_timers) _timers.Remove(timer);
                timer.Dispose();
            }
        }, null));
        lock (_timers) _timers.Add(timer);
        timer.Change(interval, Timeout.InfiniteTimeSpan);
    }

    public void QuitApplication() => Environment.Exit(0);

    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new(new Size(100, 40));
}

/// <summary>
/// The app's own storage (Forms keeps its image cache there), a folder of the device.
/// </summary>
public sealed class AppStorage : IIsolatedStorageFile
{
    private readonly string _root;

    public AppStorage(string root) => _root = root;

    private string Full(string path) => Path.Combine(_root, path);

    public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
    public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
    public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
    public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));
    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
}

/// <summary>
/// Drives Forms animations from the main thread, about sixty times a second.
/// </summary>
public sealed class PhoneTicker : Ticker
{
    private readonly MainLoop _loop;
    private Timer _timer;

    public PhoneTicker(MainLoop loop) => _loop = loop;

    protected override void EnableTimer() => _timer = new Timer(_ => _loop.Post(_ => SendSignals(), null), null, 0, 16);

    protected override void DisableTimer()
    {
        _timer?.Dispose();
        _timer = null;
    }
}

public sealed class PhoneDeviceInfo : DeviceInfo
{
    public override Size PixelScreenSize => new(1080, 2340);
    public override Size ScaledScreenSize => new(1080 / ScalingFactor, 2340 / ScalingFactor);
    public override double ScalingFactor => 2.75;
}
