/*
 * Lists the ways the user can authenticate, as a popup view model: private e-ID methods and
 * organizations, including partners an organization can act for. The constructor builds the
 * organization list once from the user context. Two include flags, set by the caller, gate what is
 * shown, and the visibility properties are recomputed from them on every read. Either command
 * raises SelectionMade with the chosen method and, for organizations, the resolved organization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using RensaNor.App.DataModels;
using RensaNor.App.Services.Auth.Personal;
using RensaNor.App.Services.UserContext;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace RensaNor.App.UI.Views.Popups.SelectAuth
{
    [Service(typeof(SelectAuthViewModel), ServiceLifetime.Transient)]
    public class SelectAuthViewModel : ObservableObject
    {
        private readonly IPersonalAuthService _personalAuthService;
        private bool _includeOrganizationOptions;
        private bool _includePrivateOptions;

        public double RowHeight
        {
            get { return 80; }
        }
        public GridLength GridRowHeight
        {
            // The double converts implicitly to an absolute GridLength of 80, so both row
            // properties stay in step.
            get { return RowHeight; }
        }
        public IUserContext UserContext { get; }
        public Command<AuthMethod> PrivateAuthCommand { get; set; }
        public Command<OrganizationOption> OrganizationAuthCommand { get; set; }
        /// <summary>
        /// Raised once per command execution. No selection is made unless a handler is attached.
        /// </summary>
        public event EventHandler<SelectAuthenticationResult> SelectionMade;

        public bool IncludeOrganizationOptions
        {
            get { return _includeOrganizationOptions; }
            set
            {
                _includeOrganizationOptions = value;
                // The Show* and HasBoth* properties have no backing fields. Raising change for
                // them here is the only way bound views learn their new values.
                DoPropertyChanged();
            }
        }
        public bool IncludePrivateOptions
        {
            get { return _includePrivateOptions; }
            set
            {
                _includePrivateOptions = value;
                DoPropertyChanged();
            }
        }

        public bool ShowBankId
        {
            get
            {
                // Undefined means no method is fixed yet, so both providers show. With Undefined,
                // ShowBankId and ShowFreja are both true and so is ShowAllPrivate. With Freja,
                // only ShowFreja is true.
                return IncludePrivateOptions
                       && (_personalAuthService.PersonalAuthMethod == AuthMethod.BankId
                           || _personalAuthService.PersonalAuthMethod == AuthMethod.Undefined);
            }
        }
        public bool ShowFreja
        {
            get
            {
                return IncludePrivateOptions
                       && (_personalAuthService.PersonalAuthMethod == AuthMethod.Freja
                           || _personalAuthService.PersonalAuthMethod == AuthMethod.Undefined);
            }
        }
        public bool ShowPrivate
        {
            get { return ShowFreja || ShowBankId; }
        }
        public bool ShowAllPrivate
        {
            get { return ShowFreja && ShowBankId; }
        }
        public bool ShowOrganization
        {
            get
            {
                // The list is filled only in the constructor. Changes to it later are not
                // announced, so this value reaches the view only when DoPropertyChanged runs.
                return IncludeOrganizationOptions && OrganizationOptions.Any();
            }
        }

        public bool HasBothPrivateAndOrganization
        {
            get
            {
                return ShowPrivate && ShowOrganization;
            }
        }

        public string Title
        {
            get
            {
                return AppResources.SelectProviderTitle;
            }
        }
        public List<OrganizationOption> OrganizationOptions { get; set; }

        public SelectAuthViewModel(IUserContext userContext, IPersonalAuthService personalAuthService)
        {
            UserContext = userContext;
            _personalAuthService = personalAuthService;
            PrivateAuthCommand = new Command<AuthMethod>((authMethod) =>
            {
                SelectionMade?.Invoke(this, new SelectAuthenticationResult
                {
                    AuthenticationMethod = authMethod
                });
            });

            OrganizationAuthCommand = new Command<OrganizationOption>(OrganizationSelected);

            // The list must exist before PopulateOrganizationOptions appends to it.
            OrganizationOptions = new List<OrganizationOption>();
            PopulateOrganizationOptions();
        }

        /// <summary>
        /// Takes a snapshot of UserContext at construction. Each organization adds one option, then
        /// one option per partner id, in the same order. An organization with two partners yields
        /// three options.
        /// </summary>
        private void PopulateOrganizationOptions()
        {
            var organizations = UserContext.Organizations;
            foreach(var organization in organizations)
            {
                OrganizationOptions.Add(new OrganizationOption
                {
                    Id = organization.Id,
                    ImageUrl = organization.ImageUrl,
                    Name = organization.Name,
                });

                var partners = organization.PartnerIds;
                foreach(var partnerId in partners)
                {
                    var partner = UserContext.GetPartner(partnerId);
                    OrganizationOptions.Add(new OrganizationOption
                    {
                        Id = organization.Id,
                        ImageUrl = organization.ImageUrl,
                        Name = partner.Name,
                        PartnerId = partner.OrganizationId
                    });
                }
            }
        }

        private void DoPropertyChanged()
        {
            OnPropertyChanged(nameof(ShowBankId));
            OnPropertyChanged(nameof(ShowFreja));
            OnPropertyChanged(nameof(ShowPrivate));
            OnPropertyChanged(nameof(ShowAllPrivate));
            OnPropertyChanged(nameof(ShowOrganization));
            OnPropertyChanged(nameof(HasBothPrivateAndOrganization));
            OnPropertyChanged(nameof(Title));
        }
        private void OrganizationSelected(OrganizationOption organizationOption)
        {
            // Requires the Id to be known to UserContext.GetOrganization, which holds for options
            // built in PopulateOrganizationOptions.
            var organization = UserContext.GetOrganization(organizationOption.Id);
            if(organizationOption.IsOnBehalfOf)
            {
                // Relies on PartnerId having a value whenever IsOnBehalfOf is true; .Value on an
                // empty nullable throws InvalidOperationException. The chosen partner is stored on
                // the organization object itself before it is returned.
                organization.SelectedPartner = UserContext.GetPartner(organizationOption.PartnerId.Value);
            }
            SelectionMade?.Invoke(this, new SelectAuthenticationResult
            {
                AuthenticationMethod = AuthMethod.AzureAd,
                SelectedOrganization = organization
            });
        }

    }
}
