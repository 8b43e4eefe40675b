/*
 * Adds no members; it only gives the BankID provider its own type.
 */
namespace RensaNor.App.Services.Auth.Personal
{
    public interface IBankIdAuthProvider : IPersonalAuthProvider
    {
    }
}
