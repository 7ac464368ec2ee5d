using System.Threading.Tasks;
using Splat;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.Core;

namespace Welletec.Cloud.UI.Platform
{
    /// <summary>
    /// Applies a directory tree's check states to the virtual filesystem by walking the real
    /// folders on disk under the root. Checked folders subscribe and unchecked ones unsubscribe.
    /// </summary>
    public class SelectiveSync : ISelectiveSync, IEnableLogger
    {
        private readonly SyncDataContext _syncDataContext;
        private readonly IVirtualFilesystem _virtualFilesystem;

        /// <summary>
        /// Filled only by LoadIncludedPathCache and emptied only by ClearIncludedPathCache.
        /// UpdatePath never adds to it, so an uncached root is registered on every call.
        /// </summary>
        private HashSet<string> _includedCache = new();

        /// <summary>
        /// Per-call state for UpdatePath, read by Include_ExcludeChildren and cleared at the end.
        /// Overlapping UpdatePath calls would overwrite each other's lists.
        /// </summary>
        private List<DirectoryViewModel> _children = new List<DirectoryViewModel>();
        private List<string> _selChildren = new List<string>();


        public SelectiveSync(SyncDataContext syncDataContext)
        {
            _syncDataContext = syncDataContext;
            _virtualFilesystem = syncDataContext.VirtualFilesystem;
        }


        public async Task LoadIncludedPathCache()
        {
            // lookup paths marked as local in cloud engine table.
            var localPaths = (await _syncDataContext.SyncDbProvider.CloudEngineTable.AsQuery().ToListAsync().ConfigureAwait(false))
                .Where(p => p.IsLocal)
                .Select(root => root.Path)
                .ToList();

            foreach (var path in localPaths)
            {
                _includedCache.Add(path);
            }
        }

        public async Task UpdatePath(SyncRoot syncRoot, RootDirectoryViewModel directory)
        {
            // Flatten yields every descendant, so _selChildren holds checked folders at any depth,
            // not only direct children.
            _children = directory.Files.Flatten().ToList();

            _selChildren = _children
                .Where(s => s.IsChecked.GetValueOrDefault())
                .Select(s => s.Path).ToList();

            // If there are no selected children, where for the root and cascaded children are unselected. Ensure they're removed from projection
            if (_selChildren.Count == 0 && directory.IsChecked == false)
            {
                // Runs only when nothing under the root is checked and the root is explicitly
                // false. A null root state does not trigger it.
                await _virtualFilesystem.UnsubscribeLocalFolder(directory.Path).ConfigureAwait(continueOnCapturedContext: false);
            }

            // Included cache not yet loaded or path not present in it yet.
            if (_includedCache.Count() == 0 || !_includedCache.Contains(directory.Path))
            {
                // Register and connect path if not already done.
                if (!(await RegisterConnect(directory.Path).ConfigureAwait(continueOnCapturedContext: false)))
                {
                    // If registration fails, no include or exclude is sent for this root.
                    return;
                }
            }

            // Include or exclude root folder itself.
            _virtualFilesystem.IncludeExcludeFolder(directory.Path, directory.IsChecked.GetValueOrDefault() ? NotifyCloudAction.Subscribe : NotifyCloudAction.UnSubscribe);

            // Include or exclude children.
            await Include_ExcludeChildren(directory.Path).ConfigureAwait(continueOnCapturedContext: false);

            // Clean up previously accumulated items
            _selChildren.Clear();
            _children.Clear();
        }

        /// <summary>
        /// Recurses one disk level at a time. A selected folder is subscribed, and each of its
        /// view-model descendants follows its own check state. Otherwise a clean matching entry is
        /// unsubscribed alone, and anything else is unsubscribed and descended into.
        /// </summary>
        private async Task Include_ExcludeChildren(string dirPth)
        {
            try
            {
                var rootDir = new DirectoryInfo(dirPth);
                var dirs = rootDir.GetDirectories("*", SearchOption.TopDirectoryOnly);

                foreach (var dir in dirs)
                {
                    var dirPath = dir.FullName;

                    // if folder is selected, Include folder with all it's subfolders
                    if (_selChildren.Contains(dirPath))
                    {
                        // The path came from _children, so FirstOrDefault finds an entry. Disk and
                        // view-model paths must match exactly for Contains to hit.
                        var selecteds = _children
                            .Where(s => s.Path == dirPath).FirstOrDefault().Files.Flatten();

                        _virtualFilesystem.IncludeExcludeFolder(dirPath, NotifyCloudAction.Subscribe);

                        foreach (var selected in selecteds)
                        {
                            _virtualFilesystem.IncludeExcludeFolder(selected.Path, selected.IsChecked.GetValueOrDefault() ? NotifyCloudAction.Subscribe : NotifyCloudAction.UnSubscribe);
                        }
                    }
                    else
                    {
                        // look up a known child whose path is this folder
                        var childPath = _children.Where(s => s.Path == dirPath).FirstOrDefault();

                        // If the child is in the list AND it's NOT dirty, exclude just that child
                        if (childPath is not null && !childPath.IsAnyDirtyRecursive)
                        {
                            // The entry unsubscribed is the one whose path equals dirPath exactly.
                            _virtualFilesystem.IncludeExcludeFolder(childPath.Path, NotifyCloudAction.UnSubscribe);
                        }
                        else
                        {
                            _virtualFilesystem.IncludeExcludeFolder(dirPath, NotifyCloudAction.UnSubscribe);
                            await Include_ExcludeChildren(dirPath).ConfigureAwait(continueOnCapturedContext: false);
                        }
                    }
                }
            }
            catch (System.UnauthorizedAccessException e)
            {
                // A failure stops only this level. Folders already handled keep their new state,
                // and a parent call's loop continues.
                this.Log().Error("UnauthorizedAccessException for directories: {0}", new object[] { dirPth, e.Message });
            }
            catch (System.Exception e)
            {
                this.Log().Error("Couldn't iterate through directories :{0}", new object[] { dirPth, e.Message });
            }
        }

        public void ClearIncludedPathCache()
        {
            _includedCache.Clear();
        }

        private async Task<bool> RegisterConnect(string localBackUpPath)
        {
            if (!_virtualFilesystem.Initialize(localBackUpPath, true))
            {
                return false;
            }

            // Start runs only after Initialize succeeds for this path.
            await _virtualFilesystem.Start().ConfigureAwait(continueOnCapturedContext: false);

            return true;
        }
    }
}
