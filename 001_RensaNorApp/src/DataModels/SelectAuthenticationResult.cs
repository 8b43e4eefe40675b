/*
 * Outcome of choosing how to sign in: the method and, when given, the organization.
 */
namespace RensaNor.App.DataModels
{
    public class SelectAuthenticationResult
    {
        public SelectAuthenticationResult()
        {

        }

        public SelectAuthenticationResult(AuthMethod authMethod, Organization organization = null)
        {
            AuthenticationMethod = authMethod;
            SelectedOrganization = organization;
        }

        public AuthMethod AuthenticationMethod { get; set; }
        public Organization SelectedOrganization { get; set; }
        /// <summary>
        /// True only for BankId and Freja, the same two methods AuthHeaders.FromPersonalAuthMethod
        /// maps to scheme names.
        /// </summary>
        public bool IsPersonal { get => AuthenticationMethod == AuthMethod.BankId || AuthenticationMethod == AuthMethod.Freja; }
    }
}
