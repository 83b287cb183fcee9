using System;
using System.Globalization;
using System.Windows.Data;
using CI.Tray.Properties;

namespace CI.Tray {
    /// <summary>
    /// Shows a stored integration status (the name the CI service writes) as its text from the
    /// ProjectWindow resources, where the status name is the key. A name without a text there is
    /// shown as it is; no status shows nothing.
    /// </summary>
    public class IntegrationStatusConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            string status = value as string;
            if (string.IsNullOrEmpty(status))
                return string.Empty;

            return ProjectWindow.ResourceManager.GetString(status) ?? status;
        }

        /// <summary>
        /// One-way only; this always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
