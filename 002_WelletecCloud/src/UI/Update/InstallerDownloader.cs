/*
 * Manages downloaded installer files in an Installers folder under the application data path,
 * where each file is named with a four-part version. DownloadInstallerAsync writes to a .tmp file
 * first and renames it only when the copy has finished. GetLatestInstaller ignores .tmp files, so
 * a partial download is never offered. RemoveOldInstallers deletes files whose version is not
 * newer than the running one. The path properties depend on the version and extension fields,
 * which only DownloadInstallerAsync sets.
 */
using Welletec.CrossCutting;
using Welletec.CrossSolution;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Welletec.Cloud.UI.Update
{
    public class InstallerDownloader : IEnableLogger
    {
        private const string FILE_NAME = "Dalradex Cloud Setup ";
        private const string FOLDER_NAME = "Installers";
        private const string TMP_EXTENSION = ".tmp";

        private string _updateVersion;
        private string _extension;

        /// <summary>
        /// Valid only after DownloadInstallerAsync has set _updateVersion and _extension.
        /// </summary>
        private string FilePath => FilePathNoExtension + _extension;
        private string TmpFilePath => FilePathNoExtension + TMP_EXTENSION;

        private string FilePathNoExtension => System.IO.Path.Combine(InstallDirectory, FILE_NAME + _updateVersion);
        private string InstallDirectory => System.IO.Path.Combine(CrossSolutionSettings.AppDataPath, FOLDER_NAME);


        public (string InstallerPath, Version AvailableSemanticVersion) GetLatestInstaller()
        {
            (string, Version) latestVersion = GetFilesFromInstallerFolder()
                .Where(x => x.Item2 != null && x.Item2 > new Version("0.0.0.0")
                    && !x.Item1.EndsWith(TMP_EXTENSION, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(x => x.Item2).FirstOrDefault();

            // When no file qualifies, the default tuple has a null version and is replaced by an
            // empty path with version 0.0.
            if (latestVersion.Item2 == null)
            {
                latestVersion = new(string.Empty, new Version());
            }

            return latestVersion;
        }

        public async Task<bool> DownloadInstallerAsync(string url, Version updateVersion)
        {
            _updateVersion = updateVersion.ToString();
            _extension = GetExtension(url);

            System.IO.Directory.CreateDirectory(InstallDirectory);

            // An installer already present for this version and extension is not downloaded again,
            // and the method reports false.
            if (System.IO.File.Exists(FilePath))
            {
                this.Log().Info("Installer downloaded already");
                return false;
            }

            this.Log().Info("Begin downloading " + FilePath);
            try
            {
                HttpClient client = new HttpClient();
                // Allows up to fifteen minutes for the whole request before it times out.
                client.Timeout = TimeSpan.FromMinutes(15);

                using (var response = await client.GetAsync(url))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        this.Log().Error($"Unsuccesfull update download StatusCode:{response.StatusCode}");
                        return false;
                    }

                    using (var webStream = await response.Content.ReadAsStreamAsync())
                    using (var fileStream = new System.IO.FileStream(TmpFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                    {
                        await webStream.CopyToAsync(fileStream);
                        webStream.Close();
                        fileStream.Close();

                        // File.Move throws if the target exists, so any earlier file at the final
                        // path is removed first.
                        if (System.IO.File.Exists(FilePath))
                        {
                            System.IO.File.Delete(FilePath);
                        }

                        System.IO.File.Move(TmpFilePath, FilePath);

                        this.Log().Info("Downloaded " + FilePath);
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                this.Log().Error(e, "Unable to download update");
                // Network and file errors are logged and rethrown, while a non-success HTTP status
                // only returns false.
                throw;
            }
        }

        private string GetExtension(string url)
        {
            var settingsIndex = url.LastIndexOf(".");
            // The text after the last dot must be at most three characters. For example,
            // "setup.exe" gives ".exe", while a name ending in ".msix" throws.
            if (settingsIndex < 0 || url.Length - settingsIndex > 4)
            {
                throw new Exception($"Unable to recognize application update extension. url:{url}, {settingsIndex}:{settingsIndex}");
            }

            return url.Substring(settingsIndex).ToLower();
        }

        public void RemoveOldInstallers(Version currentVersion)
        {
            try
            {
                var installersToDelete = GetFilesFromInstallerFolder()
                        .Where(file => file.Item2 == null || file.Item2 <= currentVersion);
                foreach (var toDelete in installersToDelete)
                {
                    this.Log().Info("Remove old installer: " + toDelete.Item1);
                    System.IO.File.Delete(toDelete.Item1);
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex);
            }
        }

        public Version GetVersionFromFileName(string fileName)
        {
            Regex rx = new Regex("[0-9]{1,}" + "\\.[0-9]{1,}" + "\\.[0-9]{1,}" + "\\.[0-9]{1,}");
            var matches = rx.Matches(fileName);
            if (matches.Count != 1)
            {
                return null;
            }

            return new Version(matches[0].Value);
        }

        private IEnumerable<(string, Version)> GetFilesFromInstallerFolder()
        {
            if (!System.IO.Directory.Exists(InstallDirectory))
            {
                // Returns an empty sequence when the folder is missing, so callers need not check
                // for it.
                return Array.Empty<(string, Version)>();
            }

            return System.IO.Directory.GetFiles(InstallDirectory).Select(path => (path, GetVersionFromFileName(System.IO.Path.GetFileName(path))));
        }
    }
}
