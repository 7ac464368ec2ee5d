/*
 * Result of a placeholder content fetch: whether the item was found, its cache file path and a
 * status message.
 */
namespace Welletec.Cloud.UI.Models;

public class PlaceHolderData
{
    public bool Found { get; set; }
    public string? CachePath { get; set; }
    public string? Message { get; set; }
    public PlaceHolderData(bool found, string? cachePath, string? message) 
    {
        Found = found;
        CachePath = cachePath;
        Message= message;
    }
}
