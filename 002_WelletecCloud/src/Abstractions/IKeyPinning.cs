namespace Welletec.Cloud.Abstractions
{
    /// <summary>Key pinning policy: pins and their lifetime in seconds.</summary>
    public interface IKeyPinning
    {
        int MaxAge { get; }
        IKeyPin[] Pins { get; }
    }
}
