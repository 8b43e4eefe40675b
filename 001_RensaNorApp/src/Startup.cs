/*
 * Reads the JSON settings from the platform's configuration stream, copies the environment name
 * into Preferences, and registers the platform services, this assembly's services, the Brarotix
 * client and App Center logging in one service collection. The built provider is published through
 * ServiceProvider, which stays null until Init has run, so anything resolving from it, such as
 * InformationPopup, needs Init first.
 */
using System;
using Handyman.DependencyInjection;
using Microsoft.AppCenter;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RensaNor.App.ApiClients;
using RensaNor.App.ApiClients.Brarotix;
using RensaNor.App.Services.ConfigService;
using RensaNor.App.Services.Logging;
using Xamarin.Essentials;

namespace RensaNor.App
{
    /// <summary>
    /// Creates the app's services; the platform calls Init once, before it creates App.
    /// </summary>
    public static class Startup
    {
        public static IServiceProvider ServiceProvider { get; private set; }

        public static void Init(IConfigurationFileProvider configurationFileProvider, INativeHttpClientService nativeHttpClientService)
        {
            IConfiguration configuration;
            using (var stream = configurationFileProvider.GetConfigurationStream())
            {
                // Build loads the whole stream here, so the using block can close it afterwards.
                configuration = new ConfigurationBuilder().AddJsonStream(stream).Build();
            }

            // ViewModelBase and InformationPopupModel read the environment from here.
            Preferences.Set("Environment", configuration["Environment"]);

            var services = new ServiceCollection();
            services.AddSingleton(configurationFileProvider);
            services.AddSingleton(nativeHttpClientService);
            services.AddServices(typeof(Startup).Assembly);
            services.AddBrarotixApiClient(configuration["BrarotixApiUrl"]);
            services.AddLogging(builder => builder.AddAppCenter(options =>
            {
                options.AppCenterSecret = configuration["AppCenterSecret"];
                // Enum.Parse matches member names case-sensitively and throws when the setting
                // names no LogLevel member, so "Verbose" works where "verbose" would not.
                options.AppCenterLogLevel = (LogLevel)Enum.Parse(typeof(LogLevel), configuration["AppCenterLogLevel"]);
            }));

            ServiceProvider = services.BuildServiceProvider();
        }
    }
}
