using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;
using Rg.Plugins.Popup.Controls;
using Rg.Plugins.Popup.Interfaces;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Services;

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
