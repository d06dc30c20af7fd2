// Stand-in for TDSerilogNet6, the maker's logging library: a logger handing on to Serilog's console sink.
using Serilog;

namespace TDSerilogNet6;

/// <summary>
/// Program logger
/// </summary>
public class Logger
{
    private readonly Serilog.Core.Logger _logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();

    /// <summary>
    /// Logs an information.
    /// </summary>
    public void Information(string message) => _logger.Information(message);

    /// <summary>
    /// Logs a warning.
    /// </summary>
    public void Warning(string message) => _logger.Warning(message);

    /// <summary>
    /// Logs an error.
    /// </summary>
    public void Error(string message, Exception exception = null) => _logger.Error(exception, message);
}
