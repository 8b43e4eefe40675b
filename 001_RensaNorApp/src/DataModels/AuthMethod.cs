/*
 * Names authentication methods; Undefined is 0, the value of default(AuthMethod).
 */
namespace RensaNor.App.DataModels
{
    public enum AuthMethod
    {
        Undefined = 0,
        BankId = 1,
        Freja = 2,
        AzureAd = 3,
    }
}
