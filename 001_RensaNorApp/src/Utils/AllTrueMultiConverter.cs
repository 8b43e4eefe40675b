/*
 * Turns several bound values into one bool that is true only when every value is a bool and true.
 * An empty array gives true.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace RensaNor.App.Utils
{
    public class AllTrueMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null array, or a target type that cannot take a bool, gives false.
            if (values is null || !targetType.IsAssignableFrom(typeof(bool)))
                return false;

            foreach (object value in values)
            {
                bool result;

                if (value is bool)
                    result = (bool)value;
                else
                    return false;

                if (!result)
                    return false;
            }

            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Pushing back true sets every source to true. False or a non-bool gives null, so no
            // source is updated.
            if (value is bool result 
                && !targetTypes.Any(t => !t.IsAssignableFrom(typeof(bool))))
            {
                if(result)
                    return targetTypes.Select(t => (object)true).ToArray();
            }

            return null;
        }
    }
}
