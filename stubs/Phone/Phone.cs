// Stand-in of the phone: does what the Android head and the operating system do for the app
// (Platform.Init, Forms platform services, the platform's own services, Startup.Init, new App,
// page events, alerts and popups, push token and pushes, SMS, BankID/Freja apps, links) and
// nothing more. Its state lives in the device folder.
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using RensaNor.App;
using RensaNor.App.ApiClients;
using RensaNor.App.Services.ConfigService;
using RensaNor.App.Services.Session;
using RensaNor.App.Services.UserContext;
using RensaNor.App.UI.Register.Personal.Consent.VerifyPhone;
using RensaNor.App.Utils;
using Rg.Plugins.Popup.Pages;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Contact = Xamarin.Essentials.Contact;

namespace Phone;

public sealed class WorkAccount
{
    public string Name { get; set; }
    public string Username { get; set; }
    public string Role { get; set; }
}

public sealed class ContactCard
{
    public string Name { get; set; }
    public List<string> Phones { get; set; } = new();
}

public sealed class Profile
{
    public string SimNumber { get; set; } = "070" + Random.Shared.Next(0, 10_000_000).ToString("D7");
    public string OwnerFirstName { get; set; } = "Alex";
    public string OwnerLastName { get; set; } = "Svensson";
    public string BankIdAnswer { get; set; } = "sign";
    public WorkAccount WorkAccount { get; set; } = new() { Name = "Alex Svensson", Username = "alex.svensson@example.org", Role = "Nurse" };
    public List<ContactCard> Contacts { get; set; } = new() { new() { Name = "Kim Berg", Phones = { "0709876543" } } };
    public bool NotificationsEnabled { get; set; } = true;
    public string AppVersion { get; set; } = "1.0";
    public string AppBuild { get; set; } = "1";
    public string Theme { get; set; } = "light";
}

public sealed class Phone : IPlatformActions, INativeHttpClientService, IConfigurationFileProvider, IPermissionHelper, ISmsListener, ISystemResourcesProvider
{
    private readonly string _folder;
    private readonly List<object> _overlays = new();
    private readonly HttpClient _server;
    private App _app;
    private NavigationPage _navigation;
    private Page _shown;
    private List<Item> _items = new();
    private int _smsSeen = -1;
    private bool _smsListening;
    private string _pushToken;

    public Phone(string folder)
    {
        _folder = Path.GetFullPath(folder);
        Directory.CreateDirectory(_folder);
        Profile = Load(Path.Combine(_folder, "profile.json"), new Profile());
        var settings = Load(Path.Combine(_folder, "appsettings.json"), new Dictionary<string, string>
        {
            ["BrarotixApiUrl"] = "http://127.0.0.1:5080",
            ["AppCenterSecret"] = "stand-in",
            ["AppCenterLogLevel"] = "Verbose",
            ["Environment"] = "Production"
        });
        _server = new HttpClient { BaseAddress = new Uri(settings["BrarotixApiUrl"]) };
    }

    public MainLoop Loop { get; } = new();
    public Profile Profile { get; }

    /// <summary>
    /// Starts the app as the Android head does, then the OS services that feed it.
    /// </summary>
    public void Start()
    {
        Environment.SetEnvironmentVariable("AZUREAD_NAME", Profile.WorkAccount?.Name);
        Environment.SetEnvironmentVariable("AZUREAD_USERNAME", Profile.WorkAccount?.Username);
        Environment.SetEnvironmentVariable("AZUREAD_ROLE", Profile.WorkAccount?.Role);
        Platform.Init(_folder, this);
        Loop.Invoke(() =>
        {
            Device.PlatformServices = new PlatformServices(Loop, _folder, () => Theme, uri => OpenAsync(uri.ToString()));
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(this);
            DependencyService.RegisterSingleton<IPermissionHelper>(this);
            DependencyService.RegisterSingleton<ISmsListener>(this);
            SubscribeToPlatformSignals();

            Startup.Init(this, this);
            _app = new App();
            _navigation = (NavigationPage)_app.MainPage;
            _navigation.IsPlatformEnabled = true;
            _navigation.Pushed += (s, e) => ShowTopPage();
            _navigation.Popped += (s, e) => ShowTopPage();
            _navigation.PoppedToRoot += (s, e) => ShowTopPage();
            _app.SendStart();
            ShowTopPage();
            ReceivePushToken();
        });
        _ = Poll(ReceivePushes);
        _ = Poll(ReceiveSms);
    }

    private OSAppTheme Theme => Profile.Theme == "dark" ? OSAppTheme.Dark : OSAppTheme.Light;

    /// <summary>
    /// Runs one command line and returns what the phone shows in answer.
    /// </summary>
    public string Run(string line)
    {
        var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        var number = parts.Length > 1 && int.TryParse(parts[1], out var n) ? n : 0;
        switch (parts.FirstOrDefault())
        {
            case "show":
                return Show();
            case "tap":
                return Use(number, item => item.Use?.Invoke());
            case "type" when parts.Length == 3:
                return Use(number, item => item.Type?.Invoke(parts[2]));
            case "back":
                Loop.Invoke(Back);
                return string.Empty;
            case "sleep":
                Loop.Invoke(() => _app.SendSleep());
                return string.Empty;
            case "resume":
                Loop.Invoke(() => _app.SendResume());
                return string.Empty;
            case "theme" when parts.Length == 2:
                Profile.Theme = parts[1];
                Loop.Invoke(() => _app.TriggerThemeChanged(new AppThemeChangedEventArgs(Theme)));
                return string.Empty;
            case "wait" when parts.Length > 1:
                var words = line.Trim().Substring(5).Trim();
                var seconds = 10;
                var last = words.LastIndexOf(' ');
                if (last > 0 && int.TryParse(words.Substring(last + 1), out var s))
                {
                    seconds = s;
                    words = words.Substring(0, last);
                }

                return Wait(words, TimeSpan.FromSeconds(seconds));
            default:
                return "!! commands: show, tap N, type N TEXT, back, sleep, resume, theme light|dark, wait TEXT [SECONDS], quit\n";
        }
    }

    public string Show() => Loop.Invoke(() =>
    {
        var screen = Screen.Render(_navigation.CurrentPage, _overlays);
        _items = screen.Items;
        return screen.Text;
    });

    private string Wait(string text, TimeSpan timeout)
    {
        var until = DateTime.UtcNow + timeout;
        while (true)
        {
            var shown = Show();
            if (shown.Contains(text)) return shown;
            if (DateTime.UtcNow > until) return shown + "!! timeout waiting for " + text + "\n";
            Thread.Sleep(100);
        }
    }

    private string Use(int number, Action<Item> use)
    {
        if (_items.Count == 0) Show();
        if (number < 1 || number > _items.Count) return $"!! no item {number}\n";
        var item = _items[number - 1];
        return Loop.Invoke(() =>
        {
            var current = Screen.Render(_navigation.CurrentPage, _overlays).Items.FirstOrDefault(i => Equals(i.Target, item.Target));
            if (current == null) return $"!! item {number} is no longer shown\n";
            if (!current.Enabled) return $"!! item {number} is disabled\n";
            use(current);
            if (current.Layer is AlertArguments or ActionSheetArguments or Choice)
            {
                _overlays.Remove(current.Layer);
            }

            return string.Empty;
        });
    }

    /// <summary>
    /// The back key: closes what is on top, else lets the page and its navigation handle it.
    /// </summary>
    private void Back()
    {
        switch (_overlays.LastOrDefault())
        {
            case AlertArguments alert:
                alert.SetResult(false);
                _overlays.Remove(alert);
                break;
            case ActionSheetArguments sheet:
                sheet.SetResult(sheet.Cancel);
                _overlays.Remove(sheet);
                break;
            case Choice choice:
                choice.Result.TrySetResult(null);
                _overlays.Remove(choice);
                break;
            case BasePopup popup:
                popup.LightDismiss();
                break;
            case PopupPage:
                _ = Rg.Plugins.Popup.Extensions.NavigationExtensions.PopPopupAsync(_navigation.Navigation);
                break;
            default:
                _navigation.SendBackButtonPressed();
                break;
        }
    }

    /// <summary>
    /// Sends Appearing to the page on top of the stack and Disappearing to the one it covers, as
    /// the navigation renderer does.
    /// </summary>
    private void ShowTopPage()
    {
        var top = _navigation.CurrentPage;
        if (top == _shown) return;
        _shown?.SendDisappearing();
        _shown = top;
        top.IsPlatformEnabled = true;
        top.SendAppearing();
    }

    private void SubscribeToPlatformSignals()
    {
        MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => _overlays.Add(alert));
        MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, sheet) => _overlays.Add(sheet));
        MessagingCenter.Subscribe<BasePopup>(this, BasePopup.ShowSignalName, popup => _overlays.Add(popup));
        MessagingCenter.Subscribe<BasePopup>(this, BasePopup.DismissSignalName, popup => _overlays.Remove(popup));
        MessagingCenter.Subscribe<PopupPage>(this, PopupPage.PushSignalName, popup =>
        {
            _overlays.Add(popup);
            popup.IsPlatformEnabled = true;
            popup.SendAppearing();
        });
        MessagingCenter.Subscribe<PopupPage>(this, PopupPage.PopSignalName, popup =>
        {
            _overlays.Remove(popup);
            popup.SendDisappearing();
        });
    }

    /// <summary>
    /// The push service hands out this device's token; the head stores it and tells the app.
    /// </summary>
    private void ReceivePushToken()
    {
        var userContext = Startup.ServiceProvider.GetService<IUserContext>();
        if (string.IsNullOrEmpty(userContext.DeviceToken))
        {
            // The token is made up here, where a device gets it from its push service. Reusing the
            // one already in the user context keeps it the same across restarts.
            userContext.DeviceToken = "fcm-" + Guid.NewGuid().ToString("N");
            userContext.DeviceTokenRegistered = false;
        }

        _pushToken = userContext.DeviceToken;
        MessagingCenter.Send(new PushTokenRetrievedMessage(), nameof(PushTokenRetrievedMessage));
    }

    private async Task ReceivePushes()
    {
        foreach (var push in await _server.GetFromJsonAsync<List<PushData>>("/stub/push/" + _pushToken) ?? new())
        {
            Console.WriteLine($">> push {push.Type} {push.Code}");
            if (Profile.NotificationsEnabled)
            {
                Loop.Post(_ => MessagingCenter.Send(new PushRecieved(), nameof(PushRecieved), push), null);
            }
        }
    }

    private async Task ReceiveSms()
    {
        var messages = await _server.GetFromJsonAsync<List<string>>("/stub/sms/" + Uri.EscapeDataString(Profile.SimNumber)) ?? new();
        foreach (var message in messages.Skip(_smsSeen < 0 ? messages.Count : _smsSeen))
        {
            Console.WriteLine(">> sms " + message);
            var code = Regex.Match(message, @"\b\d{6}\b");
            if (_smsListening && code.Success)
            {
                _smsListening = false;
                Loop.Post(_ => MessagingCenter.Send(new OtpRecieved { Code = code.Value }, "OtpRecieved"), null);
            }
        }

        _smsSeen = messages.Count;
    }

    private static async Task Poll(Func<Task> receive)
    {
        while (true)
        {
            try { await receive(); }
            catch (HttpRequestException) { }
            await Task.Delay(500);
        }
    }

    // The platform's own services, which Startup and DependencyService hand to the app.
    public HttpMessageHandler HttpMessageHandler => new HttpClientHandler();

    public Stream GetConfigurationStream() => File.OpenRead(Path.Combine(_folder, "appsettings.json"));

    public bool IsNotificationsEnabled() => Profile.NotificationsEnabled;

    void ISmsListener.Start() => _smsListening = true;

    /// <summary>
    /// This gives an empty dictionary, whereas the Forms Android resources provider fills in the
    /// Device.Styles entries such as BodyStyle, so lookups of those keys find nothing here.
    /// </summary>
    public IResourceDictionary GetSystemResources() => new ResourceDictionary();

    // The operating system's actions, which the Essentials stand-in calls.
    public string AppVersion => Profile.AppVersion;
    public string AppBuild => Profile.AppBuild;

    public Task OpenAsync(string uri)
    {
        var query = uri.Contains('?') ? System.Web.HttpUtility.ParseQueryString(uri.Substring(uri.IndexOf('?'))) : new();
        // Only BankID and Freja links are acted on. Any other link is printed instead of being
        // opened in a browser, as it would be on a phone.
        if (uri.StartsWith("https://app.bankid.com/"))
            SignInApp("bankid", new { autoStartToken = query["autostarttoken"] });
        else if (uri.StartsWith("frejaeid://"))
            SignInApp("freja", new { reference = query["transactionReference"] });
        else
            Console.WriteLine(">> browser " + uri);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The BankID or Freja app: the app goes to the background while its owner signs (or cancels)
    /// and comes back when the identity app returns to it.
    /// </summary>
    private void SignInApp(string kind, object order)
    {
        // No identity app runs. The sign or cancel answer comes from the profile and is posted to
        // the server's stub endpoint, and the app is sent to sleep before the post and resumed
        // after it.
        var cancel = Profile.BankIdAnswer == "cancel";
        Console.WriteLine($">> {kind} {(cancel ? "cancel" : "sign")} {Profile.OwnerFirstName} {Profile.OwnerLastName}");
        Loop.Post(_ => _app.SendSleep(), null);
        Task.Run(async () =>
        {
            var body = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(order));
            body["firstName"] = Profile.OwnerFirstName;
            body["lastName"] = Profile.OwnerLastName;
            body["cancel"] = cancel;
            await _server.PostAsJsonAsync($"/stub/{kind}/sign", body);
            Loop.Post(_ => _app.SendResume(), null);
        });
    }

    /// <summary>
    /// Only printed; a phone would open its dialer with the number.
    /// </summary>
    public void Dial(string number) => Console.WriteLine(">> dial " + number);

    /// <summary>
    /// Only printed; a phone would open the app's page in the system settings.
    /// </summary>
    public void ShowSettings() => Console.WriteLine(">> settings");

    public async Task<Contact> PickContactAsync()
    {
        // Instead of the system contact picker, the contacts come from the profile and are offered
        // as a text choice. Dismissing it with back sets a null name, so no card matches and null
        // is returned.
        var choice = new Choice("contacts", Profile.Contacts.Select(c => c.Name).ToArray(), new TaskCompletionSource<string>());
        _overlays.Add(choice);
        var name = await choice.Result.Task;
        var card = Profile.Contacts.FirstOrDefault(c => c.Name == name);
        return card == null ? null : new Contact { DisplayName = card.Name, Phones = card.Phones.Select(p => new ContactPhone(p)).ToList() };
    }

    private static T Load<T>(string path, T defaults)
    {
        if (!File.Exists(path))
        {
            var camelCase = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver { NamingStrategy = { ProcessDictionaryKeys = false } };
            File.WriteAllText(path, JsonConvert.SerializeObject(defaults, Formatting.Indented, new JsonSerializerSettings { ContractResolver = camelCase }));
        }

        return JsonConvert.DeserializeObject<T>(File.ReadAllText(path), new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
    }
}
