using System;
using System.IO;
using System.Timers;

using WMEncoderLib;

namespace Norvovio.EncoderBot
{
	/// <summary>
	/// Encapsulates a source file to be encoded
	/// </summary>
	public class EncodeItem
	{
		#region Fields
		private string _sourcePath;
		private string _profilePath;
		private string _outputPath;

		private DateTime _startTime;
		private DateTime _endTime;

		private WMEncoder _encoder;
		private IWMEncVideoSource2 _encoderVideoSource;
		
		private bool _encoding;
		private bool _canceled;
		private double _percentageComplete;

		private System.Timers.Timer _timerProgress;
		#endregion
			
		#region Events
		/// <summary>
		/// Fired when an EncodeItem's Encode() method is called
		/// </summary>
		public event EventHandler EncodingStarted;

		/// <summary>
		/// Fired upon successful completion of encoding
		/// </summary>
		public event EventHandler EncodingCompleted;

		/// <summary>
		/// Fired if a user calls the CancelEncoding() method
		/// </summary>
		public event EventHandler EncodingCanceled;

		/// <summary>
		/// Fired each time the progress timer updates the percentage complete
		/// </summary>
		public event EventHandler EncodingProgressUpdated;
		#endregion

		#region Constructors/Destructors
			
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sourcePath">A path to an existing source file</param>
		/// <param name="profilePath">A path to an existing profile</param>
		/// <param name="outputDirectory">A directory where the encoded file will be written</param>
		public EncodeItem(string sourcePath, string profilePath, string outputDirectory)
		{
			if (sourcePath == null)
				throw new ArgumentNullException("sourcePath");

			if (profilePath == null)
				throw new ArgumentNullException("profilePath");

			if (!File.Exists(sourcePath))
				throw new ArgumentException("The sourcePath must point to a file that exists");

			if (!File.Exists(profilePath))
				throw new ArgumentException("The profilePath must point to a file that exists");

			_sourcePath = sourcePath;
			_profilePath = profilePath;
			// Needs _sourcePath and _profilePath already assigned, because the output name is
			// built from both file names.
			_outputPath = CreateOutputPathFromProfile(outputDirectory);

			// Encoding progress is tracked via a Timer
			_timerProgress			= new System.Timers.Timer();
			_timerProgress.Enabled	= false;
			_timerProgress.Interval	= 900;
			_timerProgress.Elapsed	+= new ElapsedEventHandler(TimerProgress_Elapsed);

			// Initialize the Encoder
			InitializeEncoder();
		}
		#endregion

		#region Event Handlers

		/// <summary>
		/// Runs on a thread-pool thread every 900 ms while encoding, so handlers of
		/// EncodingProgressUpdated must marshal to the UI thread before touching controls.
		/// </summary>
		private void TimerProgress_Elapsed(object sender, ElapsedEventArgs e)
		{			
			// we need to determine how much of the encoding process has completed
			IWMEncStatistics stats = _encoder.Statistics;
	
			// the percentage complete is the percent of the media that has been encoded
			// so far. Since encoding is a fixed time process, we can divide the time
			// encoded so far by the total time and get a percentage

			// encodingTime is a decimal containing the amount of elapsed encoding time (in seconds)
			// duration is an int containing the total duration time of the file being encoded (in mSec)
			_percentageComplete = Math.Ceiling((Convert.ToDouble(stats.EncodingTime * 10) 
				/ (_encoderVideoSource.Duration / 1000)) * 100);

			// no encoding should take longer than 100%
			if (_percentageComplete > 100)
				_percentageComplete = 100;
			
			OnEncodingProgressUpdated(new EventArgs());
		}

		private void Encoder_OnStateChange(WMENC_ENCODER_STATE enumState)
		{
			TimeSpan span;

			switch(enumState)
			{
				case WMENC_ENCODER_STATE.WMENC_ENCODER_STARTING:
				case WMENC_ENCODER_STATE.WMENC_ENCODER_RUNNING:
				case WMENC_ENCODER_STATE.WMENC_ENCODER_PAUSED:
				case WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPING:
				case WMENC_ENCODER_STATE.WMENC_ENCODER_END_PREPROCESS:
				case WMENC_ENCODER_STATE.WMENC_ENCODER_PAUSING:
					break;
				// Only the stopped state finishes an item; every other state change is ignored
				// here.
				case WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPED:
					_timerProgress.Enabled	= false;
					_endTime				= DateTime.Now;		
					span					= _endTime.Subtract(_startTime);		

					EncodingLog.Log.WriteLine("{0} - Encoding completed in {1}", DateTime.Now, this.FormatTimeSpan(span));
					
					// A canceled run also reaches the stopped state, but CancelEncoding has
					// already raised EncodingCanceled, so completion is raised only for runs that
					// were not canceled.
					if (!_canceled)
					{
						this._percentageComplete = 100;
						_encoding = false;						
						OnEncodingCompleted(new EventArgs());
					}
					break;
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Creates the encoder with one source group that reads the source file with the profile and
		/// writes the output file.
		/// </summary>
		private void InitializeEncoder()
		{
			_encoder = new WMEncoder();

			IWMEncSourceGroup sourceGroup = _encoder.SourceGroupCollection.Add("SG_1");
			_encoderVideoSource = (IWMEncVideoSource2)sourceGroup.AddSource(WMENC_SOURCE_TYPE.WMENC_VIDEO);
			_encoderVideoSource.SetInput(_sourcePath, "", "");

			// A file that is not a profile throws here, so the item is not created.
			WMEncProfile2 profile = new WMEncProfile2();
			profile.LoadFromFile(_profilePath);
			sourceGroup.set_Profile(profile);

			_encoder.File.LocalFileName = _outputPath;
			_encoder.OnStateChange += new _IWMEncoderEvents_OnStateChangeEventHandler(Encoder_OnStateChange);
		}

		/// <summary>
		/// Given an output directory, generate a full output path from the source file name and the profile name,
		/// with the extension (wmv).
		/// </summary>
		/// <param name="outputDirectory">The directory where the encoded file will be written</param>
		/// <returns>A full output path with file name properly constructed based on inputs</returns>
		protected string CreateOutputPathFromProfile(string outputDirectory)
		{
			string sourceFileName	= Path.GetFileNameWithoutExtension(_sourcePath);
			string profileName		= Path.GetFileNameWithoutExtension(_profilePath);
			
			// The output directory must end with a directory separator so that the
			// file name can be appended directly; append one if necessary.
			string outputDirectoryEnd = outputDirectory.Substring(outputDirectory.Length - 1, 1);

			// An empty outputDirectory makes the Substring call above throw, so callers must pass
			// a non-empty directory.
			if (outputDirectoryEnd != Path.DirectorySeparatorChar.ToString())
				outputDirectory += Path.DirectorySeparatorChar;

			// Form the fixed path using the output directory, filename, profile name and extension (.wmv)
			return string.Format("{0}{1}_{2}.wmv", outputDirectory, sourceFileName, profileName);
		}

		/// <summary>
		/// This method explicitly starts the encoding process. Progress is reported through the
		/// EncodingProgressUpdated event and completion through the EncodingCompleted event; an
		/// encoding that cannot start throws.
		/// </summary>		
		public void Encode()
		{
			// A second call while encoding is ignored rather than restarting the encoder.
			if (!_encoding)
			{
				try
				{
					this._canceled = false;
					this._percentageComplete = 0;
					// The timer and start time are set before Start so that a stop raised during
					// Start still measures from this run.
					_timerProgress.Enabled	= true;
					_startTime				= DateTime.Now;
				
					EncodingLog.Log.WriteLine(DateTime.Now + " - Encoding: " + _outputPath );
					_encoder.Start();
					// If Start throws, _encoding stays false, the timer stops, and the error is
					// logged and thrown to the caller; no started, completed or canceled event is
					// raised for this item.
					_encoding = true;
					OnEncodingStarted(new EventArgs());
				}
				catch (Exception e)
				{
					_timerProgress.Enabled = false;
					EncodingLog.Log.WriteLine("{0} - Error while encoding {1}:  {2}", 
						DateTime.Now, _outputPath, e.Message);
					throw;
				}
			}
		}			

		/// <summary>
		/// This method is called to stop any ongoing encoding process. 
		/// </summary>		
		public void CancelEncoding()
		{
			if (_encoding)
			{
				this._canceled = true;
				EncodingLog.Log.WriteLine("{0} - Encoding canceled by user while encoding {1} at {2}", 
					DateTime.Now, _outputPath, DateTime.Now);
				// _canceled is set before Stop so that the stopped-state handler, which may run
				// during Stop, skips EncodingCompleted.
				_encoder.Stop();
				_encoding = false;
				OnEncodingCanceled(new EventArgs());
			}
		}			

		/// <summary>
		/// Formats a TimeSpan to a string in the format HH:mm:ss
		/// </summary>
		/// <param name="ts"></param>
		/// <returns></returns>
		protected string FormatTimeSpan(TimeSpan ts)
		{
			return string.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
		}

		/// <summary>
		/// Fires the Encoding Started event to all listeners
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnEncodingStarted(EventArgs e)
		{
			FireEvent(EncodingStarted, e);
		}

		/// <summary>
		/// Fires the Encoding Completed event to all listeners
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnEncodingCompleted(EventArgs e)
		{
			FireEvent(EncodingCompleted, e);
		}
		
		/// <summary>
		/// Fires the Encoding Canceled event to all listeners
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnEncodingCanceled(EventArgs e)
		{
			FireEvent(EncodingCanceled, e);
		}

		/// <summary>
		/// Fires the Encoding Progress Updated event to all listeners
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnEncodingProgressUpdated(EventArgs e)
		{
			FireEvent(EncodingProgressUpdated, e);
		}

		/// <summary>
		/// Invokes the given handler, if any listeners are attached.
		/// </summary>
		/// <param name="handler"></param>
		/// <param name="e"></param>
		private void FireEvent(EventHandler handler, EventArgs e) 
		{
			if(handler != null)
			{
				handler(this,e);
			}
		}

		/// <summary>
		/// Describes the source, destination and profile of this encode item
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return string.Format("Source File({0}) Destination File({1})Profile({2})", _sourcePath, _outputPath, _profilePath);
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Returns the SourcePath of this encode item
		/// </summary>
		public string SourcePath 
		{
			get { return _sourcePath; }

			set 
			{
				// Changing either path does not recompute OutputPath, which stays based on the
				// values given to the constructor.
				if (_encoding)
					throw new ArgumentException("Cannot modify the source path while the item is encoding", "value");

				if (!File.Exists(value))
					throw new ArgumentException("Source must be set to an existing file", "value");

				_sourcePath = value;
			}
		}

		/// <summary>
		/// Returns the calculated OutputPath for this encode item
		/// </summary>
		public string OutputPath 
		{
			get { return _outputPath; }
		}

		/// <summary>
		/// Returns the PercentComplete for this encode item
		/// </summary>
		public double PercentComplete 
		{
			get { return _percentageComplete; }
		}
		
		/// <summary>
		/// Returns the ProfilePath of this encode item
		/// </summary>
		public string ProfilePath 
		{
			get { return _profilePath; }

			set 
			{
				if (_encoding)
					throw new ArgumentException("Cannot modify the profile path while the item is encoding", "value");
				
				if (!File.Exists(value))
					throw new ArgumentException("Profile must be set to an existing file", "value");

				_profilePath = value;
			}
		}
		
		/// <summary>
		/// Returns the encoder used by this encode item
		/// </summary>
		public WMEncoder Encoder 
		{
			get { return _encoder; }
		}
		#endregion
	}
}
