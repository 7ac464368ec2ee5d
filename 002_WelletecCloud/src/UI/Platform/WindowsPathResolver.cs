/*
 * Converts server-style paths into local Windows paths. A leading segment becomes the drive
 * letter, for example /C/Users/name/Docs becomes C:\Users\name\Docs. If that directory does not
 * exist locally and the path lies under a users folder, everything up to and including the user
 * name is replaced by the current user's profile folder. For example, C:\Users\name\Docs becomes
 * the profile path followed by \Docs.
 */
using System;
using System.Text.RegularExpressions;
using Welletec.Cloud.Abstractions;
using System.Security.Principal;
using System.IO;
using System.Diagnostics.CodeAnalysis;

namespace Welletec.Cloud.UI.Platform
{
    public class WindowsPathResolver : IPathResolver
    {
        private readonly string _userProfilePath;
        protected static Regex DriveRegex { get; } = new Regex(@"^\/(?<drive>\w+)(?<path>.+)$", RegexOptions.Compiled | RegexOptions.Multiline);
        /// <summary>
        /// The username group needs at least two characters and must be followed by a further
        /// backslash segment.
        /// </summary>
        protected static Regex UsersRegex { get; } = new Regex(@"^\w+\:\\users\\(?<username>.[^\\]+)\\.+", RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase);

        protected string UserProfilePath => _userProfilePath;

        public WindowsPathResolver()
        {
            _userProfilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
        }

        public string MapServerToLocalPath(string serverPath)
        {
            var matches = DriveRegex.Match(serverPath);
            if (!matches.Success)
                throw new System.ArgumentException("Server path must be a Windows path.", nameof(serverPath));

            var localPath = $"{matches.Groups["drive"].Value}:{matches.Groups["path"].Value.Replace("/", @"\")}";
            if (Directory.Exists(localPath))
                return localPath;

            // Replace username
            var pathMatches = UsersRegex.Match(localPath);
            if (pathMatches?.Success ?? false)
            {
                var username = pathMatches.Groups["username"]?.Value;
                if (username == null)
                    throw new System.ArgumentException("The path has an invalid user directory.", nameof(serverPath));

                // The slice starts just after the captured user name, so the separator and the
                // remainder of the path are kept.
                localPath = $"{UserProfilePath}{localPath[(pathMatches.Groups["username"].Index + username.Length)..]}";
            }

            return localPath;
        }
    }
}
