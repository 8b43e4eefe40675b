/*
 * Holds the state of one session between this user and a counterpart. That state covers its code,
 * both participants, whether it was opened from history or entered manually, and when it expires.
 * PushType lists push message type strings for identification.
 */
using System;

namespace RensaNor.App.Services.Session
{
    public interface ISessionContext
    {
        bool IsOpenedFromHistory { get; set; }
        string Code { get; set; }
        SessionPart Counterpart { get; set; }
        SessionPart Me { get; set; }
        DateTimeOffset? ExpiresAt { get; }
        bool IsManualCode { get; set; }

        void Clear(string code = "");
        void ClearAllButTheInitialSessionSetup();
        /// <summary>
        /// ExpiresAt has no setter, so it is set here from a relative, nullable TimeSpan.
        /// </summary>
        void SetExpiresAt(TimeSpan? ExpiresIn);
    }

    public static class PushType
    {
        public const string Identification = "identification";
        public const string IdentificationOpened = "identification-opened";
        public const string IdentificationReply = "identification-reply";
    }
}
