/*
 * Expands a string of single-letter article codes into a German legend, one line per character.
 * Each character is looked up on its own, so the order and any repeats in the input carry through
 * to the output. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace JALRINIX.Client.Converter
{
    public class CodeToBedeutungConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            var code = value as string;
            // A null value, a value that is not a string, or an empty string all give null rather
            // than an empty legend.
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }

            var sb = new StringBuilder();

            // Letters are matched case-sensitively. For example, "ET" gives two lines: the 2° to
            // 8°C refrigeration line, followed by the frozen storage line.
            foreach (var c in code)
            {
                switch (c)
                {
                    case 'A':
                        sb.AppendLine("A = Ablauf");
                        break;
                    case 'E':
                        sb.AppendLine("E = Kühlschranklagerung 2° bis 8°C");
                        break;
                    case 'K':
                        sb.AppendLine("K = Kühl lagern 8° bis 15°C");
                        break;
                    case 'T':
                        sb.AppendLine("T = Tiefkühl lagern < 0°C");
                        break;
                    case 'S':
                        sb.AppendLine("S = Suchtgift");
                        break;
                    case 'C':
                        sb.AppendLine("C = Suchtgift-Anhang III");
                        break;
                    case 'P':
                        sb.AppendLine("P = Psychotrope");
                        break;
                    case 'N':
                        sb.AppendLine("N = Veterinär (Nutztiere)");
                        break;
                    case 'G':
                        sb.AppendLine("G = Gefahrgut");
                        break;
                    case 'U':
                        sb.AppendLine("U = Gefahrstoff");
                        break;
                    case 'I':
                        sb.AppendLine("I = Importartikel");
                        break;
                    case 'R':
                        sb.AppendLine("R = Rezeptpflicht");
                        break;
                    // Unknown characters, including lowercase letters and spaces, still get a
                    // line; for example 'x' becomes "x = Unbekannt".
                    default:
                        sb.AppendLine($"{c} = Unbekannt");
                        break;

                }
            }

            // TrimEnd removes the line break that AppendLine added after the last entry, so the
            // text ends on the last code's line.
            return sb.ToString().TrimEnd();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
