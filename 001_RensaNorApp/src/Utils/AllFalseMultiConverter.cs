using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace RensaNor.App.Utils
{
    /// <summary>
    /// Yields true only when every value is a bool and all are false. An empty array gives true.
    /// </summary>
    public class AllFalseMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A target type that cannot take a bool gets false rather than an exception.
            if (values is null || !targetType.IsAssignableFrom(typeof(bool)))
                return false;

            foreach (object value in values)
            {
                bool result;

                if (value is bool)
                    result = (bool)value;
                else
                    return false;

                if (result)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Only a true value pushed back is passed on, as false to every source. Anything else
        /// returns null, so no source is updated.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            if (value is bool result 
                && !targetTypes.Any(t => !t.IsAssignableFrom(typeof(bool))))
            {
                if(result)
                    return targetTypes.Select(t => (object)false).ToArray();
            }

            return null;
        }
    }
}
