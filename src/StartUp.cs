using System;
using System.Windows.Forms;

namespace Norvovio.EncoderBot
{
	/// <summary>
	/// This is the starting point of the application - we do our initialization in here.
	/// </summary>
	public sealed class StartUp
	{
		/// <summary>
		/// The class only holds the static entry point.
		/// </summary>
		private StartUp() {}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		public static void Main(string[] args) {
			// Register the handler to log all unhandled exceptions in the application.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);
			// Go go go!!
			Application.Run(new EncoderBot());
		}

		/// <summary>
		/// Occurs when an exception is unhandled in the application.  Displays a message box giving the user the exception text.
		/// </summary>
		/// <param name="sender">The object this event originated from - should always be AppDomain.CurrentDomain.</param>
		/// <param name="e">Event args that hold the information about the exception thrown.</param>
		private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e) {
			// Closing the log and showing the message share one try block. FinalizeLog does
			// nothing when no log was created, so the message is still shown.
			try {
				// Try to close the log if we can..
				EncodingLog.FinalizeLog();
				// The cast assumes ExceptionObject is an Exception. If it is not, the cast throws
				// and the empty catch ends the handler.
				ExceptionUtilities.DisplayException("An unhandled exception has occurred.",(Exception)e.ExceptionObject);
			} catch (Exception) {
			}
		}
	}
}
