/*
 * Exposes one HttpMessageHandler through a read-only property for implementations to supply.
 */
using System.Net.Http;

namespace RensaNor.App.ApiClients
{
    public interface INativeHttpClientService
    {
        HttpMessageHandler HttpMessageHandler { get; }
    }
}
