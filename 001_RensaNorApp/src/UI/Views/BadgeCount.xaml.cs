/*
 * Shows a count badge that is hidden when the count is not positive. Each change of Count runs
 * OnPropertyChanged, which toggles mainGrid and writes the number into theLabel.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BadgeCount : ContentView
    {
        public static readonly BindableProperty CountProperty = BindableProperty.Create(
            nameof(BadgeCount.Count),
            typeof(int),
            typeof(BadgeCount),
            defaultValue: 0,
            BindingMode.OneWay,
            validateValue: null,
            propertyChanged: null);

        public int Count
        {
            get => (int)GetValue(CountProperty);
            set => SetValue(CountProperty, value);
        }

        /// <summary>
        /// Worked out on each read with the same test that hides mainGrid.
        /// </summary>
        public bool HasCount => Count > 0;

        public BadgeCount() => InitializeComponent();

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(this.Count))
            {
                // For example, Count 0 or -3 hides the grid, while 4 shows it with the label text
                // "4". The text is updated even while hidden.
                mainGrid.IsVisible = Count > 0;
                theLabel.Text = Count.ToString();
            }
        }
    }
}
