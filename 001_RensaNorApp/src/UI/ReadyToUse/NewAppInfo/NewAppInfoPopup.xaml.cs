/*
 * Shows a non-dismissable info popup whose OK button resets the signed-in state and sends the user
 * to registration. The page resolves its model from the app's service provider, and the model's
 * OkCommand clears user context and personal auth, closes the popup, then opens the register page.
 */
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Rg.Plugins.Popup.Pages;
using RensaNor.App.UI.Register;
using RensaNor.App.Services.Auth.Personal;
using RensaNor.App.Services.Navigation;
using RensaNor.App.Services.UserContext;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.ReadyToUse.NewAppInfo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewAppInfoPopup : PopupPage
	{
		public NewAppInfoPopup()
		{
			InitializeComponent();
			// Registered as transient, so each popup gets a fresh model and command.
			var model = Xamarin.Forms.Xaml.IServiceProviderExtensions.GetService<NewAppInfoPopupModel>(Startup.ServiceProvider);
			BindingContext = model;
			IsAnimationEnabled = false;
			// A background tap does not close the popup, so leaving it goes through OkCommand.
			CloseWhenBackgroundIsClicked = false;
		}
    }

    [Service(typeof(NewAppInfoPopupModel), ServiceLifetime.Transient)]
    public class NewAppInfoPopupModel
    {
		private readonly INavigationService _navigationService;
		private readonly IUserContext _userContext;
		private readonly IPersonalAuthService _personalAuthService;

		public Command OkCommand { get; set; }

		public NewAppInfoPopupModel(
			INavigationService navigationService,
			IUserContext userContext,
			IPersonalAuthService personalAuthService)
		{
			_navigationService = navigationService;
			_userContext = userContext;
			_personalAuthService = personalAuthService;

			OkCommand = new Command(async () => await Ok());
		}

		private async Task Ok()
		{
			// Both stores are cleared before navigating, so the register page opens with no
			// earlier user or auth data.
			await _userContext.Clear();
			_personalAuthService.Clear();
			await _navigationService.PopRgPopupAsync();
			// The popup is popped first so the register page is pushed onto the normal navigation
			// stack rather than beneath it.
			await _navigationService.PushAsync(new RegisterPage(true));
		}
    }
}
