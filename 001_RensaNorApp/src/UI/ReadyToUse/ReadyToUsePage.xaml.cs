/*
 * Builds the ready-to-use screen: it takes its page model from the app's service provider, binds
 * to it, and gives the model a reference back to this page.
 */
using RensaNor.App.Fonts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.ReadyToUse
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadyToUsePage : ContentPage
    {
        public ReadyToUsePage()
        {
            InitializeComponent();
            var readyToUsePageModel = Startup.ServiceProvider.GetService<ReadyToUsePageModel>();
            BindingContext = readyToUsePageModel;
            // Done after binding, so the page model can reach this page instance.
            readyToUsePageModel.CurrentPage = this;
        }


    }
}
