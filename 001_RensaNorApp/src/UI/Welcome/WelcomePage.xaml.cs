using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Handyman.DependencyInjection;
using RensaNor.App.UI.Register;
using RensaNor.App.Services.Navigation;

namespace RensaNor.App.UI.Welcome
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : ContentPage
    {
        public WelcomePage()
        {
            InitializeComponent();

            // Resolved from the shared Startup.ServiceProvider; because WelcomePageModel is
            // registered as transient, each new WelcomePage gets its own model instance.
            var vm = Xamarin.Forms.Xaml.IServiceProviderExtensions.GetService<WelcomePageModel>(Startup.ServiceProvider);

            BindingContext = vm;

            // The model gets a reference back to this page only after it has become the binding
            // context.
            vm.CurrentPage = this;
        }
    }

    [Service (typeof(WelcomePageModel), ServiceLifetime.Transient)]
    public class WelcomePageModel : ViewModelBase
    {
        public Command GetStartedCommand { get; set; }

        public WelcomePageModel(INavigationService navigationService):base(navigationService)
        {
        }

        protected override void SetupCommandHandlers()
        {
            base.SetupCommandHandlers();

            GetStartedCommand = new Command(async () =>
            {
                // Each execution pushes a new RegisterPage onto the navigation stack, passing true
                // to its constructor.
                await _navigationService.PushAsync(new RegisterPage(true));
            });
        }
    }
}
