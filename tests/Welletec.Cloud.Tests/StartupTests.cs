using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Plugin.Settings;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.Metrics;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.Metrics;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.Tools;
using Welletec.Cloud.UI;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Platform;
using Welletec.Cloud.UI.Startup;
using Welletec.CrossSolution;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>Tests that replace the global locator or settings.json run one at a time.</summary>
    [CollectionDefinition("Locator", DisableParallelization = true)]
    public class LocatorCollection
    {
    }

    [Collection("Locator")]
    public class StartupTests
    {
        /// <summary>What App.Init registers before the bootstrapper or the --apm run; the platform is the host.</summary>
        private static void RegisterAppInit()
        {
            Locator.SetLocator(new ModernDependencyResolver());
            Locator.CurrentMutable.RegisterLazySingleton<IReportHandler, ReportHandler>();
            Locator.CurrentMutable.RegisterConstant(HostDouble.Create<IPlatform>());
            Locator.CurrentMutable.RegisterLazySingleton(() => ClientInfo.Instance);
        }

        [Fact]
        public void TheProgramsCompositionResolvesBothStateMachinesEveryStateAndTheViewModels()
        {
            RegisterAppInit();
            // The bootstrapper's own composition; the shell (WPF windows and tray) is the host.
            Container.RegisterAll(withShell: false);

            Assert.NotNull(Locator.Current.GetService<AppStateManager>());
            AssertEveryStateResolves(Locator.Current.GetService<IStateFactory<AppStates, AppTriggers, AppDataContext>>());
            // Sync and sign-in run only once the network settings are loaded, as the app's network-settings
            // state does; the backtrack result screen opens once a device was chosen.
            var context = Locator.Current.GetService<AppDataContext>();
            context.NetworkConfig = new NetworkConfig();
            context.NetworkConfig.Carriers.SsoLoginUrl = "http://127.0.0.1/sso";
            context.BacktrackDetails.RepositoryPlatform = "Laptop";
            Assert.NotNull(Locator.Current.GetService<SyncStateManager>());
            AssertEveryStateResolves(Locator.Current.GetService<IStateFactory<SyncStates, SyncTriggers, SyncDataContext>>());

            var failures = new List<string>();
            var viewModels = 0;
            // These two reach the host while being built: the shell (shell32) and the WPF window manager.
            var hostBound = new[] { "WhatToBackupViewModel", "MandatoryUpdateAvailableViewModel" };
            foreach (var type in ProgramTypes().Where(t => t.Name.EndsWith("ViewModel") && !hostBound.Contains(t.Name) && Locator.CurrentMutable.HasRegistration(t)))
            {
                viewModels++;
                // Every service a view model's constructor asks for is registered (the window manager
                // comes with the WPF shell; a plain text is given by whoever opens the screen).
                var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
                failures.AddRange(constructor.GetParameters()
                    .Where(p => p.ParameterType != typeof(string) && p.ParameterType.Name != "IWindowManager" && Locator.Current.GetService(p.ParameterType) == null)
                    .Select(p => $"{type.Name}: {p.ParameterType.Name} is not registered"));
                try
                {
                    Assert.NotNull(Locator.Current.GetService(type));
                }
                catch (Exception e)
                {
                    var cause = e.GetBaseException();
                    failures.Add(type.Name + ": " + cause.GetType().Name + " " + cause.Message + " " + cause.StackTrace?.Split('\n').FirstOrDefault());
                }
            }

            Assert.True(failures.Count == 0, string.Join("\n", failures));
            Assert.True(viewModels > 90, $"only {viewModels} view models are registered");
        }

        [Fact]
        public void LegacySettingsAreMigratedToJsonOnlyWhileNoJsonSettingsExist()
        {
            var jsonPath = Path.Combine(CrossSolutionSettings.AppDataPath, "settings.json");
            var previous = CrossSettings.Current;
            File.Delete(jsonPath);
            CrossSettings.Current = new JsonFileSettings(Path.Combine(TestEnvironment.Root, "legacy-" + Guid.NewGuid().ToString("N")));
            try
            {
                CrossSettings.Current.AddOrUpdateValue("ApplicationGuid", "guid-1");
                CrossSettings.Current.AddOrUpdateValue("UserId", "user-1");
                CrossSettings.Current.AddOrUpdateValue("NetworkConfigSettingsGlobal.ApmUrl", "http://127.0.0.1:1/apm");

                LegacySettingsToJsonMigrationService.Instance.CheckAndMigrateSettings();
                CrossSettings.Current.AddOrUpdateValue("ApplicationGuid", "guid-2");
                LegacySettingsToJsonMigrationService.Instance.CheckAndMigrateSettings();

                Assert.Equal("guid-1", ((JsonClientSettings)JsonSettingsManager.LoadSettings(typeof(JsonClientSettings))).ApplicationGuid);
                Assert.Equal("user-1", ((JsonLISettings)JsonSettingsManager.LoadSettings(typeof(JsonLISettings))).UserId);
                Assert.Equal("http://127.0.0.1:1/apm", ((JsonGlobalNCSettings)JsonSettingsManager.LoadSettings(typeof(JsonGlobalNCSettings))).ApmUrl);
            }
            finally
            {
                CrossSettings.Current = previous;
                File.Delete(jsonPath);
            }
        }

        private static void AssertEveryStateResolves<TState, TTrigger, TContext>(IStateFactory<TState, TTrigger, TContext> factory)
            where TState : struct, Enum
            where TTrigger : struct
        {
            factory.Initialize();
            var resolved = 0;
            foreach (var state in Enum.GetValues<TState>())
            {
                IState<TState, TTrigger, TContext> instance;
                try
                {
                    instance = factory.GetStateInstance(state);
                }
                catch (KeyNotFoundException)
                {
                    continue;
                }

                Assert.True(instance != null, $"{state} is in the factory but its class is not in the container");
                resolved++;
            }

            Assert.True(resolved > 0);
        }

        private static IEnumerable<Type> ProgramTypes()
        {
            try
            {
                return typeof(AppStateManager).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
