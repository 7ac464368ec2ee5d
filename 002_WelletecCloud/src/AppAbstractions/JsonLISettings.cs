namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// The last signed-in user, as saved in the JSON settings.
    /// </summary>
    public class JsonLISettings
    {
        public string UserId { get; set; }
    }
}
