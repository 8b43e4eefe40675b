/*
 * A view model for an information popup, registered transiently so each request gets a new
 * instance. It exposes the app version, the user's registration state and an environment name read
 * from preferences, plus commands that close the popup or open a web page in the browser.
 */
using System;
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using RensaNor.App.Services.Navigation;
using RensaNor.App.Services.UserContext;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RensaNor.App.UI.Register.Information
{
    [Service(typeof(InformationPopupModel), ServiceLifetime.Transient)]
    public class InformationPopupModel
    {
        private readonly INavigationService _navigationService;
        private readonly IUserContext _userContext;

        /// <summary>
        /// Joins version and build with a dot: version "1.2" and build "45" give "1.2.45".
        /// </summary>
        public string Version => VersionTracking.CurrentVersion + "." + VersionTracking.CurrentBuild;
        public bool IsRegistered => _userContext.IsRegistered;
        /// <summary>
        /// The comparison is exact and case-sensitive, so with no stored Environment preference the
        /// value is empty and this is false.
        /// </summary>
        public bool IsDevOrQa => Environment == "Development" || Environment == "QA";
        public string Environment => Preferences.Get("Environment", string.Empty);

        public Command CancelCommand { get; set; }
        public Command HomepageCommand { get; set; }

        public InformationPopupModel(INavigationService navigationService, IUserContext userContext)
        {
            _navigationService = navigationService;
            _userContext = userContext;

            CancelCommand = new Command(async () =>
            {
                await _navigationService.PopRgPopupAsync();
            });

            HomepageCommand = new Command(async () =>
            {
                await Browser.OpenAsync(Constants.BrarotixWebUrl);
            });
        }
    }
}
