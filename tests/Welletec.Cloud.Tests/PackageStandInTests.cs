using System;
using System.Collections.Generic;
using System.IO;
using Plugin.Settings;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Splat;
using Splat.Serilog;
using Xunit;

namespace Welletec.Cloud.Tests
{
    public class JsonFileSettingsTests
    {
        private readonly string _folder = Path.Combine(TestEnvironment.Root, "settings-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void ValuesSurviveANewInstanceAndMissingKeysGiveTheDefault()
        {
            var settings = new JsonFileSettings(_folder);
            settings.AddOrUpdateValue("IsSilentAutoUpdateEnabled", true);
            settings.AddOrUpdateValue("UpdateOrigin", "silent");
            settings.AddOrUpdateValue("UploadedBytesToday", 42L);
            settings.AddOrUpdateValue("DateWhenLeftCloud", new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc));

            var reloaded = new JsonFileSettings(_folder);

            Assert.True(reloaded.GetValueOrDefault("IsSilentAutoUpdateEnabled", defaultValue: false));
            Assert.Equal("silent", reloaded.GetValueOrDefault("UpdateOrigin", string.Empty));
            Assert.Equal(42L, reloaded.GetValueOrDefault("UploadedBytesToday", 0L));
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc), reloaded.GetValueOrDefault("DateWhenLeftCloud", DateTime.MinValue));
            Assert.Equal("0.0.0.0", reloaded.GetValueOrDefault("UpdateToVersion", defaultValue: "0.0.0.0"));
            Assert.True(File.Exists(Path.Combine(_folder, "Settings.json")));
        }

        [Fact]
        public void AFileNameKeepsItsOwnStoreAndRemoveDropsTheKey()
        {
            var settings = new JsonFileSettings(_folder);
            settings.AddOrUpdateValue("ApplicationGuid", "abc", "UserFile");

            Assert.False(settings.Contains("ApplicationGuid"));
            Assert.True(settings.Contains("ApplicationGuid", "UserFile"));
            Assert.False(settings.AddOrUpdateValue("ApplicationGuid", "abc", "UserFile"));

            settings.Remove("ApplicationGuid", "UserFile");

            Assert.False(new JsonFileSettings(_folder).Contains("ApplicationGuid", "UserFile"));
        }

        [Fact]
        public void CrossSettingsKeepsTheStoreItIsGiven()
        {
            var settings = new JsonFileSettings(_folder);
            var previous = CrossSettings.Current;
            CrossSettings.Current = settings;
            try
            {
                Assert.Same(settings, CrossSettings.Current);
            }
            finally
            {
                CrossSettings.Current = previous;
            }
        }
    }

    public class SerilogFullLoggerTests
    {
        private class CollectingSink : ILogEventSink
        {
            public List<LogEvent> Events { get; } = new List<LogEvent>();

            public void Emit(LogEvent logEvent) => Events.Add(logEvent);
        }

        [Fact]
        public void SplatCallsAreWrittenToSerilogWithLevelExceptionAndSource()
        {
            var sink = new CollectingSink();
            var serilog = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Sink(sink).CreateLogger();
            var logger = new SerilogFullLogger(serilog);
            var error = new InvalidOperationException("boom");

            logger.Info("started {0}");
            logger.Error(error, "failed");
            logger.Debug<SerilogFullLoggerTests>("typed");

            Assert.Equal(3, sink.Events.Count);
            Assert.Equal(LogEventLevel.Information, sink.Events[0].Level);
            Assert.Equal("started {0}", sink.Events[0].RenderMessage());
            Assert.Equal(LogEventLevel.Error, sink.Events[1].Level);
            Assert.Same(error, sink.Events[1].Exception);
            Assert.Equal(typeof(SerilogFullLoggerTests).FullName, ((ScalarValue)sink.Events[2].Properties["SourceContext"]).Value);
            Assert.Equal(LogLevel.Debug, logger.Level);
        }

        [Fact]
        public void UseSerilogFullLoggerRegistersALogManagerThatHandsOutSerilogLoggers()
        {
            var resolver = new ModernDependencyResolver();

            resolver.UseSerilogFullLogger();

            Assert.IsType<SerilogFullLogger>(resolver.GetService<ILogManager>().GetLogger(typeof(SerilogFullLoggerTests)));
        }
    }
}
