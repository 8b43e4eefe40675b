/*
 * Sends Microsoft.Extensions.Logging entries to App Center as analytics events, tagging each with
 * the user id, device id, masked phone number and app version taken from the injected user
 * context. Log picks a title, drops disabled levels and request-pipeline entries, formats the
 * message and tracks the property dictionary. Entries at Error or above are also sent as error
 * reports. Any failure while logging is itself reported to Crashes instead of reaching the caller.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using RensaNor.App.DataModels;
using RensaNor.App.Extensions;
using RensaNor.App.Services.UserContext;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace RensaNor.App.Services.Logging
{
    public class AppCenterLogger : ILogger
    {
        private readonly string _name;
        private readonly IUserContext _userContext;

        public AppCenterLogger(string name, IUserContext userContext)
        {
            _name = name;
            _userContext = userContext;
        }

        internal AppCenterLoggerOptions Options { get; set; }
        internal IExternalScopeProvider ScopeProvider { get; set; }

        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return logLevel != LogLevel.None;
        }

        /// <summary>
        /// A named EventId is tracked under its own name. Otherwise the title is the level's text,
        /// such as "Warning".
        /// </summary>
        private string GetTitle(LogLevel logLevel, EventId eventId)
        {
            if (eventId.Name.HasValue())
            {
                return eventId.Name;
            }
            else
            {
                return GetLogLevelString(logLevel);
            }
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            try
            {
                string title = GetTitle(logLevel, eventId);
                // Titles that contain "RequestPipeline" or equal "RequestEnd" are dropped here,
                // before the formatter runs or any user context is read.
                if (!IsEnabled(logLevel) || title.Contains("RequestPipeline") || title == "RequestEnd")
                {
                    return;
                }

                string message = formatter(state, exception);

                // A missing id becomes an empty string, so every event carries the same four keys.
                Dictionary<string, string> logData = new Dictionary<string, string>() {
                        { "UserId", _userContext.UserId.HasValue ? _userContext.UserId.Value.ToString() : string.Empty },
                        { "DeviceId", _userContext.DeviceId.HasValue ? _userContext.DeviceId.Value.ToString() : string.Empty },
                        { "Phonenumber",  MaskPhonenumber(_userContext.PhoneNumber) },
                        { "Version", VersionTracking.CurrentVersion + "." + VersionTracking.CurrentBuild }
                    };

                if (message.HasValue())
                {
                    logData.Add("Message", message);
                }

                if (exception != null)
                {
                    // GetBaseException walks to the innermost exception, so the stack trace and
                    // message come from the root cause rather than from a wrapping exception.
                    logData.Add("StackTrace", exception.GetBaseException().StackTrace);
                    logData.Add("ExceptionMessage", exception.GetBaseException().Message);
                }

                // LogLevel values are ordered Trace to Critical, so this branch covers Trace,
                // Debug, Information and Warning.
                if (logLevel < LogLevel.Error)
                {
                    Analytics.TrackEvent(title, logData);
                }
                else
                {
                    Analytics.TrackEvent(title, logData);
                    // Errors and critical failures are sent both as an event and as an error
                    // report; such a log without an exception passes a null exception.
                    Crashes.TrackError(exception, logData);
                }
            }
            catch (Exception ex)
            {
                // The failure is reported without the entry's properties, and logging never throws
                // into the caller.
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Only numbers that the extension accepts as Swedish mobile numbers are masked; any other
        /// value comes back unchanged. The prefix keeps five characters when the number starts with
        /// "+" and three otherwise, and the last four characters are kept. For example,
        /// "+46701234567" becomes "+4670***4567" and "0701234567" becomes "070***4567".
        /// </summary>
        public string MaskPhonenumber(string phoneNumber)
        {
            if (!phoneNumber.IsSwedishMobilePhoneNumber())
            {
                return phoneNumber;
            }

            string firstPart = phoneNumber.StartsWith("+") ? phoneNumber.Substring(0, 5) : phoneNumber.Substring(0, 3);
            string lastPart = phoneNumber.Substring(phoneNumber.Length - 4, 4);
            return $"{firstPart}***{lastPart}";
        }

        /// <summary>
        /// LogLevel.None, or any value outside the six named levels, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string GetLogLevelString(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Trace:
                    return "Trace";
                case LogLevel.Debug:
                    return "Debug";
                case LogLevel.Information:
                    return "Information";
                case LogLevel.Warning:
                    return "Warning";
                case LogLevel.Error:
                    return "Error";
                case LogLevel.Critical:
                    return "Critical";
                default:
                    throw new ArgumentOutOfRangeException(nameof(logLevel));
            }

        }
    }
}
