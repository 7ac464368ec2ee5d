namespace Welletec.Cloud.Abstractions
{
    public enum UserType
    {
        Primary,
        Member
    }
}
