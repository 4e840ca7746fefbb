namespace Norvovio.EncoderBot {
	using System;
	using System.IO;
	using System.Windows.Forms;

	/// <summary>
	/// Manager class for our Encoding logging.
	/// </summary>
	public class EncodingLog : StreamWriter{
		/// <summary>
		/// Determines the path of the log file.
		/// </summary>
		public static readonly string LogFilePath = Application.StartupPath+@"\log.txt";

		/// <summary>
		/// The log that has been initialized - encoder bot can only work with it's own log.
		/// </summary>
		public static EncodingLog Log;
		/// <summary>
		/// Only InitializeLog creates instances. Passing false for append overwrites the previous
		/// run's log.
		/// </summary>
		private EncodingLog(string fileName,bool append): base(fileName,append){}

		/// <summary>
		/// Attempts to initialize a static log for the EncoderBot.
		/// </summary>
		/// <returns>true if the log was initialized, false if not.</returns>
		public static bool InitializeLog() {
			// On failure this returns false and Log keeps its previous value.
			try {
				// Create a log - overwrite existing .
				Log = new EncodingLog(LogFilePath,false);
				// Every line reaches the file at once, so the log survives even if the process
				// ends before FinalizeLog.
				Log.AutoFlush = true;
				return true;
			} catch (Exception) {
				// Couldn't - can't do anything about it - the file is probably opened elsewhere.
				return false;
			}
		}

		/// <summary>
		/// Closes the log and closes the file, if a log is open.
		/// </summary>
		public static void FinalizeLog() {
			// This clears up our log; Log is null until the next InitializeLog.
			if (Log != null) {
				Log.Close();
				Log = null;
			}
		}
	}
}
