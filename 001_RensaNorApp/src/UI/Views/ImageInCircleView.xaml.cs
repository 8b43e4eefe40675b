/*
 * Draws an image inside a circle with a border. Bindable properties set the image, background,
 * diameter and border. Sizes for clipping and layout are computed from the measured width of
 * circleStack, an element defined in the XAML. When circleStack is resized, it is kept square and
 * change notifications for the computed values are raised so bindings read them again. Changing
 * CircleDiameter or LogoImageSource raises the same notifications.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageInCircleView : ContentView
    {
        public static readonly BindableProperty LogoImageSourceProperty = BindableProperty.Create(
            nameof(LogoImageSource), typeof(ImageSource), typeof(ImageInCircleView), default(ImageSource));

        public static readonly BindableProperty CircleBackgroundProperty = BindableProperty.Create(
            nameof(CircleBackground), typeof(Color), typeof(ImageInCircleView), Color.Transparent);

        public static readonly BindableProperty CircleDiameterProperty = BindableProperty.Create(
            nameof(CircleDiameter), typeof(double), typeof(ImageInCircleView), 150.0);

        public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create(
            nameof(BorderThickness), typeof(double), typeof(ImageInCircleView), 2.0);

        public static readonly BindableProperty BorderMarginProperty = BindableProperty.Create(
            nameof(BorderMargin), typeof(double), typeof(ImageInCircleView), 0.0);

        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            nameof(BorderColor), typeof(Color), typeof(ImageInCircleView), Color.Black);

        public ImageSource LogoImageSource
        {
            get => (ImageSource)GetValue(LogoImageSourceProperty);
            set => SetValue(LogoImageSourceProperty, value);
        }

        public Color CircleBackground
        {
            get => (Color)GetValue(CircleBackgroundProperty);
            set => SetValue(CircleBackgroundProperty, value);
        }

        public double CircleDiameter
        {
            get => (double)GetValue(CircleDiameterProperty);
            set => SetValue(CircleDiameterProperty, value);
        }

        public double BorderThickness
        {
            get => (double)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        public double BorderMargin
        {
            get => (double)GetValue(BorderMarginProperty);
            set => SetValue(BorderMarginProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        /// <summary>
        /// The image fits inside the border and margin on both sides. For example, width 150,
        /// thickness 2 and margin 0 give 150 - 4 = 146.
        /// </summary>
        public double ImageDiameter => circleStack.Width - (2 * BorderThickness + 2 * BorderMargin);
        /// <summary>
        /// This is half the width inside the border, minus half a unit. With width 150 and
        /// thickness 2 it is 73 - 0.5 = 72.5.
        /// </summary>
        public double ClipRadius => (circleStack.Width - 2 * BorderThickness) / 2 - 0.5;
        /// <summary>
        /// With an image diameter of 146 this gives about 41.7.
        /// </summary>
        public double CircleMargin => this.ImageDiameter / 3.5;
        /// <summary>
        /// The center is in the image's own coordinates, so a diameter of 146 gives (73, 73).
        /// </summary>
        public Point ImageCenter => new Point(ImageDiameter / 2, ImageDiameter / 2);
        public bool IsFontImage => LogoImageSource is FontImageSource;


        public ImageInCircleView()
        {
            InitializeComponent();
            // Every computed value depends on circleStack.Width, so they are refreshed each time
            // circleStack is resized.
            circleStack.SizeChanged += CircleStack_SizeChanged;
        }

        private void CircleStack_SizeChanged(object sender, EventArgs e)
        {
            // Height decides the size: only the width request is changed to match it, which keeps
            // the stack square.
            if (circleStack.Width != circleStack.Height)
            {
                circleStack.WidthRequest = circleStack.Height;
            }
            UpdateProperties();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Changes to the border properties do not trigger a refresh here. Computed values that
            // use them update only on the next size change.
            if(propertyName == CircleDiameterProperty.PropertyName || propertyName == LogoImageSourceProperty.PropertyName)
            {
                UpdateProperties();
            }
        }

        /// <summary>
        /// Raising these names makes bindings read the computed getters again. These calls come
        /// back through the OnPropertyChanged override, but none of the names pass its check, so
        /// this does not recurse.
        /// </summary>
        private void UpdateProperties()
        {
            OnPropertyChanged(nameof(ImageDiameter));
            OnPropertyChanged(nameof(ClipRadius));
            OnPropertyChanged(nameof(ImageCenter));
            OnPropertyChanged(nameof(IsFontImage));
            OnPropertyChanged(nameof(CircleMargin));
        }
    }
}
