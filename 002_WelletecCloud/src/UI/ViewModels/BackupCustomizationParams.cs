/*
 * A plain settings bag for backup customization; the dropped-file list starts empty, not null,
 * unless a caller replaces it.
 */
using Welletec.Cloud.Core;
using System.Collections.Generic;

namespace Welletec.Cloud.UI.ViewModels
{
    public class BackupCustomizationParams
    {
        public bool IsModalMode { get; set; }
        public bool IsCustomized { get; set; }
		public List<FileDropped> FilesSelectedForBackup { get; set; } = new List<FileDropped>();

        public string UserName { get; set; }
    }
}
