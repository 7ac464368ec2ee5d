namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// A feature that is on or off.
    /// </summary>
    public interface IFeatureValue
    {
        bool IsEnabled { get; }
    }
}
