namespace Welletec.Cloud.Abstractions
{
    /// <summary>One pinned public-key hash of a domain.</summary>
    public interface IKeyPin
    {
        string Domain { get; }
        string Value { get; }
    }
}
