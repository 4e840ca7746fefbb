namespace Norvovio.EncoderBot {
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;

	/// <summary>
	/// A basic modal dialog to display the encoding log.
	/// </summary>
	public class LogViewer : System.Windows.Forms.Form {
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.TextBox _textboxLog;
		private System.Windows.Forms.Button _buttonCopy;

		public LogViewer() {
			InitializeComponent();

			// Setup our events.
			this.KeyPreview = true;
			// KeyPreview lets OnKeyDown see Escape even when the text box has focus.
			_buttonCopy.Click += new EventHandler(ButtonCopy_Click);

			// Load up our log..
			if (File.Exists(EncodingLog.LogFilePath)) {
				// We have to read through the file first and load our text box because
				// the file will be locked when we are processing the log..
				StreamReader reader = new StreamReader(new FileStream(EncodingLog.LogFilePath,FileMode.Open,FileAccess.Read));
				// The file is read once when the viewer opens, so lines written afterwards do not
				// appear.
				_textboxLog.Text = reader.ReadToEnd();
				reader.Close();
			} else {
				// This placeholder is also what Copy puts on the clipboard.
				_textboxLog.Text = "Log file not found.";
			}
			// Reset out scroll bar.
			_textboxLog.SelectionStart = 0;
		}

		/// <summary>
		/// Occurs when the user hits a key - close the window if it is escape.
		/// </summary>
		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e) {
			// Check if the escape key was pressed.
			if (e.KeyCode == Keys.Escape) {
				// Marking the key handled stops it from reaching the text box.
				e.Handled = true;
				Close();
			}
			base.OnKeyDown(e);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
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
			this._textboxLog = new System.Windows.Forms.TextBox();
			this._buttonCopy = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _textboxLog
			// 
			this._textboxLog.AcceptsReturn = true;
			this._textboxLog.AcceptsTab = true;
			this._textboxLog.Location = new System.Drawing.Point(8, 8);
			this._textboxLog.Multiline = true;
			this._textboxLog.Name = "_textboxLog";
			this._textboxLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this._textboxLog.Size = new System.Drawing.Size(512, 472);
			this._textboxLog.TabIndex = 0;
			this._textboxLog.Text = "";
			this._textboxLog.WordWrap = false;
			// 
			// _buttonCopy
			// 
			this._buttonCopy.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._buttonCopy.Location = new System.Drawing.Point(408, 488);
			this._buttonCopy.Name = "_buttonCopy";
			this._buttonCopy.Size = new System.Drawing.Size(112, 23);
			this._buttonCopy.TabIndex = 2;
			this._buttonCopy.Text = "Copy To Clipboard";
			// 
			// LogViewer
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(528, 518);
			this.Controls.Add(this._buttonCopy);
			this.Controls.Add(this._textboxLog);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LogViewer";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Encoding Log Viewer";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Passing true keeps the text on the clipboard after the application exits.
		/// </summary>
		private void ButtonCopy_Click(object sender, EventArgs e) {
			// Copy the string to the clipboard.
			Clipboard.SetDataObject(_textboxLog.Text,true);
			MessageBox.Show(this,"The log contents have been copied to the clipboard.","Info",MessageBoxButtons.OK,MessageBoxIcon.Information);
		}
	}
}
