// Stand-in for the locator extension of the Splat.Serilog package.
namespace Splat.Serilog
{
    /// <summary>
    /// Makes Splat's this.Log() write through Serilog.
    /// </summary>
    public static class MutableDependencyResolverExtensions
    {
        /// <summary>
        /// Each logger is built when asked for, over the global Serilog logger current at that
        /// time, so a Log.Logger replaced later is still used.
        /// </summary>
        public static void UseSerilogFullLogger(this IMutableDependencyResolver instance)
        {
            instance.RegisterConstant<ILogManager>(new FuncLogManager(type => new SerilogFullLogger(global::Serilog.Log.Logger.ForContext(type))));
        }
    }
}
