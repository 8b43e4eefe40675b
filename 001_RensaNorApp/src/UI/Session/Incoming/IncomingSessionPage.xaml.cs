/*
 * Builds the page, takes its model from the app's service provider, binds to it and gives the
 * model a reference back to the page, which the model needs to close it.
 */
using RensaNor.App.DataModels;
using RensaNor.App.Fonts;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.Session.Incoming
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncomingSessionPage : ContentPage
    {
        public IncomingSessionPage()
        {
            InitializeComponent();

            var model = Startup.ServiceProvider.GetService<IncomingSessionPageModel>();
            BindingContext = model;
            model.CurrentPage = this;
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as IncomingSessionPageModel)?.ClosePage();
            // Returning true marks the back press as handled, so the platform does not pop the
            // page itself and closing is left to the model.
            return true;
        }
    }
}
