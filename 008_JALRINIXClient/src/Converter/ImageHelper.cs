/*
 * Builds images from vector geometries for WPF. One method stacks colored geometry paths on a
 * canvas and rasterizes them into a PNG-backed bitmap. The static method wraps a geometry and a
 * brush, both taken from the application resources, in a DrawingImage. The filter icon converter
 * uses the static method; a missing resource key is logged and gives null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using QUAVABEX.UI;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Client.Converter
{
    public class ImageHelper
    {
        /// <summary>
        /// The parts are drawn in list order over the background. Each part is scaled uniformly to
        /// the full width and height, so later parts cover earlier ones.
        /// </summary>
        public BitmapImage MakeColoredBitmapImage(Brush background, List<Tuple<Geometry, Color>> parts, int width, int height)
        {
            var container = new Canvas
            {
                Width = width,
                Height = height,
                Background = background
            };

            foreach (var part in parts)
            {
                var path1 = new System.Windows.Shapes.Path
                {
                    Data = part.Item1,
                    Stretch = Stretch.Uniform,
                    Fill = new SolidColorBrush(part.Item2),
                    Width = width,
                    Height = height
                };
                container.Children.Add(path1);
            }

            var size = new System.Windows.Size(width, height);
            // The canvas is never placed in a visual tree, so its layout is run here by hand
            // before it is rendered.
            container.Measure(size);
            container.Arrange(new System.Windows.Rect(size));

            // Rendering at 96 DPI makes one pixel equal one device-independent unit, so width 32
            // and height 32 give a 32 by 32 pixel bitmap.
            var renderTargetBitmap =
                new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);

            renderTargetBitmap.Render(container);

            var pngImage = new PngBitmapEncoder();
            pngImage.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
            using (Stream stream = new MemoryStream())
            {
                pngImage.Save(stream);
                stream.Position = 0;
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = stream;
                // OnLoad makes the image read all of its bytes during EndInit. This keeps it
                // usable after the using block disposes the memory stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                return bitmapImage;
            }

        }

        public static DrawingImage MakeColoredDrawingImage(string geometryKey, string brushKey)
        {
            try
            {
                // FindResource throws when a key is missing, and the catch below turns that into a
                // log entry and a null image. A resource of the wrong type throws
                // InvalidCastException, which that catch does not handle.
                var geometry = (Geometry)System.Windows.Application.Current.FindResource(geometryKey);
                var brush = (Brush)System.Windows.Application.Current.FindResource(brushKey);

                var geometryImage = new DrawingImage(new GeometryDrawing
                {
                    Geometry = geometry,
                    Brush = brush
                });

                return geometryImage;
            }
            catch (System.Windows.ResourceReferenceKeyNotFoundException ex)
            {
                BDSUILog.Logger.LogError(ex, $"Ein Key der angegebenen Ressourcen '{geometryKey}' oder '{brushKey}' konnten nicht gefunden werden.");
                return null;
            }
        }
    }
}
