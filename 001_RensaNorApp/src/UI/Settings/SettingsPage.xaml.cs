/*
 * Builds the settings page from compiled XAML and binds it to a model taken from the startup
 * service provider.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.Settings
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : ContentPage
	{
		public SettingsPage()
		{
			InitializeComponent();

            var model = Startup.ServiceProvider.GetService<SettingsPageModel>();

			BindingContext = model;
            // Gives the model a reference back to this page.
            model.CurrentPage = this;
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
