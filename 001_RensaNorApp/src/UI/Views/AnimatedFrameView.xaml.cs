/*
 * Shows its content for a few seconds and then fades it out whenever Visible becomes true.
 * OnPropertyChanged watches Visible and starts FadeOut. FadeOut shows the view at full opacity,
 * waits 3 seconds, fades theView to zero over 500 ms, then hides the view and sets Visible back to
 * false.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnimatedFrameView : ContentView
    {
        public static readonly BindableProperty MessageProperty = BindableProperty.Create(
            nameof(Message),
            typeof(string), typeof(AnimatedFrameView),
            defaultValue: string.Empty,
            BindingMode.OneWay,
            validateValue: null,
            propertyChanged: null);

        public static readonly BindableProperty VisibleProperty = BindableProperty.Create(
            nameof(Visible),
            typeof(bool), typeof(AnimatedFrameView),
            defaultValue: false,
            BindingMode.OneWay,
            validateValue: null,
            propertyChanged: null);

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public bool Visible
        {
            get => (bool)GetValue(VisibleProperty);
            set => SetValue(VisibleProperty, value);
        }

        public AnimatedFrameView() => InitializeComponent();

        /// <summary>
        /// Stays void to match the override, so the fade carries on after the property setter has
        /// already returned.
        /// </summary>
        protected override async void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == AnimatedFrameView.VisibleProperty.PropertyName && Visible)
            {
                // Get visible
                await FadeOut();
            }
        }

        private async Task FadeOut()
        {
            this.IsVisible = true;
            // Opacity goes back to 1 because the previous run left theView faded to 0.
            theView.Opacity = 1;
            await Task.Delay(TimeSpan.FromSeconds(3));
            await theView.FadeTo(0, 500);
            this.IsVisible = false;
            // Resetting Visible lets a later true assignment count as a change; the callback this
            // raises sees false and does not fade again.
            Visible = false;
        }
    }
}
