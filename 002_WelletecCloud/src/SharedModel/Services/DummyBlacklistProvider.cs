/*
 * Reports no file as blacklisted for any type: uploads go through IsInRestoreBlacklist, which
 * returns false, and other types return false directly.
 */
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.SharedModel.Services;

public class DummyBlacklistProvider : IBlacklistProvider
{
    public bool IsBlacklisted(string filename, BlacklistType blacklistType)
    {
        if (blacklistType == BlacklistType.Upload)
        {
            return IsInRestoreBlacklist(filename);
        }

        return false;
    }

    protected bool IsInRestoreBlacklist(string filename)
    {
        return false;
    }
}
