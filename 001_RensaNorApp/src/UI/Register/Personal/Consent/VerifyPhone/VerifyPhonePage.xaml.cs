/*
 * Creates a page bound to a VerifyPhonePageModel from the service provider, gives that model a
 * reference back to the page, and focuses theEntry whenever the page appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.Register.Personal.Consent.VerifyPhone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerifyPhonePage : ContentPage
    {
        public VerifyPhonePage()
        {
            InitializeComponent();
            var model = Startup.ServiceProvider.GetService<VerifyPhonePageModel>();
            BindingContext = model;
            model.CurrentPage = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, not just the first, so focus also returns to the
            // entry when the user navigates back to this page.
            this.theEntry.SetFocus();
        }
    }
}
