/*
 * Locates a Settings.override file and reports whether it exists: beside the executing assembly on
 * Windows, under the user's Library/Preferences/JaltaDex folder otherwise. TryDecryptConfig does
 * not depend on that lookup; each call logs that overriding is disabled, returns false and hands
 * back a default OverrideConfig.
 */
using System.IO;
using System.Reflection;
using System;
using Splat;
using System.Runtime.InteropServices;

namespace Welletec.Cloud.Tools
{
    public class OverrideConfigStorage : IEnableLogger
    {
        private readonly ICryptoProvider _cryptoProvider;
        public const string FILE_NAME = "Settings.override";

        public OverrideConfigStorage(ICryptoProvider cryptoProvider)
        {
            _cryptoProvider = cryptoProvider;
        }

        /// <summary>
        /// The out path is filled whether or not the file exists; only the return value tells
        /// presence.
        /// </summary>
        public bool TryGetOverrideFile(out string overrideFile)
        {
            if (IsRunningOnWindows())
            {
                // Uses the location of the assembly holding this class, which need not be the host
                // executable.
                var fileLocation = new FileInfo(Assembly.GetExecutingAssembly().Location);
                overrideFile = Path.Combine(fileLocation.Directory.FullName, FILE_NAME);
            }
            else
            {
                overrideFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library/Preferences/JaltaDex", FILE_NAME);
            }

            var file = new FileInfo(overrideFile);
            this.Log().Info("Looking for override file at {0}", file.FullName);

            return File.Exists(overrideFile);
        }

        public bool TryDecryptConfig(out OverrideConfig config)
        {
            config = new OverrideConfig();
            this.Log().Info("Override feature disabled.");
            return false;
        }

        public static bool IsRunningOnWindows()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }
    }
}
