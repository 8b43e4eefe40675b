/*
 * Backs a consent popup with three commands: cancel closes the popup, more info opens the data
 * protection page under the base web URL in the browser, and agree records consent on the shared
 * user context, closes the popup, then pushes the phone verification page.
 */
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using RensaNor.App.Services.Navigation;
using RensaNor.App.Services.UserContext;
using RensaNor.App.UI.Register.Personal.Consent.VerifyPhone;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RensaNor.App.UI.Register.Personal.Consent
{
    /// <summary>
    /// Registered as transient, so each resolution builds its own set of commands.
    /// </summary>
    [Service(typeof(ConsentPopupModel), ServiceLifetime.Transient)]
    public class ConsentPopupModel
    {
        private readonly INavigationService _navigationService;
        private readonly IUserContext _userContext;

        public Command CancelCommand { get; set; }
        public Command MoreInfoCommand { get; set; }
        public Command AgreeCommand { get; set; }

        public ConsentPopupModel(INavigationService navigationService, IUserContext userContext)
        {
            _navigationService = navigationService;
            _userContext = userContext;

            CancelCommand = new Command(async () => await _navigationService.PopRgPopupAsync());
            
            MoreInfoCommand = new Command(async () => await Browser.OpenAsync(Constants.BrarotixWebUrl + "/dataskydd"));
            
            AgreeCommand = new Command(async () => await Agree());

        }

        private async Task Agree()
        {
            // Consent is recorded first, so it stays set even if either navigation call then
            // fails.
            _userContext.ConsentAccepted = true;
            await _navigationService.PopRgPopupAsync();
            await _navigationService.PushAsync(new VerifyPhonePage());
        }
    }
}
