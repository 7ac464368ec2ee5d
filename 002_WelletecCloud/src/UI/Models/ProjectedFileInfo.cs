/*
 * Immutable description of one file or folder in the projected view, built from raw values or from
 * a server Command. The main constructor keeps Size and the Directory attribute consistent with
 * isDirectory. The Command constructor maps folders to the Directory attribute and takes the name
 * from the server path.
 */
using System.ComponentModel;
using System.IO;
using Welletec.Cloud.Core;

namespace Welletec.Cloud.UI.Models;

public sealed class ProjectedFileInfo
{
    public string UniqueId;
    public string Name { get; }
    public string RepoName { get; }
    public long Size { get; }
    public bool IsDirectory { get; }
    public DateTime CreationTime { get; }
    public DateTime LastAccessTime { get; }
    public DateTime LastWriteTime { get; }
    public DateTime ChangeTime { get; }
    public string Checksum { get; }
    public FileAttributes Attributes { get; }
    public string ServerPath { get; }

    public ProjectedFileInfo(string uniqueId, string repoName, long size, bool isDirectory, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, DateTime changeTime, string checksum, FileAttributes attributes, string name, string serverPath)
    {
        UniqueId = uniqueId;
        Name = name ?? repoName;
        RepoName = repoName;
        // Directories report size 0 whatever size was passed in.
        Size = isDirectory ? 0 : size;
        IsDirectory = isDirectory;
        CreationTime = creationTime;
        LastAccessTime = lastAccessTime;
        LastWriteTime = lastWriteTime;
        ChangeTime = changeTime;
        Checksum = checksum;
        // Forces the Directory flag on for folders and clears it for files. For example, a file
        // passed ReadOnly|Directory keeps only ReadOnly.
        Attributes = isDirectory ? attributes | FileAttributes.Directory : attributes & ~FileAttributes.Directory;
        ServerPath = serverPath;
    }
    /// <summary>
    /// All four timestamps come from VersionCreated. A trailing '/' is trimmed before taking the
    /// file name, so "docs/reports/" yields "reports". A null ServerPath gives a null name, which
    /// falls back to repoName.
    /// </summary>
    public ProjectedFileInfo(string uniqueId, string repoName, Command cmd) : this(uniqueId, repoName, cmd.Size, cmd.IsFolder(), cmd.VersionCreated.LocalDateTime,
        cmd.VersionCreated.LocalDateTime, cmd.VersionCreated.LocalDateTime,
        cmd.VersionCreated.LocalDateTime, cmd.Checksum, cmd.IsFolder() ? FileAttributes.Directory : FileAttributes.Normal, Path.GetFileName(cmd.ServerPath?.TrimEnd('/')), cmd.ServerPath)
    {
    }

    [Localizable(false)]
    public override string ToString()
    {
        // UniqueId, RepoName and ServerPath are left out of the text.
        return $"{nameof(Name)}: {Name}, " +
               $"{nameof(Size)}: {Size}, " +
               $"{nameof(IsDirectory)}: {IsDirectory}, " +
               $"{nameof(CreationTime)}: {CreationTime}, " +
               $"{nameof(LastAccessTime)}: {LastAccessTime}, " +
               $"{nameof(LastWriteTime)}: {LastWriteTime}, " +
               $"{nameof(ChangeTime)}: {ChangeTime}, " +
               $"{nameof(Checksum)}: {Checksum}, " +
               $"{nameof(Attributes)}: {Attributes}";
    }
}
