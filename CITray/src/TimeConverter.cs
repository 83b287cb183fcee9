/*
 * Turns a bound integer seconds value into a local date-time string for WPF binding, going through
 * UnixDateTime.SecondsToDateTime, and falls back to ProjectWindow.never for null, non-integer or
 * zero input.
 */
using System;
using System.Windows;
using System.Windows.Data;
using CI.Tray.Properties;
using System.Windows.Markup;
using System.Windows.Controls;

namespace CI.Tray {
    public class TimeConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter,System.Globalization.CultureInfo culture) {
            if (value == null || !(value is int))
                return ProjectWindow.never;

            int val = (int)value;
            // Zero is treated the same as a missing value.
            if (val == 0)
                return ProjectWindow.never;

            DateTime date = UnixDateTime.SecondsToDateTime(val);
            // Formatting uses CurrentUICulture, not the converter's culture argument.
            return date.ToLocalTime().ToString(System.Globalization.CultureInfo.CurrentUICulture);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture) {
                throw new System.NotImplementedException();
        }
    }
}
