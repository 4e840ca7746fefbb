using System;
using System.Windows.Forms;

namespace Norvovio.EncoderBot
{
	/// <summary>
	/// Shows the exceptions of the application to the user.
	/// </summary>
	public sealed class ExceptionUtilities
	{
		/// <summary>
		/// The class only holds static members.
		/// </summary>
		private ExceptionUtilities() {}

		/// <summary>
		/// Displays a message box with the given message and the text of the exception.
		/// </summary>
		/// <param name="message">What the application was doing when the exception occurred.</param>
		/// <param name="e">The exception whose text is shown.</param>
		public static void DisplayException(string message, Exception e) {
			MessageBox.Show(message + "\n\n" + e.Message, "EncoderBot", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
