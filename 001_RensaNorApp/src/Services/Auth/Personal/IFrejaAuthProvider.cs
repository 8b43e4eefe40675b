/*
 * Adds no members; it only gives the Freja provider its own type.
 */
namespace RensaNor.App.Services.Auth.Personal
{
    public interface IFrejaAuthProvider : IPersonalAuthProvider
    {
    }
}
