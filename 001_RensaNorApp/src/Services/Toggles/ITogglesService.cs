/*
 * Asks asynchronously whether a named feature toggle is switched on.
 */
using System.Threading.Tasks;

namespace RensaNor.App.Services.Toggles
{
    public interface ITogglesService
    {
        Task<bool> IsToggleEnabled(string toggleName);
    }
}
