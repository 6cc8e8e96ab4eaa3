/*
 * Validates a string as a whole number within Min and Max, both inclusive, which default to the
 * full int range. An empty string counts as 0, and a failed cast or parse reports the exception
 * message as the error.
 */
using System;
using System.Windows.Controls;
using System.Globalization;

namespace QUAVABEX.UI.Controls
{
    public class IntValueRule : ValidationRule
    {
        private int _min = int.MinValue;

        public int Min
        {
            get => _min;
            set => _min = value;
        }

        private int _max = int.MaxValue;

        public int Max
        {
            get => _max;
            set => _max = value;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var intVal = 0;
            try
            {
                if (((string) value).Length > 0)
                    intVal = int.Parse((string) value);
            }
            catch (Exception e)
            {
                return new ValidationResult(false, e.Message);
            }

            // For example, with Min 1 and Max 10, an empty string becomes 0 and fails with the
            // range message.
            if (intVal < Min || intVal > Max)
                return new ValidationResult(false,
                    $"Gültige Werte: {Min} - {Max}.");
            return new ValidationResult(true, null);
        }
    }
}
