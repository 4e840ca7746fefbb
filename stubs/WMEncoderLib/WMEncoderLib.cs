// A stand-in for Windows Media Encoder's automation library (WMEncoderLib), a COM library that
// can't be had here. It holds only the members that EncoderBot calls and decodes nothing: Start
// copies the source file's bytes to the output file at one nominal rate, on a thread of its own,
// and the encoder reports the stopped state when the copy ends or Stop is called.
namespace WMEncoderLib
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Threading;
	using System.Xml;

	/// <summary>
	/// The states that an encoder reports through OnStateChange.
	/// </summary>
	public enum WMENC_ENCODER_STATE
	{
		WMENC_ENCODER_STARTING,
		WMENC_ENCODER_RUNNING,
		WMENC_ENCODER_PAUSED,
		WMENC_ENCODER_STOPPING,
		WMENC_ENCODER_STOPPED,
		WMENC_ENCODER_END_PREPROCESS,
		WMENC_ENCODER_PAUSING
	}

	/// <summary>
	/// The kinds of source that a source group takes.
	/// </summary>
	public enum WMENC_SOURCE_TYPE
	{
		WMENC_VIDEO
	}

	/// <summary>
	/// Handles the encoder's state changes.
	/// </summary>
	public delegate void _IWMEncoderEvents_OnStateChangeEventHandler(WMENC_ENCODER_STATE enumState);

	/// <summary>
	/// A source of a source group.
	/// </summary>
	public interface IWMEncSource {}

	/// <summary>
	/// A video source: a media file and its duration in milliseconds.
	/// </summary>
	public interface IWMEncVideoSource2 : IWMEncSource
	{
		void SetInput(string bstrInput, string bstrScheme, string bstrInitData);
		int Duration { get; }
	}

	/// <summary>
	/// A group of sources that is encoded with one profile.
	/// </summary>
	public interface IWMEncSourceGroup
	{
		IWMEncSource AddSource(WMENC_SOURCE_TYPE enumSrcType);
		void set_Profile(object pProfile);
	}

	/// <summary>
	/// The encoder's source groups.
	/// </summary>
	public interface IWMEncSourceGroupCollection
	{
		IWMEncSourceGroup Add(string bstrName);
	}

	/// <summary>
	/// The file that the encoder writes.
	/// </summary>
	public interface IWMEncFile
	{
		string LocalFileName { get; set; }
	}

	/// <summary>
	/// The encoder's statistics. EncodingTime times 10 is the seconds of the source encoded so far.
	/// </summary>
	public interface IWMEncStatistics
	{
		decimal EncodingTime { get; }
	}

	/// <summary>
	/// A profile, loaded from a .prx file whose root element is a profile element.
	/// </summary>
	public class WMEncProfile2
	{
		public void LoadFromFile(string bstrFileName)
		{
			XmlDocument document = new XmlDocument();
			document.Load(bstrFileName);
			if (document.DocumentElement.Name != "profile")
				throw new ArgumentException(bstrFileName + " is not a profile.");
		}
	}

	/// <summary>
	/// Encodes the source of its source group with the group's profile to its file.
	/// </summary>
	public class WMEncoder : IWMEncSourceGroupCollection, IWMEncSourceGroup, IWMEncVideoSource2, IWMEncFile, IWMEncStatistics
	{
		/// <summary>
		/// The nominal rate of every source: the bytes that make one second of media, and the bytes
		/// that the stand-in encodes in one second.
		/// </summary>
		public const int NominalBytesPerSecond = 100000;

		private string _input;
		private object _profile;
		private string _localFileName;
		private long _bytesEncoded;
		private volatile bool _stopRequested;
		private Thread _worker;

		/// <summary>
		/// Occurs when the encoder's state changes; the stand-in reports only the stopped state.
		/// </summary>
		public event _IWMEncoderEvents_OnStateChangeEventHandler OnStateChange;

		public IWMEncSourceGroupCollection SourceGroupCollection { get { return this; } }
		public IWMEncFile File { get { return this; } }
		public IWMEncStatistics Statistics { get { return this; } }

		IWMEncSourceGroup IWMEncSourceGroupCollection.Add(string bstrName) { return this; }
		IWMEncSource IWMEncSourceGroup.AddSource(WMENC_SOURCE_TYPE enumSrcType) { return this; }
		void IWMEncSourceGroup.set_Profile(object pProfile) { _profile = pProfile; }
		void IWMEncVideoSource2.SetInput(string bstrInput, string bstrScheme, string bstrInitData) { _input = bstrInput; }
		int IWMEncVideoSource2.Duration { get { return (int)(new FileInfo(_input).Length * 1000 / NominalBytesPerSecond); } }
		string IWMEncFile.LocalFileName { get { return _localFileName; } set { _localFileName = value; } }
		decimal IWMEncStatistics.EncodingTime { get { return (decimal)Interlocked.Read(ref _bytesEncoded) / NominalBytesPerSecond / 10; } }

		/// <summary>
		/// Opens the source and the output file and starts encoding on a thread of its own.
		/// </summary>
		public void Start()
		{
			if (_input == null || _profile == null || _localFileName == null)
				throw new InvalidOperationException("The source, the profile and the output file must be set before Start.");

			FileStream input = new FileStream(_input, FileMode.Open, FileAccess.Read);
			FileStream output;
			try
			{
				output = new FileStream(_localFileName, FileMode.Create, FileAccess.Write);
			}
			catch
			{
				input.Close();
				throw;
			}
			_bytesEncoded = 0;
			_stopRequested = false;
			_worker = new Thread(delegate() { Encode(input, output); });
			_worker.IsBackground = true;
			_worker.Start();
		}

		/// <summary>
		/// Ends the encoding, keeping what was written so far.
		/// </summary>
		public void Stop()
		{
			_stopRequested = true;
			if (_worker != null && _worker != Thread.CurrentThread)
				_worker.Join();
		}

		/// <summary>
		/// Writes the source to the output as the clock runs, then reports the stopped state.
		/// </summary>
		private void Encode(FileStream input, FileStream output)
		{
			Stopwatch clock = Stopwatch.StartNew();
			byte[] buffer = new byte[NominalBytesPerSecond];
			long length = input.Length;
			int read = 1;
			while (_bytesEncoded < length && read > 0 && !_stopRequested)
			{
				Thread.Sleep(50);
				long due = Math.Min(length, clock.ElapsedMilliseconds * NominalBytesPerSecond / 1000);
				while (_bytesEncoded < due && (read = input.Read(buffer, 0, (int)Math.Min(buffer.Length, due - _bytesEncoded))) > 0)
				{
					output.Write(buffer, 0, read);
					Interlocked.Add(ref _bytesEncoded, read);
				}
			}
			input.Close();
			output.Close();

			_IWMEncoderEvents_OnStateChangeEventHandler handler = OnStateChange;
			if (handler != null)
				handler(WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPED);
		}
	}
}
