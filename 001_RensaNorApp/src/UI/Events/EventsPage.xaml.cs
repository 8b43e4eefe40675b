/*
 * Builds the events page from its XAML, then takes its page model from the app's shared service
 * provider and links page and model both ways.
 */
using RensaNor.App.UI.Events.DataModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.Events
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventsPage : ContentPage
    {
        public EventsPage()
        {
            InitializeComponent();

            var viewModel = Startup.ServiceProvider.GetService<EventsPageModel>();

            this.BindingContext = viewModel;
            // The model also gets a reference back to this page.
            viewModel.CurrentPage = this;
        }
    }
}
