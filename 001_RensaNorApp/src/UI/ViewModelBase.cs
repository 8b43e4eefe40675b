/*
 * Base for page view models: it attaches to one page, hides that page's navigation bar and, on
 * iOS, moves the bottom safe-area inset out of the page padding into BottomPaddingRemoved once the
 * insets are reported. The constructor builds the shared back, swipe, settings, info and close
 * commands, which act through the navigation service. On every appearance SubscribeToMessages runs
 * and the page type is logged. On every disappearance UnsubscribeFromMessages runs and
 * IsFirstAppear turns false, so subclasses pair their subscriptions with these two hooks.
 */
using System;
using System.Threading.Tasks;
using RensaNor.App.Services.Navigation;
using System.ComponentModel;
using RensaNor.App.Utils;
using Xamarin.Forms;
using RensaNor.App.Extensions;
using RensaNor.App.UI.Settings;
using RensaNor.App.UI.Register.Information;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.ObjectModel;
using Page = Xamarin.Forms.Page;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace RensaNor.App.UI
{
    public class ViewModelBase : ObservableObject
    {
        private Page _currentPage;

        protected readonly INavigationService _navigationService;
        private readonly ILogger<ViewModelBase> _logger;

        /// <summary>
        /// Compares the main display width, which is in pixels, with 640.
        /// </summary>
        public bool IsSmallDevice => DeviceDisplay.MainDisplayInfo.Width <= 640;
        public bool IsLightTheme => Application.Current.RequestedTheme != OSAppTheme.Dark;
        public Command InfoCommand { get; set; }
        public Command BackCommand { get; set; }
        public Command SwipeRightCommand { get; set; }
        public Command SettingsCommand { get; set; }
        public Command CloseCommand { get; set; }
        public Observable<bool> IsBusy { get; set; } = new Observable<bool>();
        public Color InfoButtonBackgroundColor
        {
            get { return IsLightTheme ? ResourceHelper.GetResource<Color>("Primary") : ResourceHelper.GetResource<Color>("Background2"); }
        }
        /// <summary>
        /// With no Environment preference stored, the empty default makes this false.
        /// </summary>
        public bool IsDevOrQa => Environment == "Development" || Environment == "QA";
        public string Environment => Preferences.Get("Environment", string.Empty);
        /// <summary>
        /// Stays true until the page first disappears, so it is true only during the first
        /// appearance.
        /// </summary>
        public bool IsFirstAppear { get; private set; } = true;

        public Observable<bool> ShowBackButton { get; set; } = new Observable<bool>(true);
        public Observable<bool> ShowSettingsButton { get; set; } = new Observable<bool>(false);
        public Observable<bool> ShowInfoButton { get; set; } = new Observable<bool>(false);
        public Observable<bool> ShowCloseButton { get; set; } = new Observable<bool>(false);
        public double BottomPaddingRemoved { get; set; }

        public Page CurrentPage
        {
            get => _currentPage;
            set
            {
                // A page can be attached only once, and a second set throws, so the handlers below
                // are never added twice.
                if (_currentPage != null)
                    throw new Exception("CurrentPage already set");

                _currentPage = value;
                _currentPage.Appearing += ViewIsAppearing;
                _currentPage.Disappearing += ViewIsDisappearing;
                _currentPage.PropertyChanged += _currentPage_PropertyChanged;

                NavigationPage.SetHasNavigationBar(_currentPage, false);
            }
        }

        private void _currentPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The handler removes itself on the first SafeAreaInsets change, so later inset
            // changes do not reapply the padding.
            if (e.PropertyName == "SafeAreaInsets")
            {
                _currentPage.PropertyChanged -= _currentPage_PropertyChanged;
                SetupiOSSafeArea();
            }
        }

        public ViewModelBase(INavigationService navigationService)
        {
            // SetupCommandHandlers is virtual and runs before the navigation service is stored and
            // before a subclass constructor body. The lambdas read _navigationService only when
            // they execute, but an override cannot rely on subclass fields that its own
            // constructor sets.
            SetupCommandHandlers();
            _navigationService = navigationService;
            _logger = Startup.ServiceProvider.GetService<ILogger<ViewModelBase>>();
        }

        private void SetupiOSSafeArea()
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // Example: a bottom inset of 34 sets BottomPaddingRemoved to 34 and gives the page
                // a bottom padding of 0, while the other three insets stay as page padding.
                var padding = _currentPage.On<iOS>().SafeAreaInsets();
                BottomPaddingRemoved = padding.Bottom;
                OnPropertyChanged(nameof(BottomPaddingRemoved));
                padding.Bottom = 0;
                _currentPage.Padding = padding;
            }
        }

        protected virtual void SetupCommandHandlers()
        {
            SwipeRightCommand = new Command(async () => await SwipeRight());
            BackCommand = new Command(async () => await GoBack());
            SettingsCommand = new Command(async () => await ShowSettings());
            InfoCommand = new Command(async () => await _navigationService.ShowRgPopupAsync(new InformationPopup()));
            CloseCommand = new Command(async () => await _navigationService.PopToReadyToUse());
        }
        private async Task SwipeRight()
        {
            // Swiping back is handled only on iOS; on other platforms the command does nothing.
            if (Device.RuntimePlatform != Device.iOS)
                return;

            await GoBack();
        }

        private async Task GoBack()
        {
            // Uses Observable's implicit conversion to bool, so a hidden back button also blocks
            // swipe-back.
            if (!ShowBackButton)
                return;

            await _navigationService.PopAsync(false);
        }

        private async Task ShowSettings()
        {
            await _navigationService.PushAsync(new SettingsPage());
        }

        protected virtual void ViewIsAppearing(object sender, EventArgs e)
        {
            SubscribeToMessages();
            if(CurrentPage != null)
                _logger.LogCustomInfo($"PageAppearing_{CurrentPage.GetType().Name}");
        }

        protected virtual void ViewIsDisappearing(object sender, EventArgs e)
        {
            IsFirstAppear = false;
            UnsubscribeFromMessages();
        }

        /// <summary>
        /// Empty by default; subclasses override it together with UnsubscribeFromMessages.
        /// </summary>
        protected virtual void SubscribeToMessages()
        {
        }

        protected virtual void UnsubscribeFromMessages()
        {
        }
    }
}
