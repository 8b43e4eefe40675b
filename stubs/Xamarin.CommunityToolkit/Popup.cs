// Stand-in for Xamarin.CommunityToolkit's popups, which no registry serves for this build: a
// popup holds a view and a result; showing and dismissing it tell the platform through
// MessagingCenter, the way Forms asks the platform to show an alert.
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Converters")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Extensions")]

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(Content))]
    public abstract class BasePopup : VisualElement
    {
        public const string ShowSignalName = "Xamarin.CommunityToolkit.ShowPopup";
        public const string DismissSignalName = "Xamarin.CommunityToolkit.DismissPopup";

        private View _content;

        public View Content
        {
            get => _content;
            set
            {
                if (_content != null)
                {
                    _content.Parent = null;
                }

                _content = value;
                if (_content != null)
                {
                    _content.Parent = this;
                }

                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(BasePopup), Color.Default);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public Size Size { get; set; }
        public bool IsLightDismissEnabled { get; set; } = true;
        public LayoutOptions VerticalOptions { get; set; }
        public LayoutOptions HorizontalOptions { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Content != null)
            {
                SetInheritedBindingContext(Content, BindingContext);
            }
        }

        /// <summary>
        /// A tap outside the popup; it closes only when light dismiss is on.
        /// </summary>
        public void LightDismiss()
        {
            if (IsLightDismissEnabled)
            {
                DismissWithDefault();
            }
        }

        protected abstract void DismissWithDefault();
    }

    public class Popup<T> : BasePopup
    {
        private readonly TaskCompletionSource<T> _result = new TaskCompletionSource<T>();

        public Task<T> Result => _result.Task;

        public void Dismiss(T result)
        {
            if (_result.TrySetResult(result))
            {
                MessagingCenter.Send<BasePopup>(this, DismissSignalName);
            }
        }

        protected override void DismissWithDefault() => Dismiss(default);
    }

    public class Popup : Popup<object>
    {
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    using System.Linq;
    using Xamarin.CommunityToolkit.UI.Views;

    public static class NavigationExtensions
    {
        public static Task<T> ShowPopupAsync<T>(this INavigation navigation, Popup<T> popup)
        {
            popup.Parent = navigation.NavigationStack.LastOrDefault() ?? Application.Current.MainPage;
            MessagingCenter.Send<BasePopup>(popup, BasePopup.ShowSignalName);
            return popup.Result;
        }
    }
}

namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}

namespace Xamarin.CommunityToolkit.ObjectModel
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Unlike the toolkit's ObservableObject, this one has no SetProperty helper, so subclasses
    /// raise changes only through OnPropertyChanged.
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
