namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Line of business of the signed-in user, parsed from the sign-in answer.
    /// </summary>
    public enum DalradexLOB
    {
        None,
        Wireless,
        Wireline,
    }
}
