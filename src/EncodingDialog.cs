namespace Norvovio.EncoderBot {
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// A modal dialog that manages the display of encoding status and allows the user to cancel encoding.
	/// </summary>
	public class EncodingDialog : System.Windows.Forms.Form {
		private System.Windows.Forms.Label _labelStatusLabel;
		private System.Windows.Forms.Button _buttonCancel;
		private System.Windows.Forms.Label _labelStatus;
		private System.Windows.Forms.ProgressBar _progressBarCurrentFile;
		private System.Windows.Forms.Label _labelFileLabel;
		private System.Windows.Forms.Label _labelFile;
		private System.Windows.Forms.Button _buttonDone;
		private System.Windows.Forms.Button _buttonLog;
		private System.Windows.Forms.Panel _panelEncodingComplete;
		private System.Windows.Forms.Panel _panelEncoding;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Our encoding manager that will manage all the encoding.
		/// </summary>
		private EncodingManager _encodingManager;

		/// <summary>
		/// Determines whether or not the user has selected to canceled the encoding.
		/// </summary>
		private bool _canceled;

		/// <summary>
		/// Creates an EncodingDialog that manages the status of encoding in the application.
		/// </summary>
		/// <param name="manager">A valid EncodingManager object that represents the encoding manager object
		/// to communicate with for encoding status and management.</param>
		public EncodingDialog(EncodingManager manager)  {
			// Must run first, because the controls the handlers attach to are created here.
			InitializeComponent();
			// Enable the keyboard input.
			this.KeyPreview = true;

			// Store our encoding manager.
			_encodingManager = manager;

			// Register for our cancel button
			_buttonCancel.Click += new EventHandler(ButtonCancel_Click);
			// The log button sits on the completion panel, which is visible only after
			// SetDoneState.
			_buttonLog.Click += new EventHandler(ButtonLog_Click);

			// Register our encoding progress.
			_encodingManager.Completed += new EncodeEventHandler(EncodingManager_Completed);
			// The manager raises its events on whatever thread it runs on, so these handlers move
			// over to the UI thread before they touch the controls.
			_encodingManager.Canceled += new EncodeEventHandler(EncodingManager_Canceled);
			_encodingManager.NextItem += new EncodeEventHandler(EncodingManager_NextItem);
		}

		/// <summary>
		/// Fires when the user has pressed a key - captures escape.
		/// </summary>
		/// <param name="e">Eent args for the onkeydown.</param>
		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e) {
			// Check if the escape key was pressed and if the encoding manager is not working (otherwise cancel the encoding).
			if (_encodingManager == null || (_encodingManager != null && !_encodingManager.Working)) {
				// Escape closes the dialog only when nothing is running. SetDoneState sets the
				// manager to null, so Escape closes the dialog once encoding has ended.
				if (e.KeyCode == Keys.Escape) {
					e.Handled = true;
					Close();
				}
			} else {
				// While work is running, any key cancels, not only Escape.
				UpdateStatus("Canceling Encoding...");
				
				// Flag it to indicate we have canceled.
				_canceled = true;

				// Cancel and let the appropriate events get fired.
				_encodingManager.CancelEncoding();
			}
			base.OnKeyDown(e);
		}

		/// <summary>
		/// Set up our panel actions for our encoding dialog.
		/// </summary>
		/// <param name="e">Eent args for the onkeydown.</param>
		protected override void OnLoad(EventArgs e) {
			// Both panels share one location and size, so only one is shown at a time.
			_panelEncodingComplete.Visible = false;
			_panelEncoding.Visible = true;

			// Indicate what we are doing..
			UpdateStatus("Building Encoding Queue...");
			
			// Build the list on async.
			MethodInvoker buildQueueInvoker = new MethodInvoker(_encodingManager.LoadEncodingQueue);
			// BeginInvoke runs LoadEncodingQueue on a thread-pool thread, and BeginEncoding is
			// called on that same thread once the queue is built, with the invoker to end it on
			// the UI thread.
			buildQueueInvoker.BeginInvoke(new AsyncCallback(BeginEncoding),buildQueueInvoker);
			
			// Pass to the root.
			base.OnLoad(e);
		}

		/// <summary>
		/// Remark:  SYNCHRONOUS
		/// 
		/// Updates the status area of the control.
		/// </summary>
		private void UpdateStatus(string message) {
			// The status label and the window caption always show the same text.
			_labelStatus.Text = this.Text = message;
		}

		/// <summary>
		/// Occurs when all the encoding queue has been loaded.
		/// </summary>
		/// <param name="ar">The async result.</param>
		private void BeginEncoding(IAsyncResult ar) {
			// Called on the thread-pool thread that built the queue, perhaps while the dialog is
			// still loading, so the thread is tested rather than InvokeRequired.
			if (System.Threading.Thread.CurrentThread.IsThreadPoolThread) {
				BeginInvoke(new AsyncCallback(BeginEncoding), new object[] {ar});
				return;
			}
			try {
				// Throws what LoadEncodingQueue threw.
				((MethodInvoker)ar.AsyncState).EndInvoke(ar);
			} catch (Exception e) {
				// Once the user has canceled, the run is over and the error is of no use.
				if (!_canceled) {
					ExceptionUtilities.DisplayException("Received the following exception while building the encoding queue.", e);
					Close();
				}
				return;
			}
			// If the user canceled then don't do anything.
			if (!_canceled) {
				// When no item could be queued (the log tells why), the run is over at once.
				if (_encodingManager.CurrentEncodeItem == null) {
					EncodingManager_Completed(_encodingManager, new EncodeEventArgs(null));
					return;
				}
				// Setup our current file information.
				UpdateCurrentFileInformation();

				// Encode them!
				_encodingManager.Encode();
			}
		}

		/// <summary>
		/// Shows the file currently being encoded and registers for its progress.
		/// </summary>
		private void UpdateCurrentFileInformation() {
			// Reset our progress.
			_progressBarCurrentFile.Value = 0;

			// Register for progress.
			_encodingManager.CurrentEncodeItem.EncodingProgressUpdated += new EventHandler(CurrentFile_ProgressUpdated);

			// Update the file that is being encoded.
			_labelFile.Text = _encodingManager.CurrentEncodeItem.OutputPath;
			// The counts are queue items, one per file and profile pair, and the position starts
			// at 1. For example, 2 files with 3 profiles show "Encoding file 1 of 6".
			UpdateStatus(String.Format("Encoding file {0} of {1}...",_encodingManager.CurrentFilePosition,_encodingManager.TotalFileCount));
			this.Text = _labelStatus.Text;
		}

		/// <summary>
		/// Cleans up the unmanaged resources.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) 
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this._buttonCancel = new System.Windows.Forms.Button();
			this._progressBarCurrentFile = new System.Windows.Forms.ProgressBar();
			this._labelFileLabel = new System.Windows.Forms.Label();
			this._labelFile = new System.Windows.Forms.Label();
			this._buttonDone = new System.Windows.Forms.Button();
			this._buttonLog = new System.Windows.Forms.Button();
			this._panelEncodingComplete = new System.Windows.Forms.Panel();
			this._panelEncoding = new System.Windows.Forms.Panel();
			this._labelStatusLabel = new System.Windows.Forms.Label();
			this._labelStatus = new System.Windows.Forms.Label();
			this._panelEncodingComplete.SuspendLayout();
			this._panelEncoding.SuspendLayout();
			this.SuspendLayout();
			// 
			// _buttonCancel
			// 
			this._buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._buttonCancel.Location = new System.Drawing.Point(83, 7);
			this._buttonCancel.Name = "_buttonCancel";
			this._buttonCancel.TabIndex = 2;
			this._buttonCancel.Text = "Cancel";
			// 
			// _progressBarCurrentFile
			// 
			this._progressBarCurrentFile.Location = new System.Drawing.Point(8, 80);
			this._progressBarCurrentFile.Name = "_progressBarCurrentFile";
			this._progressBarCurrentFile.Size = new System.Drawing.Size(528, 23);
			this._progressBarCurrentFile.Step = 1;
			this._progressBarCurrentFile.TabIndex = 3;
			// 
			// _labelFileLabel
			// 
			this._labelFileLabel.Location = new System.Drawing.Point(13, 32);
			this._labelFileLabel.Name = "_labelFileLabel";
			this._labelFileLabel.Size = new System.Drawing.Size(55, 16);
			this._labelFileLabel.TabIndex = 4;
			this._labelFileLabel.Text = "Creating:";
			// 
			// _labelFile
			// 
			this._labelFile.Location = new System.Drawing.Point(64, 35);
			this._labelFile.Name = "_labelFile";
			this._labelFile.Size = new System.Drawing.Size(472, 32);
			this._labelFile.TabIndex = 5;
			// 
			// _buttonDone
			// 
			this._buttonDone.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._buttonDone.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._buttonDone.Location = new System.Drawing.Point(3, 7);
			this._buttonDone.Name = "_buttonDone";
			this._buttonDone.TabIndex = 6;
			this._buttonDone.Text = "Done";
			// 
			// _buttonLog
			// 
			this._buttonLog.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._buttonLog.Location = new System.Drawing.Point(83, 7);
			this._buttonLog.Name = "_buttonLog";
			this._buttonLog.TabIndex = 7;
			this._buttonLog.Text = "View Log";
			// 
			// _panelEncodingComplete
			// 
			this._panelEncodingComplete.Controls.Add(this._buttonDone);
			this._panelEncodingComplete.Controls.Add(this._buttonLog);
			this._panelEncodingComplete.Location = new System.Drawing.Point(379, 112);
			this._panelEncodingComplete.Name = "_panelEncodingComplete";
			this._panelEncodingComplete.Size = new System.Drawing.Size(160, 32);
			this._panelEncodingComplete.TabIndex = 8;
			// 
			// _panelEncoding
			// 
			this._panelEncoding.Controls.Add(this._buttonCancel);
			this._panelEncoding.Location = new System.Drawing.Point(379, 112);
			this._panelEncoding.Name = "_panelEncoding";
			this._panelEncoding.Size = new System.Drawing.Size(160, 32);
			this._panelEncoding.TabIndex = 9;
			// 
			// _labelStatusLabel
			// 
			this._labelStatusLabel.Location = new System.Drawing.Point(20, 8);
			this._labelStatusLabel.Name = "_labelStatusLabel";
			this._labelStatusLabel.Size = new System.Drawing.Size(40, 16);
			this._labelStatusLabel.TabIndex = 10;
			this._labelStatusLabel.Text = "Status:";
			this._labelStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// _labelStatus
			// 
			this._labelStatus.Location = new System.Drawing.Point(64, 8);
			this._labelStatus.Name = "_labelStatus";
			this._labelStatus.Size = new System.Drawing.Size(472, 23);
			this._labelStatus.TabIndex = 11;
			// 
			// EncodingDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(546, 152);
			this.ControlBox = false;
			this.Controls.Add(this._labelStatus);
			this.Controls.Add(this._labelStatusLabel);
			this.Controls.Add(this._labelFile);
			this.Controls.Add(this._labelFileLabel);
			this.Controls.Add(this._progressBarCurrentFile);
			this.Controls.Add(this._panelEncodingComplete);
			this.Controls.Add(this._panelEncoding);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "EncodingDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "EncoderBot";
			this._panelEncodingComplete.ResumeLayout(false);
			this._panelEncoding.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Fires when the user selects 'View Log' - displays the log file.
		/// </summary>
		/// <param name="sender">The button that sent the request.</param>
		/// <param name="e">Event args for the click.</param>
		private void ButtonLog_Click(object sender, EventArgs e) {
			// Display our log viewer.
			LogViewer viewer = new LogViewer();
			// Modal over this dialog, so the log stays open until the viewer is closed.
			viewer.ShowDialog();
			viewer.Dispose();
		}

		/// <summary>
		/// Occurs when a user selects cancel.
		/// </summary>
		/// <param name="sender">The object sending the event (the button).</param>
		/// <param name="e">Args for the event.</param>
		private void ButtonCancel_Click(object sender, EventArgs e) {
			// Flag it to indicate we have canceled, as a key press does.
			_canceled = true;
			// Tell the manager to cancel, unless a key press has already ended the run and
			// SetDoneState has let go of the manager.
			if (_encodingManager != null)
				_encodingManager.CancelEncoding();
		}

		/// <summary>
		/// Occurs when the progress has updated on the current file.
		/// </summary>
		/// <param name="sender">An EncodeItem class that was updated.</param>
		/// <param name="e">Event args for the event</param>
		private void CurrentFile_ProgressUpdated(object sender, EventArgs e) {
			// The item's timer raises this on a thread-pool thread.
			if (InvokeRequired) {
				BeginInvoke(new EventHandler(CurrentFile_ProgressUpdated), new object[] {sender, e});
				return;
			}
			// Ceiling rounds up, so 0.2 percent shows as 1. The bar keeps its default range of 0
			// to 100, so the value must stay within it.
			_progressBarCurrentFile.Value = (int)Math.Ceiling(((EncodeItem)sender).PercentComplete);
		}

		/// <summary>
		/// Fires when an encoding item is complete - indicates that the next item is being encoded.
		/// </summary>
		/// <param name="sender">The EncodingManager that sent the event.</param>
		/// <param name="e">Event args that accompany the event.</param>
		private void EncodingManager_NextItem(object sender, EncodeEventArgs e) {
			if (InvokeRequired) {
				BeginInvoke(new EncodeEventHandler(EncodingManager_NextItem), new object[] {sender, e});
				return;
			}
			// Update the window.
			UpdateCurrentFileInformation();
		}

		/// <summary>
		/// Occurs when the EncodingManager fires when the encoding has completed.
		/// </summary>
		/// <param name="sender">The EncodingManager that sent the event.</param>
		/// <param name="e">Event args that accompany the event.</param>
		private void EncodingManager_Completed(object sender, EncodeEventArgs e) {
			if (InvokeRequired) {
				BeginInvoke(new EncodeEventHandler(EncodingManager_Completed), new object[] {sender, e});
				return;
			}
			// Called after the last item has finished and been dequeued, or when nothing was queued.
			UpdateStatus("Idle - Encoding Completed!");
			// The encoding is complete.
			_progressBarCurrentFile.Value = 100;

			// Get rid of the cancel button.
			SetDoneState();
		}

		/// <summary>
		/// Occurs when the EncodingManager has fired the event to indicate that the encoding has beend canceled.
		/// </summary>
		/// <param name="sender">The EncodingManager that sent the event.</param>
		/// <param name="e">Event args that accompany the event.</param>
		private void EncodingManager_Canceled(object sender, EncodeEventArgs e) {
			if (InvokeRequired) {
				BeginInvoke(new EncodeEventHandler(EncodingManager_Canceled), new object[] {sender, e});
				return;
			}
			UpdateStatus("Idle - Canceled By User");
			// The bar resets to 0 on cancel, while on completion it is set to 100.
			_progressBarCurrentFile.Value = 0;
			SetDoneState();
		}

		/// <summary>
		/// Switches the status panel over to the 'Done' state.
		/// </summary>
		private void SetDoneState() {
			// Close the log file.
			EncodingLog.FinalizeLog();

			// Lose our encodng manager object.
			_encodingManager = null;
			
			// Get rid of the file label.
			_labelFile.Text = String.Empty;
			// Switch over to the done state.
			_panelEncoding.Visible = false;
			// SetDoneState closes the log, so the log is viewed only after it is closed.
			_panelEncodingComplete.Visible = true;
		}
	}
}
