// Stand-in for NetToolKit, an outside toolkit that no package registry serves. It holds only the
// members that SYROZA.SymbolFactory.API calls, each written from its callers. NetString and NetFile
// are plain .NET; NetColorSL, NetMisc and NetRectangle hand on to WPF and System.Drawing.
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NetToolKit
{
    public static class NetString
    {
        /// <summary>
        /// Text to its UTF-8 bytes; null gives null.
        /// </summary>
        public static byte[] StringToByteArray(string text)
        {
            return text == null ? null : Encoding.UTF8.GetBytes(text);
        }

        /// <summary>
        /// UTF-8 bytes back to text; null gives null.
        /// </summary>
        public static string ByteArrayToString(byte[] bytes)
        {
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }
    }

    public static class NetFile
    {
        /// <summary>
        /// Splits a path into its folder, its file name without extension, its extension (with the
        /// dot) and its full path.
        /// </summary>
        public static void SplitPath(string path, ref string directory, ref string fileName, ref string extension, ref string fullPath)
        {
            directory = Path.GetDirectoryName(path);
            fileName = Path.GetFileNameWithoutExtension(path);
            extension = Path.GetExtension(path);
            fullPath = Path.GetFullPath(path);
        }
    }

    public static class NetColorSL
    {
        /// <summary>
        /// Maps the brightness of a colour onto a gradient that runs from black through the target
        /// colour to white, so a dark colour gives a dark tint of the target and a light one a light
        /// tint. The alpha of the source colour is kept.
        /// </summary>
        public static Color GrayscaleToColorGradient(Color source, Color target)
        {
            double brightness = (0.299 * source.R + 0.587 * source.G + 0.114 * source.B) / 255.0;
            if (brightness < 0.5)
                return Blend(Color.FromArgb(source.A, 0, 0, 0), target, brightness * 2, source.A);
            return Blend(target, Color.FromArgb(source.A, 255, 255, 255), (brightness - 0.5) * 2, source.A);
        }

        /// <summary>
        /// Blends the first colour toward the second by perMille thousandths (1000 gives the second
        /// colour's red, green and blue); the alpha of the first colour is kept.
        /// </summary>
        public static Color GetInterpolatedColor(Color from, Color to, int perMille)
        {
            return Blend(from, to, perMille / 1000.0, from.A);
        }

        private static Color Blend(Color from, Color to, double amount, byte alpha)
        {
            amount = Math.Max(0, Math.Min(1, amount));
            return Color.FromArgb(alpha,
                (byte)Math.Round(from.R + (to.R - from.R) * amount),
                (byte)Math.Round(from.G + (to.G - from.G) * amount),
                (byte)Math.Round(from.B + (to.B - from.B) * amount));
        }
    }

    public static class NetRectangle
    {
        /// <summary>
        /// Scales an object of the given size to fit the rectangle with its aspect ratio kept, and
        /// centres it there. With shrinkOnly an object that already fits keeps its own size.
        /// </summary>
        public static System.Drawing.Rectangle NetBoundObjectInRect(System.Drawing.Rectangle rect, int objectWidth, int objectHeight, bool shrinkOnly)
        {
            if (objectWidth <= 0 || objectHeight <= 0)
                return rect;
            double scale = Math.Min((double)rect.Width / objectWidth, (double)rect.Height / objectHeight);
            if (shrinkOnly && scale > 1)
                scale = 1;
            int width = (int)Math.Round(objectWidth * scale);
            int height = (int)Math.Round(objectHeight * scale);
            return new System.Drawing.Rectangle(rect.X + (rect.Width - width) / 2, rect.Y + (rect.Height - height) / 2, width, height);
        }
    }

    public static class NetMisc
    {
        /// <summary>
        /// Parses symbol XAML; a root that is not a Viewbox is put into one.
        /// </summary>
        public static Viewbox GetViewbox(string xaml)
        {
            object element = XamlReader.Parse(xaml);
            return element as Viewbox ?? new Viewbox { Child = (UIElement)element };
        }

        /// <summary>
        /// An Image control that shows the encoded image held in the bytes.
        /// </summary>
        public static Image GetImageFromBytes(byte[] bytes)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = new MemoryStream(bytes);
            bitmap.EndInit();
            return new Image { Source = bitmap };
        }

        /// <summary>
        /// Draws the background and then the visual brush over a rectangle of the given size.
        /// </summary>
        public static void GetDrawingContext(DrawingVisual drawingVisual, Brush background, Size size, VisualBrush visualBrush)
        {
            using (DrawingContext context = drawingVisual.RenderOpen())
            {
                var bounds = new Rect(new Point(0, 0), size);
                context.DrawRectangle(background, null, bounds);
                context.DrawRectangle(visualBrush, null, bounds);
            }
        }

        /// <summary>
        /// Renders the visual over the background at the given size, encodes it in the format
        /// (BMP, GIF, JPG or PNG) into stream, and returns it as a GDI bitmap. A dpi of 0 means 96.
        /// </summary>
        public static System.Drawing.Bitmap GetEncodedImage(Visual visual, string format, Size size, Brush background, bool clearType, out MemoryStream stream, int dpiX, int dpiY)
        {
            double horizontalDpi = dpiX > 0 ? dpiX : 96;
            double verticalDpi = dpiY > 0 ? dpiY : 96;
            var drawingVisual = new DrawingVisual();
            RenderOptions.SetClearTypeHint(drawingVisual, clearType ? ClearTypeHint.Enabled : ClearTypeHint.Auto);
            GetDrawingContext(drawingVisual, background, size, new VisualBrush(visual));
            var bitmap = new RenderTargetBitmap((int)Math.Ceiling(size.Width * horizontalDpi / 96), (int)Math.Ceiling(size.Height * verticalDpi / 96),
                horizontalDpi, verticalDpi, PixelFormats.Pbgra32);
            bitmap.Render(drawingVisual);
            stream = Encode(bitmap, format);
            return new System.Drawing.Bitmap(stream);
        }

        /// <summary>
        /// The PNG bytes of the picture an Image control shows.
        /// </summary>
        public static byte[] getImageBytesFromImage(Image image)
        {
            return Encode((BitmapSource)image.Source, "PNG").ToArray();
        }

        private static MemoryStream Encode(BitmapSource source, string format)
        {
            BitmapEncoder encoder = (format ?? string.Empty).ToUpperInvariant() switch
            {
                "BMP" => new BmpBitmapEncoder(),
                "GIF" => new GifBitmapEncoder(),
                "JPG" or "JPEG" => new JpegBitmapEncoder(),
                _ => new PngBitmapEncoder()
            };
            encoder.Frames.Add(BitmapFrame.Create(source));
            var stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;
            return stream;
        }
    }
}
