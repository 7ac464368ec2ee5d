/*
 * Shows a file's transfer progress in two places. It reports completed and total bytes to the
 * cloud filter for the given connection and transfer keys. It then writes the same values into the
 * item's shell property store and tells the shell the item changed, so views refresh.
 */
using Welletec.Cloud.CloudSyncEngine;
using Welletec.CrossCutting;
using Splat;
using System;
using System.IO;
using System.Runtime.InteropServices;
using static Welletec.Cloud.CloudSyncEngine.CseApi;
using static Welletec.Cloud.CloudSyncEngine.CseShell32;
using static Welletec.Cloud.CloudSyncEngine.CseOle32;

namespace Welletec.Cloud.UI.Models
{
    public class PlaceHolderUtilities
    {
        private static readonly PROPERTYKEY PKey_StorageProviderTransferProgress = new PROPERTYKEY(new Guid(0xe77e90df, 0x6271, 0x4f5b, 0x83, 0x4f, 0x2d, 0xd1, 0xf2, 0x45, 0xdd, 0xa4), 4);

        public static void ApplyTransferStateToFile(string fullPath, long total, long completed, CF_CONNECTION_KEY connectionKey, CF_TRANSFER_KEY transferKey)
        {
            // This report runs outside the try block, so only the shell-side steps below have
            // their exceptions caught and logged.
            CfReportProviderProgress(connectionKey, transferKey, total, completed);

            try
            {
                // 2. Update Shell UI Property Store
                using (var item = ComReleaserFactory.Create(SHCreateItemFromParsingName<IShellItem2>(fullPath, null)))
                {
                    // Volatile-only, read-write access is requested so that the progress values
                    // can be set and committed.
                    var uiPropertyGetFlag = (GETPROPERTYSTOREFLAGS.GPS_VOLATILEPROPERTIESONLY |
                        GETPROPERTYSTOREFLAGS.GPS_READWRITE);
                    var iidPropertyStore = typeof(IPropertyStore).GUID;
                    using (var propertyStore = ComReleaserFactory.Create(item.Item.GetPropertyStore(uiPropertyGetFlag, in iidPropertyStore)))
                    {
                        // Transferred / total
                        propertyStore.Item.SetValue(PKey_StorageProviderTransferProgress, new long[] { completed, total });
                        // The status stays transferring while completed is below total: 40 of 100
                        // gives STS_TRANSFERRING, and 100 of 100 gives STS_NONE.
                        propertyStore.Item.SetValue(PROPERTYKEY.System.SyncTransferStatus, completed < total ? SYNC_TRANSFER_STATUS.STS_TRANSFERRING : SYNC_TRANSFER_STATUS.STS_NONE);

                        propertyStore.Item.Commit();
                    }
                }

                // 3. Notify Shell the overlay state changed
                using (var fullPathMem = new SafeCoTaskMemString(fullPath, CharSet.Unicode))
                {
                    SHChangeNotify(
                        SHCNE.SHCNE_UPDATEITEM,
                        SHCNF.SHCNF_PATHW,
                        fullPathMem,
                        null
                    );
                }
            }
            catch (Exception ex)
            {
                // Failures in the shell steps are logged and not rethrown to the caller.
                Locator.Current.GetService<IFullLogger>().Error(ex, "Exception occurred while showing progress bar.");
            }
        }
    }
}
