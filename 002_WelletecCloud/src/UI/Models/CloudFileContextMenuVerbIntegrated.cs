/*
 * Supplies the concrete Explorer context-menu command. It gives a fixed title, an enabled state,
 * an icon file next to the assembly and no tooltip. Its action stamps a custom property onto each
 * selected file. The empty COM-visible subclass carries the class identity attributes, and the
 * base-derived class holds the behaviour that CloudFilesContextMenuVerbBase calls from its
 * IExplorerCommand methods.
 */
using Welletec.Cloud.CloudSyncEngine;
using static Welletec.Cloud.CloudSyncEngine.CseShell32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Provider;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// When inherited from the context menu verb defines integrated cloud files context menu verb
    /// </summary>
    [Guid("9C923BF3-3A4B-487B-AB4E-B4CF87FD1C25")]
    [ProgId("DemoApp.ContextMenuVerb")]
    [ComVisible(true)]
    public class ContextMenuVerbIntegrated : CloudFilesContextMenuVerbIntegratedBase
    {
    }

    public class CloudFilesContextMenuVerbIntegratedBase : CloudFilesContextMenuVerbBase
    {
        /// <summary>
        /// A relative path with Windows separators, resolved against the assembly's folder in
        /// GetMenuIconAsync.
        /// </summary>
        const string contextMenuIconName = "Resources\\CseIcons\\cse-context-icon.ico";

        protected override async Task<string> GetMenuTitleAsync(IEnumerable<string> filesPath)
        {
            return "TestCommand";
        }

        protected override async Task InvokeMenuCommandAsync(IEnumerable<string> filesPath)
        {
            try
            {
                // One property object is built once and reused for every selected file.
                StorageProviderItemProperty testProp = new StorageProviderItemProperty() { Id = 3, Value = "Value3", IconResource = "shell32.dll,-259" };
                foreach (string filePath in filesPath)
                {
                    // If a path cannot be resolved or the property cannot be set, the exception
                    // ends the loop, so later files stay unchanged, and Invoke turns it into
                    // E_FAIL.
                    await StorageProviderItemProperties.SetAsync(await StorageFile.GetFileFromPathAsync(filePath), new StorageProviderItemProperty[] { testProp });
                    // Tells the shell the item changed, given as a wide-character path, so
                    // Explorer refreshes what it shows for it.
                    CseShell32.SHChangeNotify(CseShell32.SHCNE.SHCNE_UPDATEITEM, (CseShell32.SHCNF.SHCNF_PATHW), filePath, null);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        protected override async Task<EXPCMDSTATE> GetMenuStateAsync(IEnumerable<string> filesPath)
        {
            EXPCMDSTATE commandState = EXPCMDSTATE.ECS_ENABLED;

            return commandState;
        }

        protected override async Task<string> GetMenuIconAsync(IEnumerable<string> filesPath)
        {
            try
            {
                // For example, an assembly in C:\App gives
                // C:\App\Resources\CseIcons\cse-context-icon.ico.
                return Path.Combine(Path.GetDirectoryName(typeof(CloudFilesContextMenuVerbIntegratedBase).Assembly.Location), contextMenuIconName);
            }
            catch (Exception ex)
            {
                throw;
            }

        }

        protected override async Task<string> GetMenuToolTipAsync(IEnumerable<string> filesPath)
        {
            try
            {
                // A null tooltip makes the base GetToolTip return E_NOTIMPL.
                string toolTip = null;
                return toolTip;
            }
            catch (Exception ex)
            {
                throw;
            }

        }
    }
}
