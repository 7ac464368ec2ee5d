namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Marks the data context shared by the states of one state machine.
    /// </summary>
    public interface IDataContext
    {
    }
}
