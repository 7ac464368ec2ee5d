namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// What a metrics event records: a single event, a transaction start or end, a span or an error.
    /// </summary>
    public enum MetricsEventOperation
    {
        Single,
        Start,
        End,
        Span,
        EndSpan,
        Error
    }
}
