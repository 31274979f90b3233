/*
 * A two-way WPF converter that negates a bool in both directions. Null or non-bool input is
 * treated as false, so it comes out true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace QuadaRo.Update.Converters
{
    public sealed class InvertBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Invert(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Invert(value);
        }

        private static bool Invert(object value)
        {
            // This is the default for null or non-bool input, which therefore converts to true.
            bool retVal = false;

            if (value is bool)
            {
                retVal = (bool)value;
            }
            else if (value is bool?)
            {
                retVal = ((bool?)value).GetValueOrDefault();
            }
            return !retVal;
        }
    }
}
