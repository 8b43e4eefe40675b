/*
 * Defines a reusable content view whose header, description, left icon text, style and size, right
 * image and command are bindable properties, so a page can set or bind each one. Each CLR property
 * only reads or writes its matching BindableProperty store, so values from bindings and from code
 * end up in the same place. The constructor builds the view's content from its XAML.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityView : ContentView
    {
        /// <summary>
        /// The default is String.Empty rather than null, so the getter returns an empty string
        /// until a value is set. OneWay means changes flow only from the binding source into the
        /// view.
        /// </summary>
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(
            nameof(Header), typeof(string), typeof(ActivityView),
            String.Empty, BindingMode.OneWay);

        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(
            nameof(Description), typeof(string), typeof(ActivityView),
            String.Empty, BindingMode.OneWay);
        
        public static readonly BindableProperty LeftIconTextProperty = BindableProperty.Create(
            nameof(LeftIconText), typeof(string), typeof(ActivityView),
            String.Empty, BindingMode.OneWay);
        
        /// <summary>
        /// The null default leaves the icon without a style of its own until one is supplied.
        /// </summary>
        public static readonly BindableProperty LeftIconStyleProperty =
            BindableProperty.Create(
                nameof(LeftIconStyle), typeof(Style), typeof(ActivityView),
                null, BindingMode.OneWay);
        
        /// <summary>
        /// The declared type is double, so the default is written as 26.0; an int literal would not
        /// match the property type.
        /// </summary>
        public static readonly BindableProperty LeftIconSizeProperty =
            BindableProperty.Create(
                nameof(LeftIconSize), typeof(double), typeof(ActivityView),
                26.0, BindingMode.OneWay);
        
        public static readonly BindableProperty RightImageSourceProperty =
            BindableProperty.Create(
                nameof(RightImageSource), typeof(ImageSource), typeof(ActivityView),
                null, BindingMode.OneWay);
        
        /// <summary>
        /// The type is the concrete Command class, so a bound value must be a Command or a subclass
        /// of it, not just any ICommand.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(
                nameof(Command), typeof(Command), typeof(ActivityView),
                null, BindingMode.OneWay);
        
        public string Header
        {
            // The cast holds because BindableProperty checks each assigned value against the
            // declared string type.
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }
        
        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }
        
        public string LeftIconText
        {
            get => (string)GetValue(LeftIconTextProperty);
            set => SetValue(LeftIconTextProperty, value);
        }
        
        public Style LeftIconStyle
        {
            get => (Style)GetValue(LeftIconStyleProperty);
            set => SetValue(LeftIconStyleProperty, value);
        }
        
        public double LeftIconSize
        {
            get => (double)GetValue(LeftIconSizeProperty);
            set => SetValue(LeftIconSizeProperty, value);
        }
        
        public ImageSource RightImageSource
        {
            get => (ImageSource)GetValue(RightImageSourceProperty);
            set => SetValue(RightImageSourceProperty, value);
        }
        
        public Command Command
        {
            get => (Command)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public ActivityView()
        {
            // Builds the view's content from its XAML, which the XamlCompilation attribute has
            // compiled at build time.
            InitializeComponent();
        }
    }
}
