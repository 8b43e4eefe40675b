/*
 * Resolves the page's model from the app's service provider, binds it, and hands the model this
 * page; each time the page appears, focus moves to the entry.
 */
using RensaNor.App.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.Session.Create
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateSessionPage : ContentPage
    {
        /// <inheritdoc />
        public CreateSessionPage()
        {
            InitializeComponent();

            var model = Startup.ServiceProvider.GetService<CreateSessionPageModel>();

            BindingContext = model;

            // Set after binding, so the model holds a reference to the page showing it.
            model.CurrentPage = this;
        }

        /// <inheritdoc />
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Set focus when we're ready
            theEntry.SetFocus();
        }
    }
}
