using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using NLog;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.Tools;
using Welletec.CrossSolution;
using Xunit;

namespace Welletec.Cloud.Tests
{
    [Collection("Locator")]
    public class SupportDumpTests
    {
        [Fact]
        public void DumpLogsZipsAppDataWithoutDumpsAndInstallersAndKeepsFiveNewestDumps()
        {
            var appData = CrossSolutionSettings.AppDataPath;
            Assert.StartsWith(TestEnvironment.Root, appData);
            Directory.CreateDirectory(Path.Combine(appData, "Logs"));
            File.WriteAllText(Path.Combine(appData, "Logs", "log.txt"), "log");
            File.WriteAllText(Path.Combine(appData, "settings.json"), "{}");
            Directory.CreateDirectory(Path.Combine(appData, "Installers"));
            File.WriteAllText(Path.Combine(appData, "Installers", "setup.exe"), "x");
            Directory.CreateDirectory(CrossSolutionSettings.JaltaDexCrashDumpPath);
            for (var i = 0; i < 8; i++)
            {
                var dump = Path.Combine(CrossSolutionSettings.JaltaDexCrashDumpPath, $"crash{i}.dmp");
                File.WriteAllText(dump, "d");
                File.SetLastWriteTimeUtc(dump, DateTime.UtcNow.AddHours(i));
            }
            var plist = Path.Combine(TestEnvironment.Root, "Library", "Preferences", "com.dalradex.jaltadex.plist");
            Directory.CreateDirectory(Path.GetDirectoryName(plist));
            File.WriteAllText(plist, "plist");
            var zipPath = Path.Combine(TestEnvironment.Root, "dump.zip");
            File.WriteAllText(zipPath, "old");

            new JaltaDexDataDumper().DumpLogs(zipPath);

            using (var zip = ZipFile.OpenRead(zipPath))
            {
                var names = zip.Entries.Select(e => e.FullName.Replace('\\', '/')).ToList();
                Assert.Contains("Logs/log.txt", names);
                Assert.Contains("settings.json", names);
                Assert.Contains("jaltadex.plist", names);
                Assert.DoesNotContain(names, n => n.StartsWith("Installers") || n.StartsWith("CrashReporterDumps"));
            }
            var kept = Directory.GetFiles(CrossSolutionSettings.JaltaDexCrashDumpPath).Select(Path.GetFileName).OrderBy(n => n);
            Assert.Equal(new[] { "crash3.dmp", "crash4.dmp", "crash5.dmp", "crash6.dmp", "crash7.dmp" }, kept);
        }
    }

    public class OverrideConfigProviderTests
    {
        [Fact]
        public void WithoutAnOverrideNoKeyIsOverridden()
        {
            var provider = new OverrideConfigProvider(new CryptoProvider());

            Assert.False(provider.IsAvailable);
            Assert.Empty(provider.Features);
            Assert.False(provider.GetFeatureValue<bool>(nameof(OverrideConfig.ToolbarFeature)));
            Assert.Equal("fallback", provider.GetFeatureValue("NoSuchFeature", "fallback"));
            Assert.Equal(0, provider.GetFeatureValue<int>("NoSuchFeature"));
        }
    }

    public class CrossSolutionTests
    {
        [Fact]
        public void NLogWritesInfoAndAboveToTheDatedFile()
        {
            var folder = Path.Combine(TestEnvironment.Root, "nlog");
            NLogConfigurator.Configure(folder, "Test");
            var logger = LogManager.GetLogger("test");

            logger.Debug("debug-line");
            logger.Info("info-line");
            logger.Error("error-line");
            LogManager.Shutdown();

            var text = File.ReadAllText(Path.Combine(folder, $"Test_{DateTime.Now:yyyyMd}.txt"));
            Assert.Contains("info-line", text);
            Assert.Contains("error-line", text);
            Assert.DoesNotContain("debug-line", text);
        }
    }
}
