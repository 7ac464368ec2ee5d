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
        EditEmail,
        EditNickName
    }
}
