/*
 * Coordinates organization sign-in on top of the Azure AD service and keeps the latest result in
 * one field that all members read. A sign-in without an organization first shows the selection
 * popup, and a dismissed popup yields Canceled. A remembered successful result is returned without
 * a new prompt when the client ID and partner match and the token has not expired. Otherwise
 * SignInStarting fires and Azure AD sign-in runs, using the partner's client ID when a partner is
 * selected. AuthToken, TokenValidToUtc and LoginExpired all read the remembered result, and
 * ClearAuth forgets it.
 */
using System;
using System.Threading.Tasks;
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using RensaNor.App.DataModels;
using RensaNor.App.Services.Auth.Organization.AzureAd;
using RensaNor.App.Services.Navigation;
using RensaNor.App.UI.Views.Popups.SelectAuth;

namespace RensaNor.App.Services.Auth.Organization
{
    using Organization = RensaNor.App.DataModels.Organization;

    [ServiceAttribute(typeof(IOrganizationAuthService), ServiceLifetime.Singleton)]
    public class OrganizationAuthService : IOrganizationAuthService
    {
        private readonly IAzureAdService _azureAdService;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Null before the first sign-in and after ClearAuth; in that state LoginExpired is true
        /// and AuthToken is empty.
        /// </summary>
        private AzureAdSignInResult _latestSignInResult;

        public event EventHandler SignInStarting;

        public OrganizationAuthService(
            IAzureAdService azureAdService,
            INavigationService navigationService)
        {
            _azureAdService = azureAdService;
            _navigationService = navigationService;
        }

        public async Task<SignInResult> SignInWithLastUsedOrganizationAsync()
        {
            // Only a previous sign-in that had its organization attached can be repeated;
            // otherwise the status is Unknown.
            if (_latestSignInResult?.Organization == null)
            {
                return new SignInResult {Status = SignInStatus.Unknown};
            }

            return await SignInAsync(_latestSignInResult.Organization);
        }

        public async Task<SignInResult> SignInAsync(Organization organization = null)
        {
            if (organization == null)
            {
                organization = await SelectOrganization();
                if (organization == null)
                {
                    return new SignInResult {Status = SignInStatus.Canceled};
                }
            }

            // Reuse needs the same client ID, the same partner organization ID (two nulls count as
            // equal) and a token valid for more than another minute. A match whose last status was
            // not Success falls through to a fresh sign-in.
            if (organization.AuthSettingsAzureAd.ClientId == _latestSignInResult?.Organization?.AuthSettingsAzureAd.ClientId && 
                organization.SelectedPartner?.OrganizationId == _latestSignInResult?.Organization?.SelectedPartner?.OrganizationId && 
                !LoginExpired)
            {
                // Already signed in using these settings. Ignore.
                if (_latestSignInResult?.Status == SignInStatus.Success)
                {
                    return _latestSignInResult;
                }
            }

            SignInStarting?.Invoke(this, System.EventArgs.Empty);
            var result =
                await SignInAsync(GetPartnerOrCurrentClientId(organization), organization.AuthSettingsAzureAd.TenantId,
                    organization.UserName);
            // Attaching the organization lets the next reuse check and
            // SignInWithLastUsedOrganizationAsync compare against it.
            _latestSignInResult.Organization = organization;
            
            return result;
        }

        /// <summary>
        /// A selected partner's ClintId replaces the organization's client ID, but the tenant ID
        /// still comes from the organization.
        /// </summary>
        private string GetPartnerOrCurrentClientId(Organization organization)
        {
            if (organization.SelectedPartner == null)
            {
                return organization.AuthSettingsAzureAd.ClientId;
            }

            return organization.SelectedPartner.ClintId;
        }

        public async Task<SignInResult> SignInAsync(string clientId, string tenantId, string loginHint)
        {
            // Replaces the remembered result with whatever comes back, including Canceled or
            // AccessDenied, and the new result's Organization is unset.
            _latestSignInResult = await _azureAdService.SignInAsync(clientId, tenantId, loginHint);
            return _latestSignInResult;
        }

        public string AuthToken => _latestSignInResult == null
            ? string.Empty
            : _latestSignInResult.AuthToken;

        public DateTime? TokenValidToUtc => _latestSignInResult?.TokenValidToUtc;

        public void ClearAuth()
        {
            _latestSignInResult = null;
        }

        /// <summary>
        /// A token counts as expired 60 seconds early: one valid to 12:00:30 UTC is expired from
        /// 11:59:30. No remembered token also counts as expired.
        /// </summary>
        public bool LoginExpired =>
            TokenValidToUtc.HasValue 
                ? TokenValidToUtc.Value < DateTime.UtcNow + TimeSpan.FromSeconds(60) 
                : true;


        /// <summary>
        /// The popup flags here are the reverse of the personal flow's. A dismissed popup or an
        /// empty selection returns null.
        /// </summary>
        private async Task<Organization> SelectOrganization()
        {
            var popupResult = await _navigationService
                .ShowPopupAsync<SelectAuthenticationResult>(new SelectAuthPopup(true, false));

            return popupResult?.SelectedOrganization;
        }
    }

    public class SignInResult
    {
        public SignInStatus Status { get; set; }

        public string Name { get; set; }

        public string Username { get; set; }

        public string Role { get; set; }

        public Organization Organization { get; set; }

    }
}
