/*
 * Implements a two-segment toggle where the left segment stands for IsOn true and the right for
 * false. Taps and outside changes to IsOn both end in SelectLeftButton or SelectRightButton. When
 * the state differs, these only set IsOn, and the resulting OnPropertyChanged call re-enters them
 * with the new state. That second pass recolours the frames and labels and executes
 * SelectionChangedCommand with IsOn. Colours, texts and the command are bindable properties whose
 * bindings default to one way, and two colour defaults depend on the device theme.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwitchButton : ContentView
    {
        /// <summary>
        /// Recomputed on each read, but its only readers are static field initializers, so the
        /// theme-dependent defaults below are fixed by the theme in effect when the type is first
        /// initialized; Application.Current must already be set by then.
        /// </summary>
        private static bool _isLightMode => Application.Current.RequestedTheme != OSAppTheme.Dark;

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public Color UnselectedColor
        {
            get => (Color)GetValue(UnselectedColorProperty);
            set => SetValue(UnselectedColorProperty, value);
        }

        public Color UnselectedTextColor
        {
            get => (Color)GetValue(UnselectedTextColorProperty);
            set => SetValue(UnselectedTextColorProperty, value);
        }

        public Color SelectedTextColor
        {
            get => (Color)GetValue(SelectedTextColorProperty);
            set => SetValue(SelectedTextColorProperty, value);
        }

        /// <summary>
        /// For example, with the SelectedTextColor default of white, a light theme gives a #02B8F1
        /// fill with white text, and a dark theme gives a black fill with white text.
        /// </summary>
        public static readonly BindableProperty SelectedColorProperty =
        BindableProperty.Create("SelectedColor",
                                typeof(Color),
                                typeof(SwitchButton),
                                defaultValue: _isLightMode
                                                ? Color.FromHex("#02B8F1")
                                                : Color.Black,
                                defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty UnselectedColorProperty =
        BindableProperty.Create("UnselectedColor",
                                typeof(Color),
                                typeof(SwitchButton),
                                defaultValue: Color.Transparent,
                                defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Defaults to black text in a light theme and white text in a dark one, drawn over the
        /// transparent unselected fill.
        /// </summary>
        public static readonly BindableProperty UnselectedTextColorProperty =
        BindableProperty.Create("UnselectedTextColor",
                                typeof(Color),
                                typeof(SwitchButton),
                                defaultValue: _isLightMode ? Color.Black : Color.White,
                                defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty SelectedTextColorProperty =
        BindableProperty.Create("SelectedTextColor",
                                typeof(Color),
                                typeof(SwitchButton),
                                defaultValue: Color.White,
                                defaultBindingMode: BindingMode.OneWay);

        public string OnButtonText
        {
            get => (string)GetValue(OnButtonTextProperty);
            set => SetValue(OnButtonTextProperty, value);
        }

        public static readonly BindableProperty OnButtonTextProperty =
            BindableProperty.Create("OnButtonText",
                                    typeof(string),
                                    typeof(SwitchButton),
                                    string.Empty,
                                    defaultBindingMode: BindingMode.OneWay);


        public string OffButtonText
        {
            get => (string)GetValue(OffButtonTextProperty);
            set => SetValue(OffButtonTextProperty, value);
        }

        public static readonly BindableProperty OffButtonTextProperty =
            BindableProperty.Create("OffButtonText",
                                    typeof(string),
                                    typeof(SwitchButton),
                                    string.Empty,
                                    defaultBindingMode: BindingMode.OneWay);

        public ICommand SelectionChangedCommand
        {
            get => (ICommand)GetValue(SelectionChangedCommandProperty);
            set => SetValue(SelectionChangedCommandProperty, value);
        }

        /// <summary>
        /// With no command bound, selection changes only restyle, because both selection methods
        /// call Execute through a null-conditional.
        /// </summary>
        public static readonly BindableProperty SelectionChangedCommandProperty =
        BindableProperty.Create("SelectionChangedCommand",
                                typeof(ICommand),
                                typeof(SwitchButton),
                                 defaultValue: null,
                                 defaultBindingMode: BindingMode.OneWay);

        public bool IsOn
        {
            get => (bool)GetValue(IsOnProperty);
            set => SetValue(IsOnProperty, value);
        }

        /// <summary>
        /// True means the left segment is selected and false means the right one.
        /// </summary>
        public static readonly BindableProperty IsOnProperty =
            BindableProperty.Create("IsOn",
                                    typeof(bool),
                                    typeof(SwitchButton),
                                    defaultValue: true,
                                    defaultBindingMode: BindingMode.OneWay);
       
        /// <summary>
        /// The selection methods recolour leftFrame, leftLabel, rightFrame and rightLabel, so they
        /// depend on InitializeComponent having run first.
        /// </summary>
        public SwitchButton() => InitializeComponent();
        
        /// <summary>
        /// This keeps the visuals in step when IsOn is set from outside, such as by a binding or
        /// code. A tap that changes IsOn only sets it, and the buttons are restyled through here.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Changes to other properties, colours included, do not restyle here; new colours show
            // only at the next selection.
            if (propertyName == IsOnProperty.PropertyName)
            {
                if (IsOn)
                    SelectLeftButton();
                else
                    SelectRightButton();
            }
        }

        void LeftButtonTapped(object sender, System.EventArgs e) => SelectLeftButton();

        void SelectLeftButton()
        {
            if (!IsOn)
            {
                // Setting IsOn comes back here through OnPropertyChanged, which restyles and runs
                // the command once.
                IsOn = true;
                return;
            }

            // Reached only with IsOn already true, either on the re-entry after IsOn was set or
            // when the left side is tapped while already selected; in that second case the colours
            // are reapplied and the command runs again with true.
            leftFrame.BackgroundColor = SelectedColor;
            leftLabel.TextColor = SelectedTextColor;
            rightFrame.BackgroundColor = UnselectedColor;
            rightLabel.TextColor = UnselectedTextColor;
            // The command gets the current state as its parameter, which is always true on this
            // path.
            SelectionChangedCommand?.Execute(IsOn);
        }

        void RightButtonTapped(object sender, System.EventArgs e) => SelectRightButton();

        void SelectRightButton()
        {
            if (IsOn)
            {
                // As in SelectLeftButton, the change comes back here.
                IsOn = false;
                return;
            }

            // Mirrors the left case with the roles swapped: the right frame takes the selected
            // fill and the left one the unselected fill.
            leftFrame.BackgroundColor = UnselectedColor;
            leftLabel.TextColor = UnselectedTextColor;
            rightFrame.BackgroundColor = SelectedColor;
            rightLabel.TextColor = SelectedTextColor;
            // Always executes with false here, including when the right side is tapped while
            // already selected.
            SelectionChangedCommand?.Execute(IsOn);
        }
    }
}
