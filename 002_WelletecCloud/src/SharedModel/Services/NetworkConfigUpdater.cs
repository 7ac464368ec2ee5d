/*
 * Loads the network configuration into the shared AppDataContext and builds the key-pinning
 * validator from that configuration's carrier pins. Execute, LoadSettings and AutoReload all
 * follow the same order. They install the cached validator, load global settings, and let local
 * settings replace the config when they exist. When the local config has no pins, they fetch the
 * global pins onto it. Finally they build a validator from the resulting pins, cache it and
 * install it. Global and local loads run under Retry3Times and fall back to a cached config when
 * they fail. Pin fetches run under RetryForever and fall back to an empty KeyPinning. Every method
 * writes AppDataContext.NetworkConfig or KeyPinningValidator, so the order of calls decides which
 * config and pins are in effect.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Cloud.Core;
using Welletec.Cloud.Core.Policies;
using Welletec.Cloud.UI.Models;
using Splat;

namespace Welletec.Cloud.SharedModel.Services
{
    public class NetworkConfigUpdater : IEnableLogger
    {
        private readonly AppDataContext _appDataContext;

        public NetworkConfigUpdater(AppDataContext appDataContext)
        {
            _appDataContext = appDataContext;
        }

        /// <summary>
        /// An internal function to update the Global Settings
        /// </summary>
        /// <param name="alwaysReload"></param>
        public async Task UpdateGlobalSettingsAsync(bool alwaysReload)
        {
            // Any failure, including cancellation, ends in the cached config for the hardcoded
            // URL. If that fallback load itself throws, the exception reaches the caller.
            try
            {
                var ct = _appDataContext.AppCancellationToken;
                // The policy hands each attempt its own token, and the outer token lets app
                // cancellation stop the retries.
                var networkConfig = await Retry3Times.ExecuteAsync(ct =>
                        NetworkConfig.LoadGlobal(_appDataContext.ClientInfo.HardcodedSncUrl,
                            _appDataContext.ClientInfo.SncOpco, alwaysReload,
                            _appDataContext.ClientInfo.DefaultRequestHeaders, ct), ct)
                    .ConfigureAwait(false);
                _appDataContext.NetworkConfig = networkConfig;
            }
            catch (Exception e)
            {
                this.Log().Error(e, "Exception occurred while updating GlobalSettings NetworkConfig.");
                _appDataContext.NetworkConfig = NetworkConfig.LoadCachedConfig(
                    true, _appDataContext.ClientInfo.HardcodedSncUrl,
                    _appDataContext.ClientInfo.DefaultRequestHeaders);
            }
        }

        /// <summary>
        /// An internal function to update the Local Settings
        /// </summary>
        /// <param name="alwaysReload"></param>
        /// ReSharper disable once CognitiveComplexity
        public async Task<bool> UpdateLocalSettingsAsync(bool alwaysReload)
        {
            // Returns false only when the local load threw, in which case the cached local config
            // is installed instead. Execute uses this result to decide whether to fetch global
            // pins.
            var isSuccess = true;
            try
            {
                var ct = _appDataContext.AppCancellationToken;
                var networkConfig = await Retry3Times.ExecuteAsync(ct =>
                        NetworkConfig.LoadLocal(NetworkConfig.LocalSncUrl, _appDataContext.ClientInfo.SncOpco,
                            alwaysReload, _appDataContext.ClientInfo.DefaultRequestHeaders, ct), ct)
                    .ConfigureAwait(false);
                _appDataContext.NetworkConfig = networkConfig;
            }
            catch (Exception e)
            {
                isSuccess = false;
                this.Log().Error(e, "Exception occurred while updating LocalSettings NetworkConfig.");
                _appDataContext.NetworkConfig = NetworkConfig.LoadCachedConfig(
                    false, NetworkConfig.LocalSncUrl, _appDataContext.ClientInfo.DefaultRequestHeaders);
            }

            return isSuccess;
        }

        /// <summary>
        /// An internal function to get the Key Pins
        /// </summary>
        /// <param name="cancellationToken"></param>
        public async Task<KeyPinning> GetGlobalKeyPinsAsync(CancellationToken cancellationToken)
        {
            // Loads the global config only to read its pins and does not store that config in
            // AppDataContext. On failure it returns a fresh KeyPinning instead of propagating the
            // error.
            KeyPinning keyPinning;
            try
            {
                var networkConfig = await RetryForever.ExecuteAsync(ct =>
                            NetworkConfig.LoadGlobal(_appDataContext.ClientInfo.HardcodedSncUrl,
                                _appDataContext.ClientInfo.SncOpco,
                                false, _appDataContext.ClientInfo.DefaultRequestHeaders, ct),
                        cancellationToken)
                    .ConfigureAwait(false);
                keyPinning = networkConfig.Carriers.KeyPinning;
            }
            catch (Exception e)
            {
                this.Log().Error(e, "Exception occurred while updating LocalSettings NetworkConfig.");
                keyPinning = new KeyPinning();
            }

            return keyPinning;
        }

        /// <summary>
        /// An internal function to update the Key Pins
        /// </summary>
        /// <param name="cancellationToken"></param>
        public async Task UpdateKeyPinsAsync(CancellationToken cancellationToken)
        {
            // The current validator is switched off while pins are refetched and then replaced by
            // one built from them. carriers is read before the await, so the pins are written to
            // the Carriers object that was current when the call began.
            _appDataContext.KeyPinningValidator.Enable(false);
            var carriers = _appDataContext.NetworkConfig.Carriers;
            var keyPinning = await GetGlobalKeyPinsAsync(cancellationToken).ConfigureAwait(false);
            carriers.KeyPinning = keyPinning;
            _appDataContext.KeyPinningValidator = KeyPinningValidator.From(_appDataContext.NetworkConfig.Carriers.KeyPinning);
        }

        /// <summary>
        /// Update GlobalSettings and KeyPins.
        /// </summary>
        public async Task UpdateGlobalSettingsAndKeyPinsAsync()
        {
            try
            {
                // Same switch-off-then-rebuild pattern as UpdateKeyPinsAsync, but the pins come
                // from a full global reload, which also replaces NetworkConfig.
                _appDataContext.KeyPinningValidator.Enable(false);
                await UpdateGlobalSettingsAsync(alwaysReload: false).ConfigureAwait(false);
                _appDataContext.KeyPinningValidator = KeyPinningValidator.From(_appDataContext.NetworkConfig.Carriers.KeyPinning);
            }
            catch (Exception e)
            {
                this.Log().Error(e, "Exception occurred while updating GlobalSettings NetworkConfig.");
            }
        }

        /// <summary>
        /// An internal function to execute the update
        /// </summary>
        public async Task Execute()
        {
            // Global settings are loaded here only when no config exists yet, and then with
            // alwaysReload true.
            _appDataContext.KeyPinningValidator = KeyPinningValidator.FromCache();
            if (_appDataContext.NetworkConfig == null)
            {
                await UpdateGlobalSettingsAsync(alwaysReload: true).ConfigureAwait(false);
            }

            if (NetworkConfig.HasLocalSettings())
            {
                var result = await UpdateLocalSettingsAsync(alwaysReload: false).ConfigureAwait(false);
                // `!= true` is true both when any link in the chain is null and when Pins is
                // empty. For example, a successful local load whose Pins is an empty list makes
                // Any() false, so global pins are fetched. When the local load failed, the cached
                // local config keeps whatever pins it has.
                if (result && (_appDataContext.NetworkConfig?.Carriers?.KeyPinning?.Pins?.Any() != true))
                {
                    var carriers = _appDataContext.NetworkConfig.Carriers;
                    var keyPinning = await GetGlobalKeyPinsAsync(_appDataContext.AppCancellationToken)
                        .ConfigureAwait(false);
                    carriers.KeyPinning = keyPinning;
                }
            }

            // The validator is built from whichever config won above, written to cache for the
            // next start, and then installed.
            var keyPinningValidator = KeyPinningValidator.From(_appDataContext.NetworkConfig?.Carriers?.KeyPinning);
            keyPinningValidator.ToCache();
            _appDataContext.KeyPinningValidator = keyPinningValidator;
        }

        /// <summary>
        /// An external function to load Settings
        /// </summary>
        public async Task<bool> LoadSettings()
        {
            // Like Execute, except that global settings load without forcing a reload and the
            // local step goes through ReloadSettings. Returns false when the local load failed or
            // anything threw.
            var result = true;
            try
            {
                _appDataContext.KeyPinningValidator = KeyPinningValidator.FromCache();
                if (_appDataContext.NetworkConfig == null)
                {
                    await UpdateGlobalSettingsAsync(alwaysReload: false).ConfigureAwait(false);
                }

                result = await ReloadSettings().ConfigureAwait(false);
                var keyPinningValidator = KeyPinningValidator.From(_appDataContext.NetworkConfig?.Carriers?.KeyPinning);
                keyPinningValidator.ToCache();
                _appDataContext.KeyPinningValidator = keyPinningValidator;
            }
            catch (Exception e)
            {
                result = false;
                this.Log().Error(e, "Exception occurred while updating NetworkConfig");
            }

            return result;
        }

        /// <summary>
        /// An external function to reload NetworkConfig
        /// </summary>
        public async Task<bool> AutoReload()
        {
            // Differs from LoadSettings only in reloading global settings even when a config
            // already exists.
            var result = true;
            try
            {
                _appDataContext.KeyPinningValidator = KeyPinningValidator.FromCache();
                await UpdateGlobalSettingsAsync(alwaysReload: false).ConfigureAwait(false);
                
                result = await ReloadSettings().ConfigureAwait(false);
                var keyPinningValidator = KeyPinningValidator.From(_appDataContext.NetworkConfig?.Carriers?.KeyPinning);
                keyPinningValidator.ToCache();
                _appDataContext.KeyPinningValidator = keyPinningValidator;
            }
            catch (Exception e)
            {
                result = false;
                this.Log().Error(e, "Exception occurred while updating NetworkConfig");
            }
            return result;
        }

        //  <summary>
        //  An internal function to reload the settings (API Hosts, NAB, Payment)
        //  </summary>
        public async Task<bool> ReloadSettings()
        {
            // Returns true when there are no local settings. Unlike Execute, it fetches global
            // pins whenever the resulting config lacks them, even after a failed local load.
            var result = true;
            if (NetworkConfig.HasLocalSettings())
            {
                result = await UpdateLocalSettingsAsync(alwaysReload: false).ConfigureAwait(false);
                if (_appDataContext.NetworkConfig?.Carriers?.KeyPinning?.Pins?.Any() != true)
                {
                    var carriers = _appDataContext.NetworkConfig.Carriers;
                    var keyPinning = await GetGlobalKeyPinsAsync(_appDataContext.AppCancellationToken)
                        .ConfigureAwait(false);
                    carriers.KeyPinning = keyPinning;
                }
            }

            return result;
        }
    }
}
