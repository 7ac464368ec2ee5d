namespace Welletec.CrossCutting
{
    /// <summary>Service error conditions; for the workflow service the error code is one of these.</summary>
    public enum ServiceErrorType
    {
        Unknown = 0,
        AccountOutOfStorageSpace = 1,
        CloudUsedSpaceReachedSoft = 2,
        SyncFolderNotFoundInCloud = 3
    }
}
