/*
 * Applies a new location URI from a login response to the core network configuration and then
 * reloads settings through NetworkConfigUpdater. Returns the reload result, or false when either
 * step throws.
 */
using Welletec.Cloud.SharedModel.Services;

namespace Welletec.Cloud.UI.Models
{
    public class LocationUriChangeService : ILocationUriChangeService, IEnableLogger
    {
        private readonly NetworkConfigUpdater _networkConfigUpdater;
    
        public LocationUriChangeService(NetworkConfigUpdater networkConfigUpdater)
        {
            _networkConfigUpdater = networkConfigUpdater;
        }
        
        public async Task<bool> UpdateLocationUriChange(string newLocationUri)
        {
            var serverChangeStatus = true;
            try
            {
                // The URI is stored before LoadSettings runs.
                Welletec.Cloud.Core.NetworkConfig.UpdateLocationUriFromLoginResponse(newLocationUri);
                serverChangeStatus = await _networkConfigUpdater.LoadSettings().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                serverChangeStatus = false;
            }
            
            return serverChangeStatus;
        }
    }
}
