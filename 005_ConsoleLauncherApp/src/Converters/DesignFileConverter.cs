/*
 * WPF binding converter that turns a design file name into "tda" when it contains ".tda" anywhere
 * and into "veg" otherwise; ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Console_Launcher_App.Converters
{
    public class DesignFileConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string design = "veg";
            // The value is cast to string, so a non-string throws InvalidCastException and null
            // throws NullReferenceException; a name such as "a.tda.bak" also gives "tda".
            if (((string)value).Contains(".tda"))
                design = "tda";
            return design;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
