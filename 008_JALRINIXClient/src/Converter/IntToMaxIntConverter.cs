/*
 * Formats a bound integer as text, or returns a label instead when the value reaches a lower or
 * upper limit. The limits and labels come from a semicolon-separated converter parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace JALRINIX.Client.Converter
{
    public class IntToMaxIntConverter : IValueConverter
    {


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var intValue = (int)value;

            // The parameter must be a string. Its layout is recognized from the number of parts
            // and from whether the second part parses as an integer.
            var percentages = (parameter as string).Split(';');

            var minAsNulIfMissing = int.MinValue;
            string minText = null;
            var maxAsNulIfMissing = int.MaxValue;
            string maxText = null;

            // Accepted forms are max; min;max; max;maxText; min;max;maxText; min;minText;max; and
            // min;minText;max;maxText. With more than four parts, both limits stay open and the
            // number is always returned.
            if (percentages.Length == 1)
            {
                maxAsNulIfMissing = int.Parse(percentages[0]);
            }
            else if (percentages.Length == 2 && int.TryParse(percentages[1], out _))
            {
                minAsNulIfMissing = int.Parse(percentages[0]);
                maxAsNulIfMissing = int.Parse(percentages[1]);
            }
            else if (percentages.Length == 2) { 
                maxAsNulIfMissing = int.Parse(percentages[0]);
                maxText = percentages[1];
            }
            else if (percentages.Length == 3 && int.TryParse(percentages[1], out _))
            {
                minAsNulIfMissing = int.Parse(percentages[0]);
                maxAsNulIfMissing = int.Parse(percentages[1]);
                maxText = percentages[2];
            }
            else if (percentages.Length == 3)
            {
                minAsNulIfMissing = int.Parse(percentages[0]);
                minText = percentages[1];
                maxAsNulIfMissing = int.Parse(percentages[2]);
            }
            else if (percentages.Length == 4)
            {
                minAsNulIfMissing = int.Parse(percentages[0]);
                minText = percentages[1];
                maxAsNulIfMissing = int.Parse(percentages[2]);
                maxText = percentages[3];
            }

            // Both limits are inclusive, and the lower one is checked first. With "0;-;99;99+": 0
            // gives "-", 150 gives "99+" and 42 gives "42". A limit without a label gives null;
            // for example, with parameter "10", the value 12 gives null.
            if (intValue <= minAsNulIfMissing)
            {
                return minText;
            }

            if (intValue >= maxAsNulIfMissing)
            {
                return maxText;
            }
            return intValue.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            throw new NotSupportedException();
        }

    }
}
