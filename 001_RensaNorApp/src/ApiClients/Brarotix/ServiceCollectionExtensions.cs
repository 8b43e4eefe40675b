/*
 * Registers BrarotixApiClient as a typed HttpClient for IBrarotixApiClient, fixing its base
 * address and accepting JSON and image responses.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.Extensions.DependencyInjection;
using RensaNor.App.ApiClients.HttpMessageHandlers;

namespace RensaNor.App.ApiClients.Brarotix
{
    public static class ServiceCollectionExtensions
    {
        public static void AddBrarotixApiClient(this IServiceCollection services, string baseAddress)
        {
            services.AddHttpClient<IBrarotixApiClient, BrarotixApiClient>(client =>
            {
                client.BaseAddress = new Uri(baseAddress);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("image/*"));
            })
            .ConfigurePrimaryHttpMessageHandler(() =>
            {
                // The primary handler comes from the static Startup service provider, so
                // INativeHttpClientService must be resolvable there before the first client is
                // built. The user agent, language and authentication handlers are chained in that
                // order above it.
                return Startup.ServiceProvider.GetService<INativeHttpClientService>().HttpMessageHandler;
            })
                .AddHttpMessageHandler<UserAgentHeaderHandler>()
                .AddHttpMessageHandler<AcceptLanguageHeaderHandler>()
                .AddHttpMessageHandler<AuthenticationHeaderHandler>();
        }
    }
}
