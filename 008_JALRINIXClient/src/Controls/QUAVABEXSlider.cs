/*
 * A Slider that draws text labels along its bottom edge from a comma-separated attached string.
 * Changing the string invalidates the visual so OnRender runs again. OnRender splits the string
 * and places one label per step at evenly spaced values from Minimum to Maximum, each centred on
 * its value. It then lets the base slider render.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JALRINIX.Client.Controls
{
    public class QUAVABEXSlider : Slider
    {
        /// <summary>
        /// The default empty string splits into a single element, so no labels are drawn until a
        /// list with a comma is set.
        /// </summary>
        public static readonly DependencyProperty TickArrayProperty =
            DependencyProperty.RegisterAttached("TickArray", typeof(string), typeof(QUAVABEXSlider), new UIPropertyMetadata("", TickArrayChanged));

        public static string GetTickArray(DependencyObject obj)
        {
            return (string)obj.GetValue(TickArrayProperty);
        }

        public static void SetTickArray(DependencyObject obj, string value)
        {
            obj.SetValue(TickArrayProperty, value);
        }

        private static void TickArrayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FrameworkElement).InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            var text = GetTickArray(this).Split(',');
            // At least two labels are needed because the step divides the range by label count
            // minus one; "A,B,C" over 0 to 10 gives steps of 5.
            if (text.Length > 1)
            {
                var textSize = new Size(ActualWidth, ActualHeight);
                var range = Maximum - Minimum;
                // Maps a value to x as pixelPerTick times (value minus Minimum); with Minimum 0,
                // Maximum 10 and width 200, value 5 lands at 100.
                var pixelPerTick = textSize.Width / (Maximum - Minimum);
                var origin = -1 * Minimum * pixelPerTick;
                int j = 0;
                for (var i = Minimum; i <= Maximum; i += range / (text.Length - 1))
                {
                    string ss = "";
                    // If the loop takes more steps than there are labels, the index runs past the
                    // array end and an empty label is drawn.
                    try
                    {
                        ss = text[j];
                    }
                    catch (IndexOutOfRangeException)
                    {
                        ss = "";
                    }
                    FormattedText formattedCard = new FormattedText(ss, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight,
                                                                    new Typeface("Verdana"), 8, Brushes.Black);
                    // Subtracting half the text width centres the label on its value's x position.
                    double loc = pixelPerTick * i + origin - formattedCard.Width / 2;
                    // Subtracting the text height places the label's bottom on the control's
                    // bottom edge.
                    dc.DrawText(formattedCard, new Point(loc, ActualHeight - formattedCard.Height));
                    j++;
                }
            }
            base.OnRender(dc);
        }
    }
}
