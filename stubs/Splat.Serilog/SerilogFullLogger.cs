// Stand-in for SerilogFullLogger of the Splat.Serilog package.
namespace Splat
{
    /// <summary>
    /// A Splat IFullLogger whose messages go to a Serilog logger.
    /// </summary>
    public class SerilogFullLogger : WrappingFullLogger
    {
        public SerilogFullLogger(global::Serilog.ILogger logger)
            : base(new SerilogLogger(logger))
        {
        }
    }
}
