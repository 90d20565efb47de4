using System;
using System.Diagnostics;

namespace ConfigurationManager.Services
{
	/// <summary>
	/// Process service
	/// </summary>
    static class ProcessService
	{
		/// <summary>
		/// Start a new process with the specified name, action and parameters
		/// </summary>
		/// <param name="name"></param>
		/// <param name="cmdLine"></param>
		/// <param name="exitHandler">The exit handler</param>
		/// <returns></returns>
        public static Process RunProcess(string name, string cmdLine, EventHandler exitHandler)
        {
            // Setup start info
            var startInfo = new ProcessStartInfo(name) { Arguments = cmdLine ?? "" };
            // Logged at Info level, so it is visible only at LogLevel 3 or higher.
            LogService.Info("Running external process: " + name + " " + startInfo.Arguments);

            // Instance the process
            var process = new Process { StartInfo = startInfo };

            // Extend the start info
            startInfo.UseShellExecute = false;				// Disable shell execute
            // CreateNoWindow takes effect only with UseShellExecute false. Without the shell, name
            // must be an executable, not a document.
            startInfo.CreateNoWindow = true;           // Disable the window

            // Handle the exit event
            process.EnableRaisingEvents = true;
            if (exitHandler != null)
            {
                // Exited fires only because EnableRaisingEvents is set. The handler is attached
                // before Start so that a quick exit is not missed.
                process.Exited += exitHandler;
            }

            // Start the process and return the instance
            process.Start();
            return process;
        }

		/// <summary>
		/// Start a new process with the specified name, action and parameters
		/// </summary>
		/// <param name="name"></param>
		/// <param name="action"></param>
		/// <returns></returns>
        public static Process StartProcess(string name, string action = "open")
        {
            // With the shell in use, name can be a document opened by its associated program under
            // the given verb. Process.Start can return null when no new process is started.
            return Process.Start(new ProcessStartInfo(name) { Verb = action, UseShellExecute = true });
        }
    }
}
