/*
 * Turns an agenda view model bound to a WPF element into a German status label by checking the
 * status for open, then closed, then deleted. A null value gives null. A status that matches none
 * of the three gives an empty string. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model;


namespace JALRINIX.Client.Converter
{
    public class AgendaStatusToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var vm = value as AgendaVM;

            var builder = new StringBuilder();

            // The checks run in a fixed order and the first match wins, so only one label is ever
            // appended.
            if (vm.Status.IsOpen())
            {
                builder.Append("Offen");
            }
            else if (vm.Status.IsClosed())
            {
                builder.Append("Erledigt");
            }
            else if (vm.Status.IsDeleted())
            {
                builder.Append("Gelöscht");
            }


            // If no status check matched, the builder is still empty and the result is an empty
            // string, not null.
            return builder.ToString().TrimEnd();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            throw new NotSupportedException();
        }

    }
}
