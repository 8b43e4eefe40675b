/*
 * Declares registration calls. RegisterUserWithSms takes an SMS token, while RegisterUser,
 * Unregister and IsRegistered take AuthHeaderData, and both register calls pass a device handle.
 */
using System.Threading.Tasks;
using RensaNor.App.ApiClients.Brarotix.User.Features.Register.Output;
using RensaNor.App.DataModels;

namespace RensaNor.App.ApiClients.Brarotix.User
{
    public interface IUserApiClient
    {
        Task<RegisterUserResult> RegisterUserWithSms(string phoneNumber, string deviceHandle, string smsToken);
        Task<RegisterUserResult> RegisterUser(string deviceHandle, AuthHeaderData authHeaderData);
        Task Unregister(AuthHeaderData authHeaderData);
        Task<bool> IsRegistered(string identifier, AuthHeaderData authHeaderData);
    }
}
