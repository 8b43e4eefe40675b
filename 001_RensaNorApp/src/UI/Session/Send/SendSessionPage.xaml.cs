/*
 * Builds the page, binds it to a view model taken from the app's service provider, gives that
 * model a reference back to the page, and sends back-button presses to the model.
 */
using RensaNor.App.Fonts;
using RensaNor.App.UI.Session.Send;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;

namespace RensaNor.App.UI.Session.Send
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendSessionPage
    {
        public SendSessionPage()
        { 
            InitializeComponent();
            var model = Startup.ServiceProvider.GetService<SendSessionPageModel>();
            BindingContext = model;
            model.CurrentPage = this;
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as SendSessionPageModel)?.ClosePage();
            // Returning true marks the back press as handled, so the default navigation is skipped
            // and closing is left to ClosePage.
            return true;
        }
    }

}
