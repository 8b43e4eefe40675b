/*
 * Contract for one personal sign-in method, named by AuthMethod, with separate calls to start
 * authentication and to get its validated result.
 */
using RensaNor.App.DataModels;

using System.Threading.Tasks;

namespace RensaNor.App.Services.Auth.Personal
{
    public interface IPersonalAuthProvider
    {
        AuthMethod AuthMethod { get; }

        Task Authenticate();
        Task<PersonalAuthResult> Validate();
    }
}
