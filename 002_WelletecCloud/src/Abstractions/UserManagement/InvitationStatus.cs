namespace Welletec.Cloud.Abstractions.UserManagement
{
    public enum InvitationStatus
    {
        Accepted,
        Invited
    }
}
