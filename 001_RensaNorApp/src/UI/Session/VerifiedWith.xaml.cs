/*
 * Xamarin.Forms view whose XAML is compiled at build time; it exposes a one-way bindable
 * SessionPart for parent bindings to fill.
 */
using RensaNor.App.Services.Session;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.Session
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerifiedWith : ContentView
    {
        /// <summary>
        /// Default is null, so the getter returns null until a binding or setter supplies a value.
        /// </summary>
        public static readonly BindableProperty SessionPartProperty = BindableProperty.Create("SessionPart", typeof(SessionPart), typeof(VerifiedWith), null, BindingMode.OneWay);

        public SessionPart SessionPart
        {
            get => (SessionPart)GetValue(SessionPartProperty);
            set => SetValue(SessionPartProperty, value);
        }

        public VerifiedWith()
        {
            // Builds the compiled XAML tree.
            InitializeComponent();
        }
    }
}
