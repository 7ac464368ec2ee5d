namespace Welletec.Cloud.UI
{
    /// <summary>
    /// Content templates of the settings window.
    /// </summary>
    public enum SettingsTemplateEnum
    {
        None,
        Empty,
        Menu,
        Help,
        Feedback,
        FeedbackView,
        SendMail,
        EditEmail,
        EditMail,
        EmailUpdate,
        EditNickName,
        EditNickname,
        EditDateName
    }
}
