namespace Norvovio.EncoderBot {
	using System;
	using System.Collections;
	using System.IO;
	using System.Windows.Forms;

	/// <summary>
	/// A delegate that handles encoding events.
	/// </summary>
	public delegate void EncodeEventHandler(object sender, EncodeEventArgs e);

	/// <summary>
	/// Manages the group of encoding processes that need to take place to encode a list of files with
	/// a list of profiles.
	/// </summary>
	public class EncodingManager {

		#region Properties and Events
		/// <summary>
		/// Occurs when the user has canceled all the encoding.
		/// </summary>
		public event EncodeEventHandler Canceled;
		/// <summary>
		/// Occurs when all the encoding tasks are complete.
		/// </summary>
		public event EncodeEventHandler Completed;
		/// <summary>
		/// Occurs when the next item is being encoded.
		/// </summary>
		public event EncodeEventHandler NextItem;
		/// <summary>
		/// Determines if the encoding manager is currently encoding.
		/// </summary>
		public bool Encoding { get { return _encoding; } }
		/// <summary>
		/// Determines if the encoding manager is performing some sort of action (could be encoding or building a queue).
		/// </summary>
		public bool Working { get { return _working; } }
		/// <summary>
		/// Gets the current file position of the file being encoded.
		/// </summary>
		public int CurrentFilePosition { get { return _currentFilePosition; } }
		/// <summary>
		/// Gets the total number of files that the encoding manager is encoding.
		/// </summary>
		public int TotalFileCount { get { return _totalFileCount; } }
		/// <summary>
		/// Gets the current EncodeItem that is being encoded.
		/// </summary>
		public EncodeItem CurrentEncodeItem { 
			// The item being encoded stays at the head of the queue and is removed only when it
			// completes. Returns null once the queue is empty.
			get { 
				if (_encodingQueue.Count > 0) {
					return _encodingQueue.Peek() as EncodeItem;
				} else {
					return null;
				}
			} 
		}
		#endregion

		#region Private

		/// <summary>
		/// List of media files that we are encoding.
		/// </summary>
		private ArrayList _mediaFiles;

		/// <summary>
		/// List of profile paths that are to be encoded with for each of the source files.
		/// </summary>
		private ArrayList _profiles;

		/// <summary>
		/// The encoding queue that we keep our encoding items in.
		/// </summary>
		private Queue _encodingQueue;

		/// <summary>
		/// The output directory that converted files are routed to.
		/// </summary>
		private string _outputDirectory;

		/// <summary>
		/// Determines the file that we are currently on.
		/// </summary>
		private int _currentFilePosition;

		/// <summary>
		/// Keeps track of how many items total were in the queue at the beginning of the encoding process.
		/// </summary>
		private int _totalFileCount;

		/// <summary>
		/// Determines whether we are currently working or not.
		/// </summary>
		private bool _working;
		/// <summary>
		/// Determines if we are currently encoding.
		/// </summary>
		private bool _encoding;
		#endregion

		/// <summary>
		/// Creates an EncodingManager for the given media files, profiles and output directory.
		/// </summary>
		/// <param name="mediaFiles">A list of media files that are to be encoded with the given profiles.</param>
		/// <param name="profiles">A list of profiles that should be used when converting the files in the  mediaFiles list.</param>
		/// <param name="outputDirectory">The output destination of the converted files.</param>
		public EncodingManager(ArrayList mediaFiles, ArrayList profiles, string outputDirectory) {
			// Make sure our params are not null..
			if (mediaFiles == null) {
				throw new ArgumentNullException("mediaFiles");
			}
			if (profiles == null) {
				throw new ArgumentNullException("profiles");
			}
			if (outputDirectory == null) {
				throw new ArgumentNullException("outputDirectory");
			} 

			// Both lists must be non-empty, because the queue is their cross product.
			if (mediaFiles.Count <= 0) {
				throw new ArgumentException("mediaFiles must contain at least one item");
			}
			if (profiles.Count <= 0) {
				throw new ArgumentException("profiles must contain at least one item");
			}

			// Make sure our output directory exists - otherwise create it..
			if (!Directory.Exists(outputDirectory)) {
				// A failure to create the directory is rethrown as an ArgumentException, with the
				// original error kept as the inner exception.
				try {
					Directory.CreateDirectory(outputDirectory);
					// Write it to the log, if one is open; LoadEncodingQueue creates the log of a run.
					if (EncodingLog.Log != null)
						EncodingLog.Log.WriteLine("The outputDirectory did not exist so it was created at {0}.",outputDirectory);
				} catch (Exception e) {
					// Couldn't make it - throw an exception..
					throw new ArgumentException(String.Format("Unable to create outputDirectory: {0}",outputDirectory),"outputDirectory",e);
				}
			}

			// Store our output directory.
			_outputDirectory = outputDirectory;

			// Store our mediaFiles and profiles and create our empty encoding queue.
			_mediaFiles = mediaFiles;
			// The lists are stored by reference, so a caller's changes before LoadEncodingQueue
			// change what gets queued.
			_profiles = profiles;

			// Create our queue...
			_encodingQueue = new Queue();

			// Starting position has to be set - so we know where we are in the queue.
			_currentFilePosition = 1;
		}

		/// <summary>
		/// Performs the process of building the encoding queue.
		/// </summary>
		public void LoadEncodingQueue() {
			// Make sure we are not working - if we are - display an error.
			if (!_working) {
				// Set our flag to signal that we are working...
				_working = true;

				// Create our static log. Without it nothing can be logged, so the queue is not built.
				if (!EncodingLog.InitializeLog()) {
					_working = false;
					throw new IOException("Unable to open the log file: " + EncodingLog.LogFilePath);
				}
				
				// Clear out our list -- if it is already empty - this won't do anything.
				_encodingQueue.Clear();
				// A new queue starts at its first file.
				_currentFilePosition = 1;
				// Everything logged here goes through EncodingLog.Log, which InitializeLog has
				// just created.
				EncodingLog.Log.WriteLine(DateTime.Now+" - Building Encoding Queue");

				// Pull all the media files out.  For each file we need to run through each of the profiles.
				for (int i=0; i < _mediaFiles.Count; i++) {
					// Grab our media file.
					string mediaFile = _mediaFiles[i].ToString();

					// Every media file is paired with every profile, file by file. For example, 2
					// files with 3 profiles give 6 items: A with P1, P2 and P3, then B with P1, P2
					// and P3.
					for (int j=0; j < _profiles.Count; j++) {
						// Grab our profile.
						string profile = _profiles[j].ToString();
				
						// An item that cannot be created is logged and skipped. The total counts
						// only the items added, and it can be 0.
						try {
							// Here we create our EncodeItem's.  This pairs up a media file with a profile.
							EncodeItem item = new EncodeItem(mediaFile, profile, _outputDirectory);
							// Add the encode item to the Queue.
							_encodingQueue.Enqueue(item);
							EncodingLog.Log.WriteLine(DateTime.Now+" - Encoding Item Added: "+item);
							
						} catch (Exception e) {
							// The item could not be created - log it and move on.
							EncodingLog.Log.WriteLine("Could not add {0} with the profile {1} to the encoding queue: {2}",mediaFile,profile, e.Message);
						}
					}
				}

				// Store our total file count.
				_totalFileCount = _encodingQueue.Count;
				
				// Set our flag to signal that we are done working.
				_working = false;
			} else {
				// Display an error.
				MessageBox.Show("Cannot modify the encoding queue when files are being encoded.","Encoding Manager",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Starts the encoding process.  
		/// </summary>
		public void Encode() {
			// If there is nothing in our encoding queue, don't bother...
			if (_encodingQueue.Count > 0) {
				// Set our flags...
				_working = true;
				// Encode sets no flags and raises no event when the queue is empty.
				_encoding = true;

				// Start encoding the current item...
				EncodeFile(CurrentEncodeItem);
			}
		}

		/// <summary>
		/// Handlers are attached here; any attached by an earlier call for the same item are removed first.
		/// </summary>
		private void EncodeFile(EncodeItem item) {
			item.EncodingCanceled -= new EventHandler(CurrentEncodeItem_EncodingCanceled);
			item.EncodingCompleted -= new EventHandler(CurrentEncodeItem_EncodingCompleted);
			// Register for an event if the encoder finishes - to kickoff the NEXT encoding event in the list.
			item.EncodingCanceled += new EventHandler(CurrentEncodeItem_EncodingCanceled);
			item.EncodingCompleted += new EventHandler(CurrentEncodeItem_EncodingCompleted);

			// Start it. An item that cannot start has logged why, and is skipped like a finished one.
			try {
				item.Encode();
			} catch (Exception) {
				CurrentEncodeItem_EncodingCompleted(item, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Cancels all the encoding.
		/// </summary>
		public void CancelEncoding() {
			// Tell the currently encode item to cancel.
			if (CurrentEncodeItem != null && _working) {
				// If we are currently encoding - cancel the encoding item.
				if (_encoding) {
					// The Canceled event arrives later, through the item's EncodingCanceled
					// handler.
					CurrentEncodeItem.CancelEncoding();
				} else {
					// Otherwise we were probably just loading the queue - lets tell them we canceled.
					OnCanceled(new EncodeEventArgs(null));
				}

				// No longer encoding or working.
				_working = false;
				// Cleared right away, even though the item's cancel event may still be pending.
				_encoding = false;
			} else {
				// When nothing is running, Canceled is raised at once so subscribers can still
				// reach their done state.
				OnCanceled(new EncodeEventArgs(null));
			}
		}

		/// <summary>
		/// Fires when a user cancels a single item we are encoding.
		/// </summary>
		/// <param name="sender">An EncodeItem that fired the event.</param>
		/// <param name="e">Events args that came with the event.</param>
		private void CurrentEncodeItem_EncodingCanceled(object sender, EventArgs e) {
			OnCanceled(new EncodeEventArgs(sender as EncodeItem));
		}

		/// <summary>
		/// Fires when the current encoding item is complete (so we can get the next one).
		/// </summary>
		/// <param name="sender">An EncodeItem that fired the event.</param>
		/// <param name="e">Events args that came with the event.</param>
		private void CurrentEncodeItem_EncodingCompleted(object sender, EventArgs e) {
			// Pull out the one that just ended..
			_encodingQueue.Dequeue();

			// If we do have another item, we encode it.
			if (_encodingQueue.Count > 0) {
				// Pull the current one off..
				EncodeItem nextItem = _encodingQueue.Peek() as EncodeItem;

				// Incremented before NextItem fires, so handlers read the new position. For
				// example, when the 2nd of 6 starts, they see 2.
				_currentFilePosition++;

				OnNextItem(new EncodeEventArgs(nextItem));

				// Start it up, after NextItem, so that an item skipped at once is reported in order.
				EncodeFile(nextItem);
			} else {
				// Done!..
				_encoding = false;
				_working = false;
				// Completed carries the last item. Both flags are cleared before it fires.
				OnCompleted(new EncodeEventArgs(sender as EncodeItem));
			}
		}

		#region OnEvents

		/// <summary>
		/// Fires the event to indicate that we have moved onto the next item.
		/// </summary>
		protected void OnNextItem(EncodeEventArgs e) {
			// Raised just before the next item starts encoding.
			FireEvent(this.NextItem,e);
		}

		/// <summary>
		/// Fires the events to inform the subscribers that the encoding is completed.
		/// </summary>
		protected void OnCompleted(EncodeEventArgs e) {
			FireEvent(this.Completed,e);
		}

		/// <summary>
		/// Fires the events to inform the subscribers that the encoding is Canceled.
		/// </summary>
		protected void OnCanceled(EncodeEventArgs e) {
			FireEvent(this.Canceled,e);
		}

		/// <summary>
		/// Convience method to fire the event to all the subscribers.
		/// </summary>
		private void FireEvent(EncodeEventHandler handler, EncodeEventArgs e) {
			// The handler is null when there are no subscribers.
			if (handler != null) {
				handler(this,e);
			}
		}
		#endregion
		// END EVENTS
	}
}
