/*
 * Builds the registration page, binds it to a view model from the app's service provider, then
 * gives that model this page and its starting personal mode.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.Register
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RegisterPage : ContentPage
	{
	    public RegisterPage(bool initWithPersonal = true)
	    {
		    InitializeComponent ();
		    var viewModel = Startup.ServiceProvider.GetService <RegisterPageModel>();
		    BindingContext = viewModel;
		    viewModel.CurrentPage = this;
		    // Personal mode starts on unless the caller passes false.
		    viewModel.IsPersonalMode.Value = initWithPersonal;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}
	}
}
