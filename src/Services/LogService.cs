using System;

namespace ConfigurationManager.Services
{
	/// <summary>
    /// Log file service
	/// </summary>
    static class LogService
	{
		/// <summary>
		/// Gets or sets the logging level.
		/// </summary>
        public static int LogLevel { get; set; }

		/// <summary>
        /// Log the informational message.
		/// </summary>
		/// <param name="message"></param>
        public static void Info(string message)
		{
		    // Levels: 1 logs errors, 2 adds warnings, and 3 or more adds info. At 0 none of these
		    // are written. Message ignores the level entirely.
		    if (LogLevel > 2)
		    {
                LogMessage("INFO : " + message);
		    }
		}

    	/// <summary>
        /// Log the warning message.
		/// </summary>
		/// <param name="message"></param>
        public static void Warning(string message)
        {
            if (LogLevel > 1)
            {
                LogMessage("WARN : " + message);
            }
        }

		/// <summary>
        /// Log the error message.
		/// </summary>
		/// <param name="message"></param>
        public static void Error(string message)
        {
            if (LogLevel > 0)
            {
                LogMessage("ERROR: " + message);
            }
        }

        /// <summary>
        /// Log unformatted message.
		/// </summary>
		/// <param name="message"></param>
		public static void Message(string message)
		{
			LogMessage(message);
		}

		#region Logging Methods

        private static void LogMessage(string message)
        {
            // Written to standard output with the time of day only, e.g. "14:05:09.123 - WARN :
            // ...".
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " - " + message);
        }

		#endregion
    }
}
