/*
 * Maps a quick-filter value of the actions list to an icon for WPF binding. Each case pairs a
 * geometry resource key with a brush resource key and passes both to
 * ImageHelper.MakeColoredDrawingImage. The open, overdue and next-day backlog filters all use
 * NoOkBrush; the done filter uses OkBrush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using JALRINIX.Common.Model;

namespace JALRINIX.Client.Converter
{
    public class AktionenFilterToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws if value is null or is not this enum type.
            var filter = (AktionenSchnellfilterEnum)value;

            switch (filter)
            {
                case AktionenSchnellfilterEnum.Alle:
                    // Every call builds a new image from the application resources; nothing is
                    // cached between calls.
                    return ImageHelper.MakeColoredDrawingImage("imgFilter", "DALTATRO2ButtonBackground");

                case AktionenSchnellfilterEnum.Offen:
                    return ImageHelper.MakeColoredDrawingImage("geomOffenO", "NoOkBrush");

                case AktionenSchnellfilterEnum.ERLEDIGT:
                    return ImageHelper.MakeColoredDrawingImage("IconOK", "OkBrush");

                case AktionenSchnellfilterEnum.UEBERFAELLIGE:
                    return ImageHelper.MakeColoredDrawingImage("geomWarndreieckMitStrich", "NoOkBrush");

                case AktionenSchnellfilterEnum.RUECKSTAENDE_AM_FOLGETAG:
                    return ImageHelper.MakeColoredDrawingImage("geomRueckstand", "NoOkBrush");

                // A filter value without a case here gives no image, just like a missing resource
                // key inside the helper.
                default:
                    return null;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            throw new NotSupportedException();
        }

    }
}
