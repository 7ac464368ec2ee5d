/*
 * Adapts the cross-solution logger interface to Splat, forwarding info messages, error messages
 * and exceptions to this type's Splat logger.
 */
using Welletec.CrossSolution;
using System;
using Splat;

namespace Welletec.Cloud.UI.Devices;

public class SplatLogger : Welletec.CrossSolution.ILogger, IEnableLogger
{
    public void Info(string message) => this.Log().Info(message);

    public void Error(string message) => this.Log().Error(message);

    public void Error(Exception exception) => this.Log().Error(exception);
}
