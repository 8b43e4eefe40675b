/*
 * Shows a popup whose view model comes from the app's service provider, with no open or close
 * animation, which closes when its background is tapped; a tap gesture opens a fixed web address
 * in the system browser.
 */
using Microsoft.AppCenter.Analytics;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.Settings.Unregister
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnregisterPopup : PopupPage
    {
        public bool DialogResult { get; private set; }

        public UnregisterPopup()
        {
            InitializeComponent();
            // Resolved from the static provider, so Startup must have built it before this popup
            // is created.
            UnregisterPopupModel viewModel = Startup.ServiceProvider.GetService<UnregisterPopupModel>();
            BindingContext = viewModel;
            IsAnimationEnabled = false;
            CloseWhenBackgroundIsClicked = true ;
        }

        private async void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            await Browser.OpenAsync(Constants.BrarotixWebUrl);
        }
    }
}
