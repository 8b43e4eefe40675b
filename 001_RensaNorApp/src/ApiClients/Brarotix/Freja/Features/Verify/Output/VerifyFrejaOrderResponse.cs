/*
 * Carries a verify result. Both flags test Status, where the BankId result reads Hint for cancel,
 * and they match uppercase values case-sensitively.
 */
using System;
namespace RensaNor.App.ApiClients.Brarotix.Freja.Features.Verify.Output
{
    public class VerifyFrejaOrderResponse
    {
        public string Status { get; set; }
        public TimeSpan TimeToLive { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }

        public bool IsValidated => Status == "APPROVED";
        public bool UserCanceled => Status == "CANCELED";
        public string FullName => FirstName + " " + LastName;
    }
}
