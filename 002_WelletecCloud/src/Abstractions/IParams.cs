namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// A dialog that receives arguments before it is shown.
    /// </summary>
    public interface IParams
    {
        void FetchArguments<T>(T param);
    }
}
