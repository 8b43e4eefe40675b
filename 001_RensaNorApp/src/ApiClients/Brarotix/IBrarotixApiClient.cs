/*
 * Gathers seven feature clients behind read-only properties, so one object gives access to phone
 * number, user, BankId, Freja, organization, identification and toggle calls. Only getters are
 * declared, so callers cannot swap a sub-client through this interface.
 */
using RensaNor.App.ApiClients.Brarotix.BankId;
using RensaNor.App.ApiClients.Brarotix.Freja;
using RensaNor.App.ApiClients.Brarotix.Identification;
using RensaNor.App.ApiClients.Brarotix.Organization;
using RensaNor.App.ApiClients.Brarotix.PhoneNumber;
using RensaNor.App.ApiClients.Brarotix.Toggles;
using RensaNor.App.ApiClients.Brarotix.User;

namespace RensaNor.App.ApiClients.Brarotix
{
    public interface IBrarotixApiClient
    {
        IPhoneNumberApiClient PhoneNumber { get; }
        IUserApiClient User { get; }
        IBankIdApiClient BankId { get; }
        IFrejaApiClient Freja { get; }
        IOrganizationApiClient Organization { get; }
        IIdentificationApiClient Identification { get; }
        ITogglesApiClient TogglesApiClient { get; }
    }
}
