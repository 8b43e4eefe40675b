/*
 * Looks up a single Toggle by name, returned asynchronously.
 */
using System.Threading.Tasks;
using RensaNor.App.ApiClients.Brarotix.Toggles.Features.Get.Output;

namespace RensaNor.App.ApiClients.Brarotix.Toggles
{
    public interface ITogglesApiClient
    {
        Task<Toggle> GetToggle(string toggleName);
    }
}
