/*
 * Adapts the shell's IExplorerCommand calls to five async hooks that subclasses implement. Each
 * COM method blocks on its hook with GetAwaiter().GetResult() and turns the outcome into an
 * HRESULT. A result comes back as S_OK, a null or empty string or a NotImplementedException as
 * E_NOTIMPL, and any other exception as E_FAIL, so none of these hooks lets an exception reach the
 * caller. Only Invoke reads the selected items; the title, state, icon and tooltip hooks get an
 * empty sequence. Flags are fixed, and the canonical name and sub-commands are not implemented.
 */
using Welletec.Cloud.CloudSyncEngine;
using static Welletec.Cloud.CloudSyncEngine.CseShell32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Cloud.UI.Models
{
    public abstract class CloudFilesContextMenuVerbBase : Welletec.Cloud.SharedModel.CloudSyncEngine.IExplorerCommand
    {
        protected abstract Task<string> GetMenuTitleAsync(IEnumerable<string> filesPath);
        protected abstract Task InvokeMenuCommandAsync(IEnumerable<string> filesPath);
        protected abstract Task<EXPCMDSTATE> GetMenuStateAsync(IEnumerable<string> filesPath);
        protected abstract Task<string> GetMenuIconAsync(IEnumerable<string> filesPath);
        protected abstract Task<string> GetMenuToolTipAsync(IEnumerable<string> filesPath);

        public int GetTitle(IShellItemArray itemArray, out string title)
        {
            title = null;
            // The item array is not read here; only Invoke passes the selected paths on.
            IEnumerable<string> filesPath = Enumerable.Empty<string>();
            try
            {
                // Blocks the calling thread until the hook finishes; a null or empty title means
                // the verb reports E_NOTIMPL instead of an empty label.
                title = GetMenuTitleAsync(filesPath).GetAwaiter().GetResult();
                if (string.IsNullOrEmpty(title))
                {
                    return HRESULT.E_NOTIMPL;
                }

                return HRESULT.S_OK;
            }
            catch (NotImplementedException)
            {
                return HRESULT.E_NOTIMPL;
            }
            catch (Exception ex)
            {
                return HRESULT.E_FAIL;
            }
        }

        public int Invoke(IShellItemArray itemArray, object bindCtx)
        {
            var filesPath = new List<string>();
            try
            {
                // Indices run from 0 to GetCount() - 1; if reading any item throws, the hook never
                // runs and E_FAIL is returned.
                for (uint i = 0; i < itemArray.GetCount(); i++)
                {
                    filesPath.Add(itemArray.GetItemAt(i).GetDisplayName(SIGDN.SIGDN_FILESYSPATH));
                }

                // The hook runs once, with every collected path, only after all items have been
                // read.
                InvokeMenuCommandAsync(filesPath).GetAwaiter().GetResult();
                return HRESULT.S_OK;
            }
            catch (NotImplementedException)
            {
                return HRESULT.E_NOTIMPL;
            }
            catch (Exception ex)
            {
                return HRESULT.E_FAIL;
            }
        }

        public int GetState(IShellItemArray itemArray, bool okToBeSlow, out EXPCMDSTATE commandState)
        {
            // Set before the try so that the E_FAIL path still leaves the command enabled; only a
            // NotImplementedException hides it.
            commandState = EXPCMDSTATE.ECS_ENABLED;
            IEnumerable<string> filesPath = Enumerable.Empty<string>();
            try
            {
                // A null selection returns E_NOTIMPL with the state still ECS_ENABLED.
                if (itemArray == null)
                {
                    return HRESULT.E_NOTIMPL;
                }
                commandState = GetMenuStateAsync(filesPath).GetAwaiter().GetResult();
                return HRESULT.S_OK;
            }
            catch (NotImplementedException)
            {
                commandState = EXPCMDSTATE.ECS_HIDDEN;
                return HRESULT.E_NOTIMPL;
            }
            catch (Exception ex)
            {
                return HRESULT.E_FAIL;
            }
        }

        public int GetFlags(out EXPCMDFLAGS flags)
        {
            // The same flags are returned for every call, with no hook involved.
            flags = EXPCMDFLAGS.ECF_DEFAULT;
            return HRESULT.S_OK;
        }

        public int GetIcon(IShellItemArray itemArray, out string resourceString)
        {
            resourceString = null;
            IEnumerable<string> filesPath = Enumerable.Empty<string>();
            try
            {
                // The hook's string is passed to the shell unchanged as the icon resource.
                resourceString = GetMenuIconAsync(filesPath).GetAwaiter().GetResult();
                if (string.IsNullOrEmpty(resourceString))
                {
                    return HRESULT.E_NOTIMPL;
                }

                return HRESULT.S_OK;
            }
            catch (NotImplementedException)
            {
                return HRESULT.E_NOTIMPL;
            }
            catch (Exception ex)
            {
                return HRESULT.E_FAIL;
            }
        }

        public int GetToolTip(IShellItemArray itemArray, out string tooltip)
        {
            tooltip = null;
            IEnumerable<string> filesPath = Enumerable.Empty<string>();
            try
            {
                tooltip = GetMenuToolTipAsync(filesPath).GetAwaiter().GetResult();
                if (string.IsNullOrEmpty(tooltip))
                {
                    return HRESULT.E_NOTIMPL;
                }

                return HRESULT.S_OK;
            }
            catch (NotImplementedException)
            {
                return HRESULT.E_NOTIMPL;
            }
            catch (Exception ex)
            {
                return HRESULT.E_FAIL;
            }
        }

        /// <summary>
        /// Reports no canonical name, leaving the out value as Guid.Empty.
        /// </summary>
        public int GetCanonicalName(out Guid guid)
        {
            guid = Guid.Empty;
            return HRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// No sub-commands, so the verb appears as a single menu entry.
        /// </summary>
        public int EnumSubCommands(out IEnumExplorerCommand commandEnum)
        {
            commandEnum = null;
            return HRESULT.E_NOTIMPL;
        }

    }
}
