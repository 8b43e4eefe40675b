/*
 * Logs information entries whose event name carries the title, with the event id fixed at 0.
 */
using Microsoft.Extensions.Logging;

namespace RensaNor.App.Extensions
{
    public static class ILoggerExtensions
    {
        /// <summary>
        /// The title-only form logs an empty message.
        /// </summary>
        public static void LogCustomInfo(this ILogger logger, string title)
        {
            logger.LogInformation(new EventId(0, title), string.Empty);
        }

        public static void LogCustomInfo(this ILogger logger, string title, string message)
        {
            logger.LogInformation(new EventId(0, title), message);
        }
    }
}
