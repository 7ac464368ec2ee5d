namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Writes lifecycle and crash reports to disk and replays them as metrics events.
    /// </summary>
    public interface IReportHandler
    {
        void WriteToReport<T>(T report, string reportName, string prefix);

        void WriteToNewReport<T>(T report, string reportName, string prefix);

        void PublishReport();
    }
}
