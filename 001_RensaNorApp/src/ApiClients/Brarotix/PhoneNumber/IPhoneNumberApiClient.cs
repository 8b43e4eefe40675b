/*
 * Declares phone verification: CreateVerification returns a string, and VerifyOtp takes a number,
 * a code and an SMS token.
 */
using System.Threading.Tasks;

namespace RensaNor.App.ApiClients.Brarotix.PhoneNumber
{
    public interface IPhoneNumberApiClient
    {
        Task<string> CreateVerification(string phoneNumber);
        Task VerifyOtp(string phoneNumber, string code, string smsToken);
    }
}
