/*
 * Plain data holder for a sign-in authority: its ID, display name, callback and image URLs,
 * authentication type, and Azure AD tenant and client settings.
 */
using System;
using RensaNor.App.Services.Auth.Organization.AzureAd;

namespace RensaNor.App.Services.Auth.Organization
{
    public class Authority
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string CallbackUrl { get; set; }

        public string ImageUrl { get; set; }

        public AuthenticationType AuthenticationType { get; set; }

        public AuthSettingsAzureAd AuthSettingsAzureAd { get; set; }
    }
}
