/*
 * Supplies App Center loggers to Microsoft.Extensions.Logging and starts App Center itself. The
 * constructor sets App Center's log level and starts Analytics and Crashes with the configured
 * secret, then subscribes to option changes. One logger is kept per category name. Each option
 * change is pushed into every existing logger, while new loggers take the current options.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RensaNor.App.Services.UserContext;

namespace RensaNor.App.Services.Logging
{
    public class AppCenterLoggerProvider : ILoggerProvider
    {
        private readonly IOptionsMonitor<AppCenterLoggerOptions> _options;
        private readonly IUserContext _userContext;
        /// <summary>
        /// Keyed by category name, so repeated CreateLogger calls with one name return the same
        /// logger.
        /// </summary>
        private readonly ConcurrentDictionary<string, AppCenterLogger> _loggers;
        private IDisposable _optionsReloadToken;

        public AppCenterLoggerProvider(
            IOptionsMonitor<AppCenterLoggerOptions> options,
            IUserContext userContext)
        {
            _options = options;
            _userContext = userContext;
            _loggers = new ConcurrentDictionary<string, AppCenterLogger>();

            AppCenter.LogLevel = _options.CurrentValue.AppCenterLogLevel;
            AppCenter.Start(_options.CurrentValue.AppCenterSecret, 
                typeof(Analytics), typeof(Crashes));

            ReloadLoggerOptions(options.CurrentValue);
        }

        private void ReloadLoggerOptions(AppCenterLoggerOptions options)
        {
            foreach (var logger in _loggers)
            {
                logger.Value.Options = options;
            }

            // Registered once; the listener stays for later changes.
            _optionsReloadToken ??= _options.OnChange(ReloadLoggerOptions);
        }

        public ILogger CreateLogger(string name)
        {
            // The factory uses the outer name, which equals loggerName because GetOrAdd passes the
            // key.
            return _loggers.GetOrAdd(name, loggerName => new AppCenterLogger(name, _userContext)
            {
                Options = _options.CurrentValue,
            });
        }

        public void Dispose()
        {
            // Disposing the token ends the option-change callbacks registered in
            // ReloadLoggerOptions.
            _optionsReloadToken?.Dispose();
        }
    }
}
