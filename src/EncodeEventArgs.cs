using System;

namespace Norvovio.EncoderBot
{
	/// <summary>
	/// Summary description for EncodeEventArgs.
	/// </summary>
	public class EncodeEventArgs : EventArgs
	{
		/// <summary>
		/// Holds the item whose encoding state changed; it is set once in the constructor and never
		/// reassigned.
		/// </summary>
		private EncodeItem _item;

		/// <summary>
		/// Creates a new instance of the EncodeEventArg class
		/// </summary>
		/// <param name="item"></param>
		public EncodeEventArgs(EncodeItem item) 
		{
			_item = item;
		}

		/// <summary>
		/// Returns the EncodeEventArgs' EncodeItem property
		/// </summary>
		public EncodeItem Item 
		{
			get { return _item; }
		}		
	}
}
