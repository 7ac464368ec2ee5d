namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// State of the automatic update check box, as reported to metrics.
    /// </summary>
    public class AutomaticUpdateCheckboxStates : Enumeration
    {
        public static readonly AutomaticUpdateCheckboxStates NotSelected = new AutomaticUpdateCheckboxStates(0, nameof(NotSelected));

        public static readonly AutomaticUpdateCheckboxStates Selected = new AutomaticUpdateCheckboxStates(1, nameof(Selected));

        private AutomaticUpdateCheckboxStates(int id, string name)
            : base(id, name)
        {
        }
    }
}
