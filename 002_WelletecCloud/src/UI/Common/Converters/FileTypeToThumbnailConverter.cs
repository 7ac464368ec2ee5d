/*
 * Turns a file extension into the icon the shell associates with that file type, for binding into
 * image elements. Convert checks that the target can take a BitmapSource. ExtractAssociatedIcon
 * strips periods and consults a static cache shared by all instances. On a miss,
 * InternalExtractAssociatedIcon reads the icon from a short-lived temp file carrying that
 * extension. Any exception yields null.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Welletec.Cloud.UI.Common.Interop;

namespace Welletec.Cloud.UI.Common.Converters
{
    public class FileTypeToThumbnailConverter : IValueConverter
	{
        /// <summary>
        /// Keyed by the extension without periods. A null icon result is cached too, so that
        /// extension is not looked up again.
        /// </summary>
        private static readonly ConcurrentDictionary<string, BitmapSource> BitmapCache = new ConcurrentDictionary<string, BitmapSource>();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object returnValue = null;
            var name = value as string;

            if (name != null && targetType.IsAssignableFrom(typeof(BitmapSource)))
            {
                try
                {
                    returnValue = this.ExtractAssociatedIcon(name);
                }
                catch (Exception) { }
            }

            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Extracts system thumbnail for file
        /// </summary>
        /// <param name="ext">File extension with no period</param>
        /// <returns>Icon</returns>
        private BitmapSource ExtractAssociatedIcon(string ext)
        {
            // make sure we don't have any periods added in
            ext = ext.Trim('.');
            // Two threads that miss at once may both extract. TryAdd keeps the first result, and
            // the other caller returns its own copy.
            if (!BitmapCache.TryGetValue(ext, out BitmapSource bs))
            {
                bs = InternalExtractAssociatedIcon(ext);
                BitmapCache.TryAdd(ext, bs);
            }

            return bs;
        }

        /// <summary>
        /// Performs actual image extraction
        /// </summary>
        /// <param name="ext">File extension with no period</param>
        /// <returns>Icon</returns>
        private static BitmapSource InternalExtractAssociatedIcon(string ext)
        {
            // GetTempFileName creates an empty file. A second file, named with the extension
            // appended, gives the shell that extension to resolve. DeleteOnClose removes the
            // second file, and the finally block removes the first.
            string tempFile = Path.GetTempFileName();
            string path = tempFile + "." + ext;

            try
            {
                using (var fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read, 0x0100, FileOptions.DeleteOnClose))
                {
                    using (var icon = Icon.ExtractAssociatedIcon(path))
                    {
                        return (icon != null ? icon.GetBitmapSourceFromIcon() : null);
                    }
                }
            }
            finally
            {
                File.Delete(tempFile);
            }
        }
    }
}
