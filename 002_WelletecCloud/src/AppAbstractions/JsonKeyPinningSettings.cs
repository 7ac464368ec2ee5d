namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// The pinned server keys, serialized, as saved in the JSON settings.
    /// </summary>
    public class JsonKeyPinningSettings
    {
        public string SerializedPins { get; set; } = string.Empty;
    }
}
