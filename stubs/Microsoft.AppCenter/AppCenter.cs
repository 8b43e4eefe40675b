// Stand-in for the App Center SDK (Microsoft.AppCenter, .Analytics, .Crashes), an analytics
// service that cannot be reached here: every event and error is written as one line to standard
// error instead of being sent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public enum LogLevel
    {
        Verbose = 2,
        Debug = 3,
        Info = 4,
        Warn = 5,
        Error = 6,
        Assert = 7,
        None = 99
    }

    public static class AppCenter
    {
        /// <summary>
        /// Stored only: nothing in this stub reads it, while the SDK filters its own logging by it.
        /// </summary>
        public static LogLevel LogLevel { get; set; } = LogLevel.Assert;

        internal static bool Started { get; private set; }

        /// <summary>
        /// The secret is ignored, and nothing reaches the service.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Started = true;
            Write("START", string.Join(",", services.Select(s => s.Name)), null);
        }

        internal static void Write(string kind, string name, IDictionary<string, string> properties)
        {
            var data = properties == null ? string.Empty : " " + string.Join(" ", properties.Select(p => p.Key + "=" + p.Value));
            Console.Error.WriteLine($"appcenter {kind} {name}{data}");
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (AppCenter.Started)
            {
                AppCenter.Write("EVENT", name, properties);
            }
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (AppCenter.Started)
            {
                AppCenter.Write("ERROR", exception?.GetType().Name ?? "none", properties);
            }
        }
    }
}
