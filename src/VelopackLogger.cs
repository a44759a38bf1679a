using Microsoft.Extensions.Logging;
using Velopack.Logging;
using SymeRio.Managers;

namespace SymeRio
{
    /// <summary>
    /// Writes Velopack's diagnostic messages to the app's log file.
    /// </summary>
    public class VelopackLogger : IVelopackLogger
    {
        private static readonly ILogger _logger = LoggingManager.GetLogger<VelopackLogger>();

        /// <summary>
        /// VelopackLogLevel has the same names and values (Trace 0 … Critical 5) as LogLevel, so a
        /// cast maps it. The message goes in as an argument, so braces in it are not read as a
        /// template.
        /// </summary>
        public void Log(VelopackLogLevel logLevel, string? message, Exception? exception)
        {
            _logger.Log((LogLevel)logLevel, exception, "{Message}", message);
        }
    }
}
