using System;
using System.Collections.Generic;
using System.IO;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Maps a file name's extension to its MIME type.
    /// </summary>
    public static class MimeTypesMap
    {
        private const string DefaultMimeType = "application/octet-stream";

        private static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "txt", "text/plain" },
            { "csv", "text/csv" },
            { "htm", "text/html" },
            { "html", "text/html" },
            { "css", "text/css" },
            { "xml", "application/xml" },
            { "json", "application/json" },
            { "js", "text/javascript" },
            { "rtf", "application/rtf" },
            { "pdf", "application/pdf" },
            { "doc", "application/msword" },
            { "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { "xls", "application/vnd.ms-excel" },
            { "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { "ppt", "application/vnd.ms-powerpoint" },
            { "pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { "odt", "application/vnd.oasis.opendocument.text" },
            { "ods", "application/vnd.oasis.opendocument.spreadsheet" },
            { "odp", "application/vnd.oasis.opendocument.presentation" },
            { "zip", "application/zip" },
            { "7z", "application/x-7z-compressed" },
            { "rar", "application/vnd.rar" },
            { "gz", "application/gzip" },
            { "tar", "application/x-tar" },
            { "exe", "application/vnd.microsoft.portable-executable" },
            { "msi", "application/x-msi" },
            { "jpg", "image/jpeg" },
            { "jpeg", "image/jpeg" },
            { "png", "image/png" },
            { "gif", "image/gif" },
            { "bmp", "image/bmp" },
            { "tif", "image/tiff" },
            { "tiff", "image/tiff" },
            { "svg", "image/svg+xml" },
            { "webp", "image/webp" },
            { "heic", "image/heic" },
            { "ico", "image/vnd.microsoft.icon" },
            { "mp3", "audio/mpeg" },
            { "wav", "audio/wav" },
            { "m4a", "audio/mp4" },
            { "aac", "audio/aac" },
            { "flac", "audio/flac" },
            { "ogg", "audio/ogg" },
            { "wma", "audio/x-ms-wma" },
            { "mp4", "video/mp4" },
            { "m4v", "video/mp4" },
            { "mov", "video/quicktime" },
            { "avi", "video/x-msvideo" },
            { "wmv", "video/x-ms-wmv" },
            { "mkv", "video/x-matroska" },
            { "webm", "video/webm" },
            { "3gp", "video/3gpp" },
            { "vcf", "text/vcard" },
            { "ics", "text/calendar" },
            { "eml", "message/rfc822" },
        };

        /// <summary>
        /// The MIME type of <paramref name="fileName"/> (a name or a path); unknown extensions give
        /// application/octet-stream.
        /// </summary>
        public static string GetMimeType(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return DefaultMimeType;
            }

            var extension = Path.GetExtension(fileName).TrimStart('.');
            return MimeTypes.TryGetValue(extension, out var mimeType) ? mimeType : DefaultMimeType;
        }
    }
}
