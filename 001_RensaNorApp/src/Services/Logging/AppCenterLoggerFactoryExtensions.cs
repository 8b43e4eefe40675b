/*
 * Registers AppCenterLoggerProvider as a singleton ILoggerProvider and binds the configure
 * callback to AppCenterLoggerOptions through the options system. TryAddEnumerable skips the
 * provider when that type is already registered, so repeated calls still add only one provider.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;

namespace RensaNor.App.Services.Logging
{
    public static class AppCenterLoggerFactoryExtensions
    {
        public static ILoggingBuilder AddAppCenter(this ILoggingBuilder builder, Action<AppCenterLoggerOptions> configure)
        {
            if (configure == null)
            {
                throw new ArgumentNullException(nameof(configure));
            }

            builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, AppCenterLoggerProvider>());
            builder.Services.Configure(configure);

            return builder;
        }
    }
}
