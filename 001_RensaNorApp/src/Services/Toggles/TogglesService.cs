/*
 * Reports whether a named feature toggle is on, asking the toggles API once per name and caching
 * the answer in memory for the life of the singleton. A failed request is logged and read as
 * disabled. Nothing is cached in that case, so the next call asks the API again.
 */
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RensaNor.App.Services.Toggles
{
    [Service(typeof(ITogglesService), ServiceLifetime.Singleton)]
    public class TogglesService : ITogglesService
    {
        /// <summary>
        /// Entries are never removed, so a toggle changed on the server is seen only by a new
        /// instance of this service.
        /// </summary>
        Dictionary<string, bool> _toggleCache = new Dictionary<string, bool>();
        private readonly ApiClients.Brarotix.IBrarotixApiClient _brarotixApiClient;
        private readonly ILogger<TogglesService> _logger;

        public TogglesService(ApiClients.Brarotix.IBrarotixApiClient brarotixApiClient, ILogger<TogglesService> logger)
        {
            _brarotixApiClient = brarotixApiClient;
            _logger = logger;
        }

        public async Task<bool> IsToggleEnabled(string toggleName)
        {
            if (_toggleCache.TryGetValue(toggleName, out bool enabled))
            {
                return enabled;
            }

            try
            {
                var value = await _brarotixApiClient.TogglesApiClient.GetToggle(toggleName);
                // Two concurrent calls can both miss the cache for the same name; the later answer
                // replaces the earlier one.
                _toggleCache[toggleName] = value.Enabled;
                return value.Enabled;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get toggle value");
                return false;
            }
        }
    }
}
