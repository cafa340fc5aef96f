using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace PELDEBEX.ClientLibrary.Log
{
    /// <summary>
    /// Holds the program's logger factory and hands out its loggers. Until the program sets one,
    /// nothing is logged.
    /// </summary>
    public static class LogManager
    {
        private static ILoggerFactory loggerFactory = NullLoggerFactory.Instance;
        public static ILoggerFactory LoggerFactory
        {
            get
            {
                return loggerFactory;
            }
            set
            {
                loggerFactory = value ?? NullLoggerFactory.Instance;
            }
        }

        public static ILogger GetLogger(string categoryName)
        {
            return loggerFactory.CreateLogger(categoryName);
        }
    }
}
