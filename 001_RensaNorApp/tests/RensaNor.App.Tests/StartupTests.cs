/*
 * Starts the app's Startup with a phone on a fresh temp folder. It then asks the service provider
 * for each service type named by a ServiceAttribute in the app assembly, plus four more types.
 * Every type must resolve, and the Environment preference must come out as Production.
 */
using System.Reflection;
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RensaNor.App.ApiClients;
using RensaNor.App.ApiClients.Brarotix;
using RensaNor.App.Services.ConfigService;
using Xamarin.Essentials;
using Xunit;

namespace RensaNor.App.Tests;

public class StartupTests
{
    [Fact]
    public void Startup_provides_every_page_model_and_service_the_pages_ask_for()
    {
        // The phone hands its own configuration file and HTTP handler to Startup, as at its start.
        var folder = Directory.CreateTempSubdirectory("startup").FullName;
        var phone = new Phone.Phone(folder);
        Platform.Init(folder, phone);
        Startup.Init(phone, phone);

        var services = typeof(Startup).Assembly.GetTypes()
            .SelectMany(t => t.GetCustomAttributes<ServiceAttribute>().Select(a => a.ServiceType))
            .Append(typeof(IBrarotixApiClient)).Append(typeof(ILogger<App>))
            .Append(typeof(IConfigurationFileProvider)).Append(typeof(INativeHttpClientService));
        foreach (var service in services)
        {
            // The service name is the failure message, so a missing registration names itself.
            Assert.True(Startup.ServiceProvider.GetService(service) != null, service.Name);
        }

        Assert.Equal("Production", Preferences.Get("Environment", string.Empty));
    }
}
