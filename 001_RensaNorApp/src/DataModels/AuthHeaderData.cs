/*
 * Pairs an authorization scheme name with its credential; the API clients pass it to IHttpHelper
 * to build the Authorization header.
 */
namespace RensaNor.App.DataModels
{
    public class AuthHeaderData
    {
        public AuthHeaderData() { }

        public AuthHeaderData(string authHeader, string reference)
        {
            AuthHeader = authHeader;
            Reference = reference;
        }

        public string AuthHeader { get; set; }
        public string Reference { get; set; }

        /// <summary>
        /// The factories fix the scheme: the basic name for a basic token, and the Azure AD name
        /// for an Azure AD token.
        /// </summary>
        public static AuthHeaderData ForBasicAuth(string basicToken)
        {
            return new AuthHeaderData
            {
                AuthHeader = AuthHeaders.Basic,
                Reference = basicToken
            };
        }

        public static AuthHeaderData ForAzureAdAuth(string azureAdToken)
        {
            return new AuthHeaderData
            {
                AuthHeader = AuthHeaders.AzureAd,
                Reference = azureAdToken
            };
        }
    }
}
