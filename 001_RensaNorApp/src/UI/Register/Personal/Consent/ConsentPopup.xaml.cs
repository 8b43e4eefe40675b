/*
 * Shows a consent popup whose view model comes from the app's service provider, with animation off
 * and background taps dismissing it.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.Register.Personal.Consent
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsentPopup : PopupPage
    {
        public ConsentPopup()
        {
            InitializeComponent();
            var vm = Startup.ServiceProvider.GetService<ConsentPopupModel>();
            BindingContext = vm;
            IsAnimationEnabled = false;
            // Tapping outside the popup closes it, so the user can leave without answering.
            CloseWhenBackgroundIsClicked = true;
        }
    }
}
