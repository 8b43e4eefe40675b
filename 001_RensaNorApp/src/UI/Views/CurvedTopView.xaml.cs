/*
 * Declares a reusable view whose layout comes from compiled XAML markup. It exposes three bindable
 * properties that a page can set or bind: an image source, a margin defaulting to 30 and a colour
 * defaulting to black. Each CLR property only reads and writes through its BindableProperty.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.Views 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CurvedTopView : ContentView 
    {
        /// <summary>
        /// With TwoWay as the default mode, a binding that names no mode also writes changes made
        /// on this view back to its source.
        /// </summary>
        public static readonly BindableProperty PrimaryImageSourceProperty = 
            BindableProperty.Create(nameof(PrimaryImageSource), typeof(ImageSource), typeof(CurvedTopView), default(ImageSource), BindingMode.TwoWay);

        public ImageSource PrimaryImageSource 
        {
            get => (ImageSource)GetValue(PrimaryImageSourceProperty);
            set => SetValue(PrimaryImageSourceProperty, value);
        }

        public static readonly BindableProperty BorderMarginProperty =
            BindableProperty.Create(nameof(BorderMargin), typeof(double), typeof(CurvedTopView), defaultValue: 30d, defaultBindingMode: BindingMode.TwoWay);
        
        public double BorderMargin
        {
            get => (double)GetValue(BorderMarginProperty);
            set => SetValue(BorderMarginProperty, value);
        }

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CurvedTopView), defaultValue: Color.Black, defaultBindingMode: BindingMode.TwoWay);
        
        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public CurvedTopView() 
        {
            // Builds the child elements declared in the XAML; without this call the view shows
            // nothing.
            InitializeComponent();
        }
    }
}
