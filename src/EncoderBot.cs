/*
 * A Windows Forms main window that gathers the media files, profiles and output directory for a
 * batch encode. The constructor restores the last lists from EncoderBotConfiguration, or falls
 * back to its default profiles and output directory, and OnClosing writes the current lists back.
 * The list boxes and the output label are the form's only state; every handler that changes them
 * ends with ToggleButtonState, so the Remove and Encode buttons follow what is listed. Encode
 * copies both lists into an EncodingManager and runs it in a modal EncodingDialog.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace Norvovio.EncoderBot
{
	/// <summary>
	/// Summary description for EncoderBot.
	/// </summary>
	public class EncoderBot : System.Windows.Forms.Form
	{	
		#region Fields		
		/// <summary>
		/// Holds full file paths as strings; ButtonEncode_Click enumerates the items as string, and
		/// OnClosing saves each through ToString.
		/// </summary>
		private System.Windows.Forms.ListBox	_listboxMediaFiles;		
		private System.Windows.Forms.Button		_buttonAddMediaFile;
		private System.Windows.Forms.Button		_buttonRemoveMediaFile;
		private System.Windows.Forms.ListBox	_listboxProfiles;
		/// <summary>
		/// Its Text doubles as the chosen output directory, read by ToggleButtonState, the Encode
		/// handler and OnClosing.
		/// </summary>
		private System.Windows.Forms.Label		_labelOutputDirectory;
		private System.Windows.Forms.GroupBox	_groupBoxMediaFiles;
		private System.Windows.Forms.GroupBox	_groupBoxOutputDirectory;
		private System.Windows.Forms.GroupBox	_groupBoxProfiles;
		private System.Windows.Forms.Button		_buttonRemoveProfile;
		private System.Windows.Forms.Button		_buttonAddProfile;		
		private System.Windows.Forms.Button		_buttonEncode;
		private System.Windows.Forms.Button		_buttonLog;
		private System.Windows.Forms.Button		_buttonOutputDirectory;
		private System.Windows.Forms.OpenFileDialog _fileDialogMediaFiles;
		private System.Windows.Forms.FolderBrowserDialog _folderBrowserOutputDirectory;
		private System.Windows.Forms.OpenFileDialog		_fileDialogProfiles;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion

		#region Constructors/Destructors

		public EncoderBot()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Lets the form see key presses before the focused control, so OnKeyDown catches
			// Escape wherever focus is.
			this.KeyPreview = true;

			this._buttonOutputDirectory.Click += new EventHandler(ButtonOutputDirectory_Click);
			this._buttonAddMediaFile.Click += new EventHandler(ButtonAddMediaFile_Click);
			this._buttonRemoveMediaFile.Click += new EventHandler(ButtonRemoveMediaFile_Click);
			this._buttonAddProfile.Click += new EventHandler(ButtonAddProfile_Click);
			this._buttonRemoveProfile.Click += new EventHandler(ButtonRemoveProfile_Click);
			this._buttonEncode.Click += new EventHandler(ButtonEncode_Click);
			this._buttonLog.Click += new EventHandler(ButtonLog_Click);

			ArrayList mediaFiles	= new ArrayList();
			ArrayList profiles		= new ArrayList();
			string outputDirectory	= String.Empty;

			// On true, the three ref values hold the saved state; on false, the media list stays
			// empty and only the defaults are shown.
			if (EncoderBotConfiguration.ReadConfigurationFile(ref mediaFiles, ref profiles, ref outputDirectory))
			{	
				_listboxMediaFiles.BeginUpdate();
				for (int i = 0; i < mediaFiles.Count; i++)
				{
					_listboxMediaFiles.Items.Add(mediaFiles[i]);
				}
				_listboxMediaFiles.EndUpdate();
				
				_listboxProfiles.BeginUpdate();
				for (int i = 0; i < profiles.Count; i++)
				{
					_listboxProfiles.Items.Add(profiles[i]);
				}
				_listboxProfiles.EndUpdate();
				this._labelOutputDirectory.Text = outputDirectory;
			} 
			else 
			{
				_listboxProfiles.BeginUpdate();
				for (int i = 0; i < EncoderBotConfiguration.DefaultProfiles.Count; i++)
				{
					_listboxProfiles.Items.Add(EncoderBotConfiguration.DefaultProfiles[i]);
				}
				_listboxProfiles.EndUpdate();
				this._labelOutputDirectory.Text = EncoderBotConfiguration.DefaultOutputDirectory.FullName;
			}

			// Sets the first enabled state of the buttons from whatever was loaded.
			ToggleButtonState();
		}

		/// <summary>
		/// Escape closes the form, and closing goes through OnClosing, so the lists are saved
		/// either way.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e) 
		{
			if (e.KeyCode == Keys.Escape)
			{
				e.Handled = true;
				this.Close();
			}

			base.OnKeyDown (e);
		}

		/// <summary>
		/// Each Remove button is enabled only when its list has items; Encode also needs both lists
		/// non-empty and a non-empty output label.
		/// </summary>
		private void ToggleButtonState() 
		{
			if (this._listboxMediaFiles.Items.Count > 0)
				this._buttonRemoveMediaFile.Enabled = true;
			else
				this._buttonRemoveMediaFile.Enabled = false;

			if (this._listboxProfiles.Items.Count > 0)
				this._buttonRemoveProfile.Enabled = true;
			else
				this._buttonRemoveProfile.Enabled = false;
			
			if (this._listboxMediaFiles.Items.Count > 0 && this._listboxProfiles.Items.Count > 0 && this._labelOutputDirectory.Text.Length > 0)
				this._buttonEncode.Enabled = true;
			else
				this._buttonEncode.Enabled = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing ); 
		}
		#endregion

		#region Close
		/// <summary>
		/// Saves the media files, profiles and output directory to the configuration on close.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// first write out the to be encoded list
			ArrayList mediaFilesList	= new ArrayList();
			ArrayList profilesList		= new ArrayList();
			
			foreach (object fileName in this._listboxMediaFiles.Items) 
			{
				mediaFilesList.Add(fileName.ToString());
			}
			
			foreach (object profileName in this._listboxProfiles.Items) 
			{
				profilesList.Add(profileName.ToString());
			}

			// Saved on every close, before base.OnClosing raises the Closing event to other
			// handlers.
			EncoderBotConfiguration.WriteConfigurationFile(mediaFilesList, profilesList, this._labelOutputDirectory.Text);
			base.OnClosing (e);
		}		
		#endregion

		#region Event Handlers

		private void ButtonOutputDirectory_Click(object sender, EventArgs e)
		{
			if (this._folderBrowserOutputDirectory.ShowDialog(this) == DialogResult.OK) 
			{
				this._labelOutputDirectory.Text = this._folderBrowserOutputDirectory.SelectedPath;
				ToggleButtonState();
			}
		}
		
		private void ButtonAddMediaFile_Click(object sender, EventArgs e)
		{			
			this.PopulateListBoxFromDialog(this._fileDialogMediaFiles, this._listboxMediaFiles);			
		}
		
		private void ButtonAddProfile_Click(object sender, EventArgs e)
		{
			this.PopulateListBoxFromDialog(this._fileDialogProfiles, this._listboxProfiles);
		}
		
		private void ButtonRemoveMediaFile_Click(object sender, EventArgs e)
		{										
			this.RemoveSelectedFiles(this._listboxMediaFiles);
		}
		
		private void ButtonRemoveProfile_Click(object sender, EventArgs e)
		{
			this.RemoveSelectedFiles(this._listboxProfiles);
		}
		
		private void ButtonEncode_Click(object sender, EventArgs e) 		
		{			
			ArrayList sourceFiles  = new ArrayList();
			ArrayList profilePaths = new ArrayList();

			// The foreach casts each item to string, which holds because both lists are filled
			// only with path strings.
			foreach (string file in this._listboxMediaFiles.Items)
				sourceFiles.Add(file);

			foreach (string path in this._listboxProfiles.Items)
				profilePaths.Add(path);
			
			// Any exception from building the manager or showing the dialog is shown to the user
			// instead of leaving the click handler; the dialog is modal, so the handler returns
			// only after it closes.
			try 
			{
				EncodingManager encodingManager = new EncodingManager(sourceFiles, profilePaths, _labelOutputDirectory.Text);				
				EncodingDialog  encodingDialog  = new EncodingDialog(encodingManager);
				encodingDialog.ShowDialog(this);
			}
			catch (Exception ex)
			{				
				ExceptionUtilities.DisplayException("Received the following exception while creating the EncodingManager.", ex);
			}			
		}
		
		private void ButtonLog_Click(object sender, EventArgs e)
		{
			// A form shown with ShowDialog is not disposed when it closes, so it is disposed here
			// explicitly.
			LogViewer logViewer = new LogViewer();						
			logViewer.ShowDialog();
			logViewer.Dispose();
		}
		#endregion				
	
		#region Private Helper Functions
		/// <summary>
		/// Common method for cleaning up selected files in any listBox
		/// </summary>
		/// <param name="listBox">ListBox.  The UI element to cleanup.</param>
		private void RemoveSelectedFiles(ListBox listBox)
		{			
			// Nothing happens when no item is selected, so the button state is left as it was.
			if(listBox.SelectedItems.Count > 0)
			{
				//Three options to keep track of:
				int tempSelectedIndex = listBox.SelectedIndex;

				listBox.BeginUpdate();
				// Selected items are copied to an array first, because removing from Items changes
				// SelectedItems while it is being read.
				object[] items = new object[listBox.SelectedItems.Count];
				for (int i = 0; i < items.Length; i++)
				{
					items[i] = listBox.SelectedItems[i];
				}
				for (int i = 0; i < items.Length; i++)
				{
					listBox.Items.Remove(items[i]);
				}

				// tempSelectedIndex is the lowest selected index. With five items and index 2
				// removed, four remain, 2 is not above 3, so index 1 is selected; removing index 4
				// leaves four, 4 is above 3, so the new last item 3 is selected; removing all
				// leaves 0 items and sets -1, clearing selection.
				if (tempSelectedIndex == 0 && listBox.Items.Count > 0)
					listBox.SelectedIndex = 0;
				else if (tempSelectedIndex > listBox.Items.Count - 1)
					listBox.SelectedIndex = listBox.Items.Count - 1;
				else if (listBox.Items.Count > tempSelectedIndex)
					listBox.SelectedIndex = tempSelectedIndex - 1;
				
				listBox.EndUpdate();
				ToggleButtonState();
			}
		}

		/// <summary>
		/// Opens the OpenFileDialog the user passes, and loops through all the selected
		/// files and adds them into the listbox after checking for duplicates.  If duplicates are
		/// encountered, we present the user with a combined list of the those files after all of 
		/// the user's choices have been added to the list.
		/// </summary>
		/// <param name="fileDialog">OpenFileDialog.  The dialog to use to select files.</param>
		/// <param name="listBox">ListBox.  The ListBox to populate with files.</param>
		private void PopulateListBoxFromDialog(OpenFileDialog fileDialog, ListBox listBox)
		{
			if (fileDialog.ShowDialog() == DialogResult.OK)
			{					
				ArrayList duplicateFiles = new ArrayList();
				
				// Items.Contains compares strings with exact, case-sensitive equality, so the same
				// path typed with different case is added twice.
				foreach (string fileName in fileDialog.FileNames)
				{
					listBox.BeginUpdate();
					//If the list doesn't contain the file already, add it
					if (!listBox.Items.Contains(fileName))
					{
						listBox.Items.Add(fileName);
					}
					else //Put it in this arrayList to synchronize it in the MessageBox later
					{
						duplicateFiles.Add(fileName);
					}
					listBox.EndUpdate();
				}

				//If there are duplicates, show them all the list of their own at the end of the file adding.
				if (duplicateFiles.Count > 0) 
				{
					// Each duplicate goes on its own line after a blank line, collected so the
					// user sees one message for the whole selection.
					StringBuilder message = new StringBuilder("The following files were already found in the list and not added again:\n");
					foreach (object file in duplicateFiles)
					{
						message.Append("\n" + file.ToString());
					}
					MessageBox.Show(this, message.ToString(), "Files Not Added", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				// Runs even when every chosen file was a duplicate, which leaves the button state
				// unchanged.
				ToggleButtonState();
			}
		}		
		#endregion		

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			ResourceManager resources = new ResourceManager(typeof(EncoderBot));
			this._listboxMediaFiles			= new System.Windows.Forms.ListBox();
			this._fileDialogMediaFiles		= new System.Windows.Forms.OpenFileDialog();
			this._folderBrowserOutputDirectory = new System.Windows.Forms.FolderBrowserDialog();
			this._buttonAddMediaFile		= new System.Windows.Forms.Button();
			this._buttonRemoveMediaFile		= new System.Windows.Forms.Button();
			this._buttonOutputDirectory		= new System.Windows.Forms.Button();
			this._labelOutputDirectory		= new System.Windows.Forms.Label();
			this._groupBoxMediaFiles		= new System.Windows.Forms.GroupBox();
			this._groupBoxOutputDirectory	= new System.Windows.Forms.GroupBox();
			this._groupBoxProfiles			= new System.Windows.Forms.GroupBox();
			this._listboxProfiles			= new System.Windows.Forms.ListBox();
			this._buttonRemoveProfile		= new System.Windows.Forms.Button();
			this._buttonAddProfile			= new System.Windows.Forms.Button();
			this._buttonEncode				= new System.Windows.Forms.Button();
			this._buttonLog					= new System.Windows.Forms.Button();
			this._fileDialogProfiles		= new System.Windows.Forms.OpenFileDialog();
			this._groupBoxMediaFiles.SuspendLayout();
			this._groupBoxOutputDirectory.SuspendLayout();
			this._groupBoxProfiles.SuspendLayout();
			this.SuspendLayout();
			// 
			// _listboxMediaFiles
			// 
			this._listboxMediaFiles.HorizontalScrollbar = true;
			this._listboxMediaFiles.Location = new System.Drawing.Point(7, 22);
			this._listboxMediaFiles.Name = "_listboxMediaFiles";
			this._listboxMediaFiles.ScrollAlwaysVisible = true;
			this._listboxMediaFiles.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this._listboxMediaFiles.Size = new System.Drawing.Size(496, 134);
			this._listboxMediaFiles.TabIndex = 1;
			// 
			// _fileDialogMediaFiles
			// 
			this._fileDialogMediaFiles.DefaultExt = "avi";
			this._fileDialogMediaFiles.Filter = "Media Files (*.avi, *.mpg, *.wmv)|*.avi;*.wmv;*.mpg|AVI Files (*.avi)|*.avi|MPG " +
				"Files (*.mpg)|*.mpg|WMV Files (*.wmv)|*.wmv";
			this._fileDialogMediaFiles.Multiselect = true;
			this._fileDialogMediaFiles.RestoreDirectory = true;
			this._fileDialogMediaFiles.Title = "Select Files To Encode...";
			// 
			// _folderBrowserOutputDirectory
			// 
			this._folderBrowserOutputDirectory.Description = "Select Output Directory...";
			// 
			// _buttonAddMediaFile
			// 
			this._buttonAddMediaFile.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this._buttonAddMediaFile.Location = new System.Drawing.Point(8, 166);
			this._buttonAddMediaFile.Name = "_buttonAddMediaFile";
			this._buttonAddMediaFile.Size = new System.Drawing.Size(80, 23);
			this._buttonAddMediaFile.TabIndex = 2;
			this._buttonAddMediaFile.Text = "Add...";
			// 
			// _buttonRemoveMediaFile
			// 
			this._buttonRemoveMediaFile.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this._buttonRemoveMediaFile.Location = new System.Drawing.Point(96, 166);
			this._buttonRemoveMediaFile.Name = "_buttonRemoveMediaFile";
			this._buttonRemoveMediaFile.Size = new System.Drawing.Size(80, 23);
			this._buttonRemoveMediaFile.TabIndex = 3;
			this._buttonRemoveMediaFile.Text = "Remove";
			// 
			// _buttonOutputDirectory
			// 
			this._buttonOutputDirectory.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this._buttonOutputDirectory.Location = new System.Drawing.Point(8, 23);
			this._buttonOutputDirectory.Name = "_buttonOutputDirectory";
			this._buttonOutputDirectory.Size = new System.Drawing.Size(152, 23);
			this._buttonOutputDirectory.TabIndex = 4;
			this._buttonOutputDirectory.Text = "Select Output Directory...";
			// 
			// _labelOutputDirectory
			// 
			this._labelOutputDirectory.Location = new System.Drawing.Point(8, 55);
			this._labelOutputDirectory.Name = "_labelOutputDirectory";
			this._labelOutputDirectory.Size = new System.Drawing.Size(496, 32);
			this._labelOutputDirectory.TabIndex = 5;
			this._labelOutputDirectory.Text = "No Output Directory Selected";
			// 
			// _groupBoxMediaFiles
			// 
			this._groupBoxMediaFiles.Controls.AddRange(new System.Windows.Forms.Control[] {
																								this._listboxMediaFiles,
																								this._buttonRemoveMediaFile,
																								this._buttonAddMediaFile});
			this._groupBoxMediaFiles.Location = new System.Drawing.Point(16, 16);
			this._groupBoxMediaFiles.Name = "_groupBoxMediaFiles";
			this._groupBoxMediaFiles.Size = new System.Drawing.Size(512, 200);
			this._groupBoxMediaFiles.TabIndex = 6;
			this._groupBoxMediaFiles.TabStop = false;
			this._groupBoxMediaFiles.Text = "Files To Encode";
			// 
			// _groupBoxOutputDirectory
			// 
			this._groupBoxOutputDirectory.Controls.AddRange(new System.Windows.Forms.Control[] {
																									this._labelOutputDirectory,
																									this._buttonOutputDirectory});
			this._groupBoxOutputDirectory.Location = new System.Drawing.Point(16, 232);
			this._groupBoxOutputDirectory.Name = "_groupBoxOutputDirectory";
			this._groupBoxOutputDirectory.Size = new System.Drawing.Size(512, 100);
			this._groupBoxOutputDirectory.TabIndex = 7;
			this._groupBoxOutputDirectory.TabStop = false;
			this._groupBoxOutputDirectory.Text = "Output Directory";
			// 
			// _groupBoxProfiles
			// 
			this._groupBoxProfiles.Controls.AddRange(new System.Windows.Forms.Control[] {
																							this._listboxProfiles,
																							this._buttonRemoveProfile,
																							this._buttonAddProfile});
			this._groupBoxProfiles.Location = new System.Drawing.Point(16, 344);
			this._groupBoxProfiles.Name = "_groupBoxProfiles";
			this._groupBoxProfiles.Size = new System.Drawing.Size(512, 200);
			this._groupBoxProfiles.TabIndex = 8;
			this._groupBoxProfiles.TabStop = false;
			this._groupBoxProfiles.Text = "Profiles";
			// 
			// _listboxProfiles
			// 
			this._listboxProfiles.HorizontalScrollbar = true;
			this._listboxProfiles.Location = new System.Drawing.Point(8, 22);
			this._listboxProfiles.Name = "_listboxProfiles";
			this._listboxProfiles.ScrollAlwaysVisible = true;
			this._listboxProfiles.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this._listboxProfiles.Size = new System.Drawing.Size(496, 134);
			this._listboxProfiles.TabIndex = 4;
			// 
			// _buttonRemoveProfile
			// 
			this._buttonRemoveProfile.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this._buttonRemoveProfile.Location = new System.Drawing.Point(97, 166);
			this._buttonRemoveProfile.Name = "_buttonRemoveProfile";
			this._buttonRemoveProfile.Size = new System.Drawing.Size(80, 23);
			this._buttonRemoveProfile.TabIndex = 6;
			this._buttonRemoveProfile.Text = "Remove";
			// 
			// _buttonAddProfile
			// 
			this._buttonAddProfile.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this._buttonAddProfile.Location = new System.Drawing.Point(9, 166);
			this._buttonAddProfile.Name = "_buttonAddProfile";
			this._buttonAddProfile.Size = new System.Drawing.Size(80, 23);
			this._buttonAddProfile.TabIndex = 5;
			this._buttonAddProfile.Text = "Add...";
			// 
			// _buttonEncode
			// 
			this._buttonEncode.Enabled = false;
			this._buttonEncode.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this._buttonEncode.Location = new System.Drawing.Point(16, 560);
			this._buttonEncode.Name = "_buttonEncode";
			this._buttonEncode.TabIndex = 9;
			this._buttonEncode.Text = "Encode";
			// 
			// _buttonLog
			// 
			this._buttonLog.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this._buttonLog.Location = new System.Drawing.Point(451, 560);
			this._buttonLog.Name = "_buttonLog";
			this._buttonLog.TabIndex = 10;
			this._buttonLog.Text = "View Log";
			// 
			// _fileDialogProfiles
			// 
			this._fileDialogProfiles.DefaultExt = "prx";
			this._fileDialogProfiles.Filter = "PRX Files (*.prx)|*.prx";
			this._fileDialogProfiles.Multiselect = true;
			this._fileDialogProfiles.RestoreDirectory = true;
			this._fileDialogProfiles.Title = "Select Profiles...";
			// 
			// EncoderBot
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(544, 590);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this._buttonLog,
																		  this._buttonEncode,
																		  this._groupBoxProfiles,
																		  this._groupBoxOutputDirectory,
																		  this._groupBoxMediaFiles});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EncoderBot";
			this.Text = "EncoderBot";
			this._groupBoxMediaFiles.ResumeLayout(false);
			this._groupBoxOutputDirectory.ResumeLayout(false);
			this._groupBoxProfiles.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
