/*
 * Turns a file path into an image for display. It returns the shell thumbnail of an existing file,
 * falls back to a bundled grey placeholder image, and returns null if even that cannot be loaded.
 * Each stage swallows its own exceptions, so a bad path never breaks the binding.
 */
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Welletec.Cloud.UI.Common.Converters
{
    public class PathToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            // Any non-null value is accepted through ToString, so non-string inputs are tried as
            // paths too.
            string path = value.ToString();

            return GetThumbnail(path);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private BitmapSource GetThumbnail(string filePath)
        {
            try
            {
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    using (var shellFile = ShellFile.FromFilePath(filePath))
                    {
                        if (shellFile.Thumbnail.MediumBitmapSource != null)
                        {
                            return shellFile.Thumbnail.MediumBitmapSource;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Fall back to default thumbnail if exception
            }

            try
            {
                // Fall back to a default thumbnail
                var defaultThumbnail = new BitmapImage();
                defaultThumbnail.BeginInit();
                defaultThumbnail.UriSource = new Uri("pack://application:,,,/Resources/Images/thumb-image-grey.png");
                // Decoding at 50 pixels wide keeps the placeholder small, and with only the width
                // set the height scales to keep the aspect ratio.
                defaultThumbnail.DecodePixelWidth = 50;
                defaultThumbnail.EndInit();
                return defaultThumbnail;
            }
            catch (Exception)
            {
                // Fall back to no icon available if exception
            }

            // This is reached only when loading the placeholder threw.
            return null;
        }
    }
}
