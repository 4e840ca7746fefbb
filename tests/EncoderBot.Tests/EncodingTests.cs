/*
 * Drives encoding runs three ways: through the main window's Encode button, through an
 * EncodingDialog built directly, and through an EncodingManager alone, then checks statuses,
 * output bytes and log lines. WMEncoder copies each source at 100000 bytes a second, so every
 * output must equal its source byte for byte. A 1000-byte file is done in about a hundredth of a
 * second, while a 300000-byte one takes about three seconds. Dialog tests wait for an "Idle"
 * status before clicking Done, and the log is read only after the run has ended or FinalizeLog has
 * been called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Norvovio.EncoderBot.Tests
{
	public class EncodingTests : ProgramFolderTest
	{
		private readonly string _output;
		/// <summary>
		/// The queue test expects these two default profiles to be vod_56_7.prx and vod_56_9.prx.
		/// </summary>
		private readonly string _profile1 = EncoderBotConfiguration.DefaultProfiles[0].ToString();
		private readonly string _profile2 = EncoderBotConfiguration.DefaultProfiles[1].ToString();

		public EncodingTests()
		{
			// Only EncodeFromMainWindow creates this folder; the queue test leaves it absent so
			// that the manager has to create it.
			_output = Path.Combine(Folder, "out");
			// A control touched from a thread other than the UI thread throws.
			Control.CheckForIllegalCrossThreadCalls = true;
		}

		/// <summary>
		/// Waits in the encoding dialog for the end of the run, keeps its status and clicks Done.
		/// </summary>
		private static Func<Form, bool> DoneWhenIdle(Action<string> status)
		{
			// The status is passed on at every tick of the Answering timer, so the caller sees
			// each status the dialog goes through. While this returns false the same answer is
			// tried again on the next tick; it returns true once the status reads Idle and Done
			// has been queued.
			return delegate(Form dialog) {
				status(Status(dialog));
				return Status(dialog).StartsWith("Idle") && User.Click(dialog, "_buttonDone");
			};
		}

		/// <summary>
		/// Starts the main window with the given media files, the first two default profiles and the
		/// output folder, and clicks Encode while the answer watches the window that it opens.
		/// </summary>
		private void EncodeFromMainWindow(string[] mediaFiles, Func<Form, bool> answer)
		{
			Directory.CreateDirectory(_output);
			ArrayList profiles = new ArrayList(new[] { _profile1, _profile2 });
			// The session is written before the window is built, because the window loads its
			// lists and output folder from the saved configuration.
			EncoderBotConfiguration.WriteConfigurationFile(new ArrayList(mediaFiles), profiles, _output);
			using (EncoderBot window = new EncoderBot()) {
				window.Show();
				// The timer in User.Answering calls the answer from inside the modal loop of the
				// window that the click opens.
				User.Answering(User.Find<Button>(window, "_buttonEncode").PerformClick, answer);
			}
		}

		/// <summary>
		/// Runs the action while a folder stands where the log file goes, so that the log cannot be opened.
		/// </summary>
		private static void WhileTheLogCannotBeOpened(Action action)
		{
			// Any old log file is deleted so that a folder can take its path. The finally block
			// removes the folder again, and since Directory.Delete is not recursive, the action
			// must leave the folder empty.
			File.Delete(EncodingLog.LogFilePath);
			Directory.CreateDirectory(EncodingLog.LogFilePath);
			try {
				action();
			} finally {
				Directory.Delete(EncodingLog.LogFilePath);
			}
		}

		private static string Status(Form dialog)
		{
			return User.Find<Label>(dialog, "_labelStatus").Text;
		}

		private string OutputOf(string mediaFile, string profile)
		{
			// For example, a.avi with vod_56_7.prx gives a_vod_56_7.wmv in the output folder.
			return Path.Combine(_output, Path.GetFileNameWithoutExtension(mediaFile) + "_" + Path.GetFileNameWithoutExtension(profile) + ".wmv");
		}

		[Fact]
		public void EncodeWritesEveryFileWithEveryProfileAndShowsProgress()
		{
			// At 100000 bytes a second these are about 1.5 and 1.2 seconds of encoding, long
			// enough for the progress bar to be seen between 1 and 100.
			string a = NewFile("a.avi", 150000), b = NewFile("b.avi", 120000);
			List<string> statuses = new List<string>();
			int progress = 0;
			Func<Form, bool> done = DoneWhenIdle(delegate(string status) {
				// The same status is seen on many ticks, so a status is kept only when it differs
				// from the last one kept.
				if (statuses.LastOrDefault() != status)
					statuses.Add(status);
			});
			EncodeFromMainWindow(new[] { a, b }, delegate(Form dialog) {
				if (Status(dialog).StartsWith("Encoding"))
					progress = Math.Max(progress, User.Find<ProgressBar>(dialog, "_progressBarCurrentFile").Value);
				return done(dialog);
			});

			// Two files with two profiles make four items. "Building" statuses are filtered out
			// because how often they are seen depends on timing.
			Assert.Equal(new[] { "Encoding file 1 of 4...", "Encoding file 2 of 4...", "Encoding file 3 of 4...", "Encoding file 4 of 4...", "Idle - Encoding Completed!" },
				statuses.Where(s => !s.StartsWith("Building")));
			Assert.InRange(progress, 1, 100);
			string log = File.ReadAllText(EncodingLog.LogFilePath);
			foreach (string mediaFile in new[] { a, b })
				foreach (string profile in new[] { _profile1, _profile2 }) {
					Assert.Equal(File.ReadAllBytes(mediaFile), File.ReadAllBytes(OutputOf(mediaFile, profile)));
					Assert.Contains("Encoding: " + OutputOf(mediaFile, profile), log);
				}
		}

		[Fact]
		public void CancelEndsTheRunAndStartsNoFurtherItem()
		{
			// At 300000 bytes, the first item takes about three seconds, so Cancel arrives while
			// its output is only partly written.
			string a = NewFile("a.avi", 300000);
			bool clicked = false;
			string status = null;
			Func<Form, bool> done = DoneWhenIdle(s => status = s);
			EncodeFromMainWindow(new[] { a }, delegate(Form dialog) {
				// The flag keeps Cancel from being queued again on later ticks while the status
				// still reads "Encoding file 1".
				if (!clicked && Status(dialog).StartsWith("Encoding file 1"))
					clicked = User.Click(dialog, "_buttonCancel");
				return done(dialog);
			});

			Assert.Equal("Idle - Canceled By User", status);
			Assert.Contains("Encoding canceled by user", File.ReadAllText(EncodingLog.LogFilePath));
			// The first output exists but is shorter than its source, and the second profile's
			// item never starts.
			Assert.InRange(new FileInfo(OutputOf(a, _profile1)).Length, 0, 299999);
			Assert.False(File.Exists(OutputOf(a, _profile2)));
		}

		[Fact]
		public void ItemThatCannotStartIsLoggedAndTheRunGoesOn()
		{
			string a = NewFile("a.avi", 1000);
			// A folder standing at the first item's output path makes that output file impossible
			// to create, so the item fails to start.
			Directory.CreateDirectory(OutputOf(a, _profile1));
			string status = null;
			EncodeFromMainWindow(new[] { a }, DoneWhenIdle(s => status = s));

			Assert.Equal("Idle - Encoding Completed!", status);
			Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(OutputOf(a, _profile2)));
			Assert.Contains("Error while encoding " + OutputOf(a, _profile1), File.ReadAllText(EncodingLog.LogFilePath));
		}

		[Fact]
		public void EncodeWithNothingQueuedEndsTheRun()
		{
			// The only profile holds random bytes rather than a profile document, so no item can
			// be queued.
			EncodingDialog dialog = new EncodingDialog(new EncodingManager(new ArrayList { NewFile("a.avi", 1000) }, new ArrayList { NewFile("bad.prx", 100) }, _output));
			string status = null;
			User.Answering(delegate { dialog.ShowDialog(); }, DoneWhenIdle(s => status = s));

			Assert.Equal("Idle - Encoding Completed!", status);
		}

		[Fact]
		public void EncodeShowsTheErrorWhenTheLogCannotBeOpened()
		{
			List<string> messages = new List<string>();
			WhileTheLogCannotBeOpened(delegate {
				EncodeFromMainWindow(new[] { NewFile("a.avi", 1000) }, User.ReadMessage(messages));
			});

			Assert.Equal(new[] { "EncoderBot: Received the following exception while building the encoding queue.\n\nUnable to open the log file: " + EncodingLog.LogFilePath }, messages);
		}

		/// <summary>
		/// A media file whose path is asked for by the queue build and handed out only once the test
		/// lets it, so that the queue is still being built until then.
		/// </summary>
		private sealed class HeldPath
		{
			/// <summary>
			/// Asked is set when the queue build asks for the path. ToString then blocks until the
			/// test sets Release.
			/// </summary>
			public readonly ManualResetEvent Asked = new ManualResetEvent(false);
			public readonly ManualResetEvent Release = new ManualResetEvent(false);
			private readonly string _path;

			public HeldPath(string path)
			{
				_path = path;
			}

			public override string ToString()
			{
				Asked.Set();
				Release.WaitOne();
				return _path;
			}
		}

		[Fact]
		public void CancelWhileTheQueueIsBuiltEncodesNothing()
		{
			HeldPath a = new HeldPath(NewFile("a.avi", 1000));
			EncodingDialog dialog = new EncodingDialog(new EncodingManager(new ArrayList { a }, new ArrayList { _profile1 }, _output));
			// The user clicks Cancel while the dialog says "Building Encoding Queue...".
			dialog.Load += delegate {
				a.Asked.WaitOne();
				User.Find<Button>(dialog, "_buttonCancel").PerformClick();
				a.Release.Set();
			};
			DateTime shown = DateTime.Now;
			string status = null;
			List<string> others = new List<string>();
			User.Answering(delegate { dialog.ShowDialog(); }, delegate(Form d) {
				if (d != dialog) {
					others.Add(d.Text);
					d.Close();
					return false;
				}
				status = Status(d);
				// Done is clicked only after a second, which gives the canceled build time to
				// finish. Any other window that opens is recorded and closed, and the test expects
				// there to be none.
				return DateTime.Now > shown.AddSeconds(1) && User.Click(d, "_buttonDone");
			});

			Assert.Equal("Idle - Canceled By User", status);
			Assert.Empty(others);
			// Release is already set, so this ToString returns at once.
			Assert.False(File.Exists(OutputOf(a.ToString(), _profile1)));
		}

		[Fact]
		public void QueuePairsEveryFileWithEveryProfileFileByFile()
		{
			string a = NewFile("a.avi", 1000), b = NewFile("b.avi", 1000);
			// The output folder does not exist yet, and no log is open: the manager creates the folder.
			EncodingManager manager = new EncodingManager(new ArrayList { a, b }, new ArrayList { _profile1, _profile2 }, _output);
			List<string> items = new List<string>();
			ManualResetEvent completed = new ManualResetEvent(false);
			EncodeEventHandler record = delegate(object sender, EncodeEventArgs e) {
				// Each record holds the position, the total count and the item's file names.
				items.Add(manager.CurrentFilePosition + "/" + manager.TotalFileCount + " " + Path.GetFileName(e.Item.SourcePath) + " " + Path.GetFileName(e.Item.ProfilePath));
			};
			manager.NextItem += record;
			manager.Completed += delegate { completed.Set(); };
			manager.LoadEncodingQueue();
			// The first item is current as soon as the queue is loaded, so it is recorded by hand.
			// The expected list then leaves NextItem to report only the three later items.
			record(manager, new EncodeEventArgs(manager.CurrentEncodeItem));
			manager.Encode();
			// A second Encode while encoding starts nothing more.
			manager.Encode();
			// Four 1000-byte items finish well within the ten seconds allowed.
			Assert.True(completed.WaitOne(10000));
			// This ends the log that LoadEncodingQueue opened, so that it can be read.
			EncodingLog.FinalizeLog();

			Assert.Equal(new[] { "1/4 a.avi vod_56_7.prx", "2/4 a.avi vod_56_9.prx", "3/4 b.avi vod_56_7.prx", "4/4 b.avi vod_56_9.prx" }, items);
			Assert.False(manager.Encoding);
			foreach (string mediaFile in new[] { a, b })
				foreach (string profile in new[] { _profile1, _profile2 })
					Assert.Equal(File.ReadAllBytes(mediaFile), File.ReadAllBytes(OutputOf(mediaFile, profile)));
		}

		[Fact]
		public void FileThatIsNotAProfileIsSkippedAndLogged()
		{
			string a = NewFile("a.avi", 1000), bad = NewFile("bad.prx", 100);
			// The bad profile comes first, so its failure is logged and the build goes on to
			// _profile1, leaving one item.
			EncodingManager manager = new EncodingManager(new ArrayList { a }, new ArrayList { bad, _profile1 }, Folder);
			manager.LoadEncodingQueue();
			EncodingLog.FinalizeLog();

			Assert.Equal(1, manager.TotalFileCount);
			Assert.Equal(_profile1, manager.CurrentEncodeItem.ProfilePath);
			Assert.Contains("Could not add " + a + " with the profile " + bad, File.ReadAllText(EncodingLog.LogFilePath));
		}

		[Fact]
		public void QueueIsNotBuiltWhileTheLogCannotBeOpenedAndIsOnceItCan()
		{
			EncodingManager manager = new EncodingManager(new ArrayList { NewFile("a.avi", 1000) }, new ArrayList { _profile1 }, Folder);
			// While a folder blocks the log path, the build throws IOException. The second call
			// must succeed once the folder is gone, so a failed build leaves the manager able to
			// build again.
			WhileTheLogCannotBeOpened(delegate { Assert.Throws<IOException>(manager.LoadEncodingQueue); });
			manager.LoadEncodingQueue();
			EncodingLog.FinalizeLog();

			Assert.Equal(1, manager.TotalFileCount);
		}
	}
}
