/*
 * Shows the information popup, bound to an InformationPopupModel from Startup's provider, so
 * Startup.Init must have run; it opens without animation and closes on a background tap.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace RensaNor.App.UI.Register.Information
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InformationPopup : PopupPage
    {
        public InformationPopup()
        {
            InitializeComponent();
            var vm = Startup.ServiceProvider.GetService<InformationPopupModel>();
            BindingContext = vm;
            IsAnimationEnabled = false;
            CloseWhenBackgroundIsClicked = true;
        }
    }
}
