/*
 * Fetches AuthSettings for an organization, looked up by an identifier string.
 */
using System.Threading.Tasks;
using RensaNor.App.ApiClients.Brarotix.Organization.Features.GetConfiguration.Output;

namespace RensaNor.App.ApiClients.Brarotix.Organization
{
    public interface IOrganizationApiClient
    {
        Task<AuthSettings> GetConfiguration(string identifier);
    }
}
