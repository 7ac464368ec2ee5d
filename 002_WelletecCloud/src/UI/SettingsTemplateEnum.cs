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
        SendMail,
        EditEmail,
        EmailUpdate,
        EditNickName,
        EditDateName,

        /// <summary>Spelling used by SettingsViewModel; the same value as EditEmail.</summary>
        EditMail = EditEmail,

        /// <summary>Spelling used by MyAccountViewModel; the same value as EditNickName.</summary>
        EditNickname = EditNickName,

        /// <summary>Spelling used by HelpViewModel; the same value as Feedback.</summary>
        FeedbackView = Feedback
    }
}
