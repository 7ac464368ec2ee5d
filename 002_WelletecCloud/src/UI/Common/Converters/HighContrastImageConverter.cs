/*
 * Loads an image from the application's resources and returns a frozen BitmapImage. When Windows
 * high contrast is on, the image is first recolored to contrast with the window background. The
 * parameter, if given, names the resource path instead of the bound value. Convert decodes the
 * pack resource into a GDI bitmap, InvertBitmap rewrites it in place, and the result is re-encoded
 * as PNG into WPF's image type.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Welletec.Cloud.UI.Common.Converters
{
    public class HighContrastImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // If the target is not ImageSource, or loading fails, the raw path string comes back
            // unchanged.
            object returnValue = parameter ?? value;
            var name = returnValue as string;
            if (name != null && targetType == typeof(System.Windows.Media.ImageSource))
            {
                try
                {
                    using (var image = new Bitmap(Application.GetResourceStream(new Uri("pack://application:,,," + name)).Stream, true))
                    {
                        if (SystemParameters.HighContrast)
                        {
                            this.InvertBitmap(image);
                        }

                        using (var stream = new MemoryStream())
                        {
                            image.Save(stream, ImageFormat.Png);
                            stream.Position = 0;

                            var bitmap = new BitmapImage();
                            bitmap.BeginInit();
                            bitmap.StreamSource = stream;
                            // OnLoad reads the whole stream during EndInit, so the image stays
                            // usable after the MemoryStream is disposed. Freeze makes it shareable
                            // across threads.
                            bitmap.CacheOption = BitmapCacheOption.OnLoad;
                            bitmap.EndInit();
                            bitmap.Freeze();

                            returnValue = bitmap;
                        }
                    }
                }
                catch
                {
                }
            }

            return returnValue;
        }

        private void InvertBitmap(Bitmap bmp)
        {
            var width = bmp.Width;
            var height = bmp.Height;

            var windowColor = System.Windows.SystemColors.WindowColor;
            var backColor = Color.FromArgb(windowColor.A, windowColor.R, windowColor.G, windowColor.B);

            // XOR with 0xffffff flips the RGB bits and keeps alpha, giving the complement of the
            // window color; a white window yields black.
            Color unMatch = Color.FromArgb(backColor.ToArgb() ^ 0xffffff);

            for (int i = 0; i < height; ++i)
            {
                for (int j = 0; j < width; ++j)
                {
                    Color match = bmp.GetPixel(j, i);
                    // Only fully transparent black pixels are skipped. Every other pixel takes the
                    // complement color with its own alpha, so shapes keep their outline but become
                    // a single color.
                    if (match.A != 0 || match.R != 0 || match.G != 0 || match.B != 0)
                    {
                        bmp.SetPixel(j, i, Color.FromArgb(match.A, unMatch.R, unMatch.G, unMatch.B));
                    }               
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
