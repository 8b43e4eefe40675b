using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Net.Http.Json;
using Brarotix;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using RensaNor.App.ApiClients.Brarotix;
using RensaNor.App.DataModels;
using RensaNor.App.Services.HttpHelper;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RensaNor.App.Tests;

/// <summary>
/// The server stand-in on a free port of this machine, one for the whole test run.
/// </summary>
public sealed class Server : IAsyncLifetime
{
    private static int _nextNumber = Random.Shared.Next(100_000, 900_000);
    private WebApplication _app;

    public string Url { get; private set; }

    /// <summary>
    /// A mobile number no other test uses.
    /// </summary>
    public static string NewNumber() => "0702" + Interlocked.Increment(ref _nextNumber).ToString("D6");

    public async Task InitializeAsync()
    {
        _app = BrarotixServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
        await _app.StartAsync();
        Url = _app.Urls.First();
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();
}

[CollectionDefinition(nameof(Server))]
public sealed class ServerCollection : ICollectionFixture<Server>
{
}

/// <summary>
/// The phone stand-in as README starts it, with its own device folder, driven through its
/// commands on standard input.
/// </summary>
public sealed class PhoneProcess : IDisposable
{
    private readonly Process _process;
    private readonly StringBuilder _errors = new();
    private readonly StringBuilder _events = new();

    public PhoneProcess(Server server, string simNumber = null, object profile = null, string folder = null)
    {
        Folder = folder ?? Directory.CreateTempSubdirectory("phone").FullName;
        SimNumber = simNumber ?? Server.NewNumber();
        if (folder == null)
        {
            var settings = new { BrarotixApiUrl = server.Url, AppCenterSecret = "test", AppCenterLogLevel = "Verbose", Environment = "Production" };
            File.WriteAllText(Path.Combine(Folder, "appsettings.json"), JsonConvert.SerializeObject(settings));
            var values = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(profile ?? new { }));
            values["simNumber"] = SimNumber;
            File.WriteAllText(Path.Combine(Folder, "profile.json"), JsonConvert.SerializeObject(values));
        }

        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        // The phone's own build output, beside this one: README's start command without the build.
        var output = new DirectoryInfo(AppContext.BaseDirectory);
        start.ArgumentList.Add(Path.Combine(output.FullName, "../../../../../../stubs/Phone/bin", output.Parent.Name, output.Name, "Phone.dll"));
        start.ArgumentList.Add(Folder);
        _process = Process.Start(start);
        _process.ErrorDataReceived += (s, e) => { lock (_errors) _errors.AppendLine(e.Data); };
        _process.BeginErrorReadLine();
        ReadToPrompt();
    }

    public string Folder { get; }
    public string SimNumber { get; }
    public string Screen { get; private set; } = string.Empty;

    /// <summary>
    /// What the app logged to the analytics stand-in.
    /// </summary>
    public string Log { get { lock (_errors) return _errors.ToString(); } }

    /// <summary>
    /// What the phone printed as the operating system (links, SMS, pushes).
    /// </summary>
    public string Events => _events.ToString();

    /// <summary>
    /// Waits until the app has logged the text to the analytics stand-in.
    /// </summary>
    public void Logged(string text)
    {
        for (var i = 0; i < 50 && !Log.Contains(text); i++) Thread.Sleep(100);
        Assert.Contains(text, Log);
    }

    public string Run(string command)
    {
        _process.StandardInput.WriteLine(command);
        var output = ReadToPrompt();
        if (output.Contains("== ")) Screen = output;
        return output;
    }

    /// <summary>
    /// Waits until the screen shows the text and returns the screen.
    /// </summary>
    public string Wait(string text, int seconds = 15)
    {
        var output = Run($"wait {text} {seconds}");
        Assert.True(!output.Contains("!! timeout"), output);
        return output;
    }

    /// <summary>
    /// Uses the numbered item of the screen shown now whose line holds the text.
    /// </summary>
    public void Tap(string text) => Use(text, "tap {0}");

    public void Type(string text, string value) => Use(text, "type {0} " + value);

    /// <summary>
    /// Uses the item once it is enabled, as a user waits while the page is busy.
    /// </summary>
    private void Use(string text, string command)
    {
        var output = string.Empty;
        for (var i = 0; i < 100; i++)
        {
            output = Run(string.Format(command, Number(text)));
            if (!output.Contains("is disabled")) break;
            Thread.Sleep(100);
        }

        Assert.Equal(string.Empty, output);
    }

    private int Number(string text)
    {
        Run("show");
        var match = Regex.Match(Screen, @"^\[(\d+)\] [^\n]*" + Regex.Escape(text), RegexOptions.Multiline);
        Assert.True(match.Success, $"no item '{text}' on\n{Screen}");
        return int.Parse(match.Groups[1].Value);
    }

    private string ReadToPrompt()
    {
        var output = new StringBuilder();
        while (true)
        {
            var c = _process.StandardOutput.Read();
            if (c < 0) throw new InvalidOperationException("the phone stopped:\n" + output + Log);
            output.Append((char)c);
            var text = output.ToString();
            if (text.EndsWith("> ") && (text.Length == 2 || text[^3] == '\n'))
            {
                var lines = text[..^2].Split('\n');
                foreach (var line in lines.Where(l => l.StartsWith(">> ") || l.StartsWith("> >> ")))
                    _events.AppendLine(line.Substring(line.IndexOf(">> ")));
                return string.Join("\n", lines.Where(l => !l.StartsWith(">> ") && !l.StartsWith("> >> ")));
            }
        }
    }

    public void Dispose()
    {
        if (!_process.HasExited)
        {
            _process.StandardInput.WriteLine("quit");
            if (!_process.WaitForExit(5000)) _process.Kill(true);
        }

        _process.Dispose();
    }
}

/// <summary>
/// Steps several jobs share, taken as a user takes them.
/// </summary>
public static class Steps
{
    /// <summary>
    /// Registers the phone's own number from a new device, with the code the SMS fills in.
    /// </summary>
    public static void Register(PhoneProcess phone)
    {
        phone.Wait("Get started");
        phone.Tap("Get started");
        EnterNumber(phone);
        phone.Wait("Enter the code from the SMS = ");
        phone.Tap("Verify");
        phone.Wait("== ReadyToUsePage");
    }

    public static void EnterNumber(PhoneProcess phone)
    {
        phone.Wait("entry Enter mobile number");
        phone.Type("Enter mobile number", phone.SimNumber);
        phone.Tap("Next");
        phone.Wait("== popup ConsentPopup");
        phone.Tap("I agree");
    }

    /// <summary>
    /// Connects the organization with the code from the server stand-in's seed, from a new
    /// device, signing in with the profile's work account.
    /// </summary>
    public static void ConnectOrganization(PhoneProcess phone, string code)
    {
        phone.Wait("Get started");
        phone.Tap("Get started");
        phone.Wait("== RegisterPage");
        phone.Tap("Organization");
        phone.Type("Enter organization code", code);
        phone.Tap("Next");
    }

    /// <summary>
    /// Starts an identification from the ready page with the option of the select popup.
    /// </summary>
    public static void Identify(PhoneProcess phone, string option)
    {
        phone.Wait("tap Identify yourself");
        phone.Tap("tap Identify yourself");
        phone.Wait("== popup SelectAuthPopup");
        phone.Tap(option);
    }
}

/// <summary>
/// The app's own API clients, used as other people's devices use them.
/// </summary>
public static class Api
{
    static Api()
    {
        // The clients ask Forms which platform they run on.
        Device.PlatformServices = new Phone.PlatformServices(new Phone.MainLoop(), Path.GetTempPath(), () => OSAppTheme.Light, _ => { });
    }

    public static IBrarotixApiClient Client(Server server) =>
        new BrarotixApiClient(new HttpClient { BaseAddress = new Uri(server.Url) }, new HttpHelper());

    /// <summary>
    /// Registers the number with the code of its SMS, as a device does, and returns its basic auth.
    /// </summary>
    public static async Task<AuthHeaderData> Register(Server server, string number)
    {
        var client = Client(server);
        var token = await client.PhoneNumber.CreateVerification(number);
        var sms = await new HttpClient().GetFromJsonAsync<List<string>>(server.Url + "/stub/sms/" + number);
        await client.PhoneNumber.VerifyOtp(number, Regex.Match(sms.Last(), @"\d{6}").Value, token);
        var user = await client.User.RegisterUserWithSms(number, "device-" + number, token);
        return AuthHeaderData.ForBasicAuth(user.Token);
    }
}
