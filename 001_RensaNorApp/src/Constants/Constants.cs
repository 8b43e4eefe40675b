namespace RensaNor.App.Constants
{
    /// <summary>
    /// Identity of the app as registered with Azure AD and the identity apps that call back to it.
    /// </summary>
    public static class Constants
    {
        public const string AppId = "se.rensanor.app";
        public const string AndroidMsalHash = "rensanorSignatureHash";
        public const string AuthCallbackUrl = "rensanor://auth";
    }
}
