// Stand-in for the Xamarin.CommunityToolkit converters that CommonStyles.xaml names, and its
// ImageResource markup extension.
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.CommunityToolkit.Converters
{
    public abstract class OneWayConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class InvertedBoolConverter : IValueConverter
    {
        /// <summary>
        /// A value that is not a bool, null included, converts to true in this stub, where
        /// Xamarin.CommunityToolkit throws an ArgumentException instead.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    public class IsNullOrEmptyConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value == null || (value is string s && s.Length == 0) || (value is IEnumerable e && !e.GetEnumerator().MoveNext());
    }

    public class IsNotNullOrEmptyConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            !(bool)new IsNullOrEmptyConverter().Convert(value, targetType, parameter, culture);
    }

    public class IntToBoolConverter : OneWayConverter
    {
        /// <summary>
        /// A value that is not an int gives false in this stub, where the toolkit throws an
        /// ArgumentException.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is int i && i != 0;
    }

    public class NotEqualConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            !(value?.ToString() ?? string.Empty).Equals(parameter?.ToString() ?? string.Empty);
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    [ContentProperty(nameof(Id))]
    public class ImageResourceExtension : IMarkupExtension<ImageSource>
    {
        public string Id { get; set; }

        public ImageSource ProvideValue(IServiceProvider serviceProvider) =>
            Id == null ? null : ImageSource.FromResource(Id, Application.Current?.GetType().Assembly);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
