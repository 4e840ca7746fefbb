/*
 * Drives the main EncoderBot window as a user would: adding and removing media files and profiles,
 * choosing the output folder, viewing the log, closing and reopening, and clicking Encode after
 * the output folder has turned into a file. Windows opened by a button are answered in order by
 * User.Answering. Each test starts with no saved session, so the window begins from its defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Norvovio.EncoderBot.Tests
{
	public class MainWindowTests : ProgramFolderTest
	{
		private static EncoderBot Show()
		{
			EncoderBot window = new EncoderBot();
			window.Show();
			return window;
		}

		private static object[] Items(EncoderBot window, string name)
		{
			return User.Find<ListBox>(window, name).Items.Cast<object>().ToArray();
		}

		private static void AddMediaFiles(EncoderBot window, params string[] paths)
		{
			User.Answering(User.Find<Button>(window, "_buttonAddMediaFile").PerformClick, User.ChooseFiles(paths));
		}

		private static void SelectOutputDirectory(EncoderBot window, string path)
		{
			User.Answering(User.Find<Button>(window, "_buttonOutputDirectory").PerformClick, User.ChooseFolder(path));
		}

		[Fact]
		public void StartWithoutSavedSessionListsDefaultProfilesAndEncodedFilesFolder()
		{
			// The window is never shown here; the lists are checked as construction alone fills
			// them.
			using (EncoderBot window = new EncoderBot()) {
				object[] profiles = Items(window, "_listboxProfiles");
				// There are eight default profiles in the program folder, the first vod_56_7.prx
				// and the last vod_500_9.prx.
				Assert.Equal(8, profiles.Length);
				Assert.Equal(Application.StartupPath + @"\vod_56_7.prx", profiles[0]);
				Assert.Equal(Application.StartupPath + @"\vod_500_9.prx", profiles[7]);
				Assert.Empty(Items(window, "_listboxMediaFiles"));
				Assert.Equal(Path.Combine(Application.StartupPath, "EncodedFiles"), User.Find<Label>(window, "_labelOutputDirectory").Text);
			}
		}

		[Fact]
		public void MediaFilesAreAddedOnceAndSelectedOnesRemoved()
		{
			string a = NewFile("a.avi", 10), b = NewFile("b.avi", 10), c = NewFile("c.avi", 10);
			using (EncoderBot window = Show()) {
				Button encode = User.Find<Button>(window, "_buttonEncode");
				// Encode stays disabled while no media file is listed and becomes enabled once one
				// is.
				Assert.False(encode.Enabled);
				AddMediaFiles(window, a, b);
				Assert.True(encode.Enabled);

				List<string> messages = new List<string>();
				// b is already listed, so only c is added, and a single message box names b on its
				// last line.
				User.Answering(User.Find<Button>(window, "_buttonAddMediaFile").PerformClick, User.ChooseFiles(b, c), User.ReadMessage(messages));
				Assert.Equal(new object[] { a, b, c }, Items(window, "_listboxMediaFiles"));
				Assert.StartsWith("Files Not Added: ", Assert.Single(messages));
				Assert.EndsWith("\n" + b, messages[0]);

				ListBox files = User.Find<ListBox>(window, "_listboxMediaFiles");
				// Selecting indexes 0 and 2 (a and c) and removing them leaves only b.
				files.SetSelected(0, true);
				files.SetSelected(2, true);
				User.Find<Button>(window, "_buttonRemoveMediaFile").PerformClick();
				Assert.Equal(new object[] { b }, Items(window, "_listboxMediaFiles"));
			}
		}

		[Fact]
		public void ProfilesAreAddedOnceAndSelectedOnesRemoved()
		{
			string profile = NewFile("mine.prx", 10);
			using (EncoderBot window = Show()) {
				List<string> messages = new List<string>();
				User.Answering(User.Find<Button>(window, "_buttonAddProfile").PerformClick,
					User.ChooseFiles(profile, EncoderBotConfiguration.DefaultProfiles[0].ToString()), User.ReadMessage(messages));
				Assert.Equal(9, Items(window, "_listboxProfiles").Length);
				Assert.Equal(profile, Items(window, "_listboxProfiles")[8]);
				Assert.StartsWith("Files Not Added: ", Assert.Single(messages));

				ListBox profiles = User.Find<ListBox>(window, "_listboxProfiles");
				// Clearing the selection first makes the added profile the only selected item, so
				// Remove drops only that one.
				profiles.ClearSelected();
				profiles.SetSelected(8, true);
				User.Find<Button>(window, "_buttonRemoveProfile").PerformClick();
				Assert.DoesNotContain(profile, Items(window, "_listboxProfiles"));
			}
		}

		[Fact]
		public void SelectOutputDirectoryShowsTheChosenFolder()
		{
			using (EncoderBot window = Show()) {
				SelectOutputDirectory(window, Folder);
				Assert.Equal(Folder, User.Find<Label>(window, "_labelOutputDirectory").Text);
			}
		}

		[Fact]
		public void ViewLogShowsTheLogCopiesItAndClosesOnEscape()
		{
			File.WriteAllText(EncodingLog.LogFilePath, "the log");
			string shown = null;
			List<string> messages = new List<string>();
			using (EncoderBot window = Show()) {
				// The answers come in turn: Copy is clicked in the viewer, the message box it
				// opens is read, and then the viewer, on top again and no longer the last window
				// answered, gets Escape.
				User.Answering(User.Find<Button>(window, "_buttonLog").PerformClick,
					delegate(Form viewer) {
						shown = User.Find<TextBox>(viewer, "_textboxLog").Text;
						return User.Click(viewer, "_buttonCopy");
					},
					User.ReadMessage(messages),
					delegate(Form viewer) {
						User.Press(viewer, Keys.Escape);
						return true;
					});
			}
			Assert.Equal("the log", shown);
			Assert.Equal("the log", Clipboard.GetText());
			Assert.Equal(new[] { "Info: The log contents have been copied to the clipboard." }, messages);
		}

		[Fact]
		public void ViewLogWithoutLogSaysSo()
		{
			// With no log file, the viewer shows a fixed text in place of the log.
			File.Delete(EncodingLog.LogFilePath);
			using (LogViewer viewer = new LogViewer()) {
				Assert.Equal("Log file not found.", User.Find<TextBox>(viewer, "_textboxLog").Text);
			}
		}

		[Fact]
		public void CloseSavesTheSessionAndTheNextStartRestoresWhatStillExists()
		{
			string a = NewFile("a.avi", 10), b = NewFile("b.avi", 10);
			EncoderBot window = Show();
			AddMediaFiles(window, a, b);
			SelectOutputDirectory(window, Folder);
			// Escape closes and disposes the window, and closing saves the session.
			User.Press(window, Keys.Escape);
			Assert.True(window.IsDisposed);

			// a is deleted before the restart, so only b is restored, while the profiles come back
			// as the defaults and the folder as it was chosen.
			File.Delete(a);
			using (EncoderBot restarted = new EncoderBot()) {
				Assert.Equal(new object[] { b }, Items(restarted, "_listboxMediaFiles"));
				Assert.Equal(EncoderBotConfiguration.DefaultProfiles.ToArray(), Items(restarted, "_listboxProfiles"));
				Assert.Equal(Folder, User.Find<Label>(restarted, "_labelOutputDirectory").Text);
			}
		}

		[Fact]
		public void EncodeShowsTheErrorWhenTheEncodingManagerCannotBeCreated()
		{
			string output = Path.Combine(Folder, "out");
			Directory.CreateDirectory(output);
			List<string> messages = new List<string>();
			using (EncoderBot window = Show()) {
				AddMediaFiles(window, NewFile("a.avi", 10));
				SelectOutputDirectory(window, output);
				// A file replaces the chosen folder, so the output folder cannot be created when
				// Encode builds the manager.
				Directory.Delete(output);
				File.WriteAllText(output, "a file where the folder was");
				User.Answering(User.Find<Button>(window, "_buttonEncode").PerformClick, User.ReadMessage(messages));
			}
			Assert.StartsWith("EncoderBot: Received the following exception while creating the EncodingManager.\n\nUnable to create outputDirectory: " + output, Assert.Single(messages));
		}
	}
}
