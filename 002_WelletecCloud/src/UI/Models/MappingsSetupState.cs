/*
 * Runs the mappings setup step by handing control to AddDeviceSetup with CancelPerpetualSync as
 * the suggested next trigger, and returns whatever trigger that setup produces.
 */
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Splat;

namespace Welletec.Cloud.UI.Models
{
    public class MappingsSetupState : SyncStateAbstract, IEnableMetricsEventManager, IEnableLogger
    {
        private readonly AddDeviceSetup _addDeviceSetup;

        public MappingsSetupState(AddDeviceSetup addDeviceSetup)
            : base(SyncStates.MappingsSetup)
        {
            _addDeviceSetup = addDeviceSetup;
        }
        
        public override async Task<SyncTriggers> Execute()
        {
            var nextTrigger = SyncTriggers.CancelPerpetualSync;

            return await _addDeviceSetup.Execute(nextTrigger).ConfigureAwait(false);
        }

    }
}
