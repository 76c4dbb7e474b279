using System;
using System.IO ;

namespace DataManager {

	/// <summary>
	/// Singleton that Logs application events - should be used in various
	/// places of the Mobile Expeditions application when we do not want
	/// to make changes to the expeditions.log log file since this log file
	/// only logs an entire deploy of a baseline to the emulator (so don't
	/// want to modify these files and thereby be responsible for the success
	/// of the entire Mobile Matrix deployment).  Also because when we do change
	/// a class used by Mobile Expeditions (e.g., XformsElement) the change 
	/// completely destroys expeditions. 
	/// 
	/// Only to be used in classes that otherwise would not log to the expeditions.log,
	/// events of a more global nature (messages that pertain to the entire Mobile
	/// Matrix deployment) should continue to implement the ILogger interface in their
	/// specified responsibilities.
	/// </summary>
	public sealed class AppEventLog {
		
		/// <summary>Logfile</summary>
		private static string logfile;

		/// <summary>
		/// Assigns the file that the application event log writes to.
		/// </summary>
		/// <param name="logfile">The file that log messages are appended to</param>
		public static void assignLogFile( FileInfo logfile ) {
			// The full path is captured at assignment, so later changes to the FileInfo do not
			// move the log.
			AppEventLog.logfile = logfile.FullName;
		}

		/// <summary>
		/// Logs a message to the AppEventLog prefixed by the current date and time.
		/// </summary>
		/// <param name="logMessage"></param>
		public static void Log (string logMessage) {
			// assignLogFile must run before the first Log call, because a null path makes
			// File.AppendText throw. The file is opened and closed for every message, which keeps
			// no handle between calls.
			using (StreamWriter w = File.AppendText(logfile)) {
				// Local time is used, not UTC.
				DateTime now = DateTime.Now;
				// The message also goes to the console, so it is visible even without reading the
				// file.
				Console.WriteLine("AppEventLog: " + logMessage);
				// date formatted as 20090122132956186 in C#
				// since SQL Server does dates that way.
				w.WriteLine("{0} : {1}", string.Format("{0:yyyyMMddHHmmssfff}", now), logMessage);
				w.Flush();
			}
		}
	}
}
