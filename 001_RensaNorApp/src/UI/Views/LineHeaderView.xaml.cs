/*
 * A XAML-compiled content view that exposes a bindable Header string for parent pages to set or
 * bind.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LineHeaderView : ContentView
    {
        /// <summary>
        /// Defaults to an empty string and binds one-way, so changes flow from the binding source
        /// into the view.
        /// </summary>
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(string), typeof(LineHeaderView), string.Empty, BindingMode.OneWay);

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public LineHeaderView()
        {
            InitializeComponent();
        }
    }
}
