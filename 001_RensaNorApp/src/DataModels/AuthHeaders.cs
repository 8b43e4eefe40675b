/*
 * Scheme names used as AuthHeaderData.AuthHeader, with a mapping from personal sign-in methods.
 */
namespace RensaNor.App.DataModels
{
    public static class AuthHeaders
    {
        public static string AzureAd = "azuread";
        public static string Freja = "freja";
        public static string BankId = "bankid";
        public static string Basic = "basic";

        /// <summary>
        /// Maps BankId and Freja to their names; any other AuthMethod yields an empty string.
        /// </summary>
        public static string FromPersonalAuthMethod(AuthMethod personalAuthMethod)
        {
            if (personalAuthMethod == AuthMethod.BankId)
                return BankId;
            if (personalAuthMethod == AuthMethod.Freja)
                return Freja;
            return string.Empty;
        }
    }
}
