/*
 * Carries a verify result. IsValidated and UserCanceled are case-sensitive string matches that
 * give false when Status or Hint is null, and FullName gives " " when both names are null.
 */
using System;

namespace RensaNor.App.ApiClients.Brarotix.BankId.Features.Verify.Output
{
    public class VerifyBankIdOrderResponse
    {
        public string Status { get; set; }
        public string Hint { get; set; }
        public TimeSpan TimeToLive { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }

        public bool IsValidated => Status == "complete";
        public bool UserCanceled => Hint == "userCancel";
        public string FullName => FirstName + " " + LastName;
    }
}
