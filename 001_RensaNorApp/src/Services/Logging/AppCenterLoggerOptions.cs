/*
 * App Center secret and log level, which Startup reads from configuration.
 */
using Microsoft.AppCenter;

namespace RensaNor.App.Services.Logging
{
    public class AppCenterLoggerOptions
    {
        public string AppCenterSecret { get; set; }
        public LogLevel AppCenterLogLevel { get; set; }
    }
}
