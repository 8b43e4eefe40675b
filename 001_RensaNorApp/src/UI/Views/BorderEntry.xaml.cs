/*
 * Defines a reusable text input view whose settings are bindable properties, so a page can bind a
 * prefix text or icon, keyboard, placeholder, length limit, OTP mode and the text itself. The
 * compiled XAML builds the layout and the two inner entries, noBorderEntry and otpEntry, when the
 * constructor runs. A derived HasPrefix flag is announced again after every property change so
 * that bindings on it stay current. SetFocus chooses which inner entry receives focus.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RensaNor.App.Extensions;

namespace RensaNor.App.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BorderEntry : ContentView
    {
        public static readonly BindableProperty PrefixProperty = BindableProperty.Create(nameof(Prefix), typeof(string), typeof(BorderEntry), string.Empty, BindingMode.OneWay);
        /// <summary>
        /// Text is the only two-way property here, so edits made in the view flow back to the bound
        /// source; all the others only flow from the source into the control.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(BorderEntry), string.Empty, BindingMode.TwoWay);
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(BorderEntry), Keyboard.Default, BindingMode.OneWay);
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(BorderEntry), 0, BindingMode.OneWay);
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(BorderEntry), string.Empty, BindingMode.OneWay);
        public static readonly BindableProperty IsOtpProperty = BindableProperty.Create(nameof(IsOtp), typeof(bool), typeof(BorderEntry), false, BindingMode.OneWay);
        public static readonly BindableProperty PrefixIconImageSourceProperty = BindableProperty.Create(nameof(PrefixIconImageSource), typeof(ImageSource), typeof(BorderEntry), null, BindingMode.OneWay);
        public static readonly BindableProperty PrefixTappedCommandProperty = BindableProperty.Create(nameof(PrefixTappedCommand), typeof(ICommand), typeof(BorderEntry), null, BindingMode.OneWay);

        public string Prefix
        {
            get => (string)GetValue(PrefixProperty);
            set => SetValue(PrefixProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }

        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public bool IsOtp
        {
            get => (bool)GetValue(IsOtpProperty);
            set => SetValue(IsOtpProperty, value);
        }

        public ImageSource PrefixIconImageSource
        {
            get => (ImageSource)GetValue(PrefixIconImageSourceProperty);
            set => SetValue(PrefixIconImageSourceProperty, value);
        }
        public ICommand PrefixTappedCommand
        {
            get => (ICommand)GetValue(PrefixTappedCommandProperty);
            set => SetValue(PrefixTappedCommandProperty, value);
        }

        /// <summary>
        /// True when Prefix passes the HasValue check or an icon source is set; either one alone
        /// counts as having a prefix.
        /// </summary>
        public bool HasPrefix => Prefix.HasValue() || PrefixIconImageSource != null;

        public BorderEntry()
        {
            // Builds the XAML layout, which creates the noBorderEntry and otpEntry fields that
            // SetFocus reads.
            InitializeComponent();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // ReSharper disable once ExplicitCallerInfoArgument
            base.OnPropertyChanged(propertyName);
            // HasPrefix has no bindable property of its own, so it is announced after every
            // property change, whichever property changed. Without this, views bound to it would
            // not update when Prefix or the icon changes.
            base.OnPropertyChanged(nameof(HasPrefix));
        }

        public void SetFocus()
        {
            // The plain entry wins while it is visible; otherwise focus goes to the OTP entry
            // without checking whether that entry is visible.
            if (noBorderEntry.IsVisible)
            {
                noBorderEntry.Focus();
                return;
            }

            otpEntry.Focus();
        }
    }
}
