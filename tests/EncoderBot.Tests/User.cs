using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Norvovio.EncoderBot.Tests
{
	/// <summary>
	/// Plays the user of the program's windows under Mono: finds controls by Name, clicks them and
	/// answers the modal windows that a click opens.
	/// </summary>
	internal static class User
	{
		private const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;

		/// <summary>
		/// Runs the action while a timer on this thread hands the topmost modal window to the
		/// answers in turn. An answer returns true once it is done with its window, and the next
		/// answer waits for another window to come on top; after 30 seconds the windows are closed.
		/// </summary>
		public static void Answering(Action action, params Func<Form, bool>[] answers)
		{
			Queue<Func<Form, bool>> queue = new Queue<Func<Form, bool>>(answers);
			Form last = null;
			DateTime giveUp = DateTime.Now.AddSeconds(30);
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate {
				Form top = null;
				foreach (Form form in Application.OpenForms)
					if (form.Modal && form.Visible)
						top = form;
				if (top == null || top == last)
					return;
				if (DateTime.Now > giveUp)
					top.Close();
				else if (queue.Count > 0 && queue.Peek()(top)) {
					last = top;
					queue.Dequeue();
				}
			};
			timer.Start();
			try {
				action();
			} finally {
				timer.Dispose();
			}
			Assert.Empty(queue);
		}

		public static T Find<T>(Control root, string name) where T : Control
		{
			return (T)root.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// Clicks the button from the window's message loop, so that a window it opens is answered too.
		/// </summary>
		public static bool Click(Form form, string name)
		{
			Button button = Find<Button>(form, name);
			form.BeginInvoke(new MethodInvoker(button.PerformClick));
			return true;
		}

		public static void Press(Form form, Keys key)
		{
			typeof(Control).GetMethod("OnKeyDown", Hidden).Invoke(form, new object[] { new KeyEventArgs(key) });
		}

		/// <summary>
		/// Answers an open file dialog with the given files.
		/// </summary>
		public static Func<Form, bool> ChooseFiles(params string[] paths)
		{
			return delegate(Form dialog) {
				foreach (Control control in dialog.Controls)
					if (control is ComboBox && ((ComboBox)control).DropDownStyle == ComboBoxStyle.DropDown)
						control.Text = "\"" + String.Join("\" \"", paths) + "\"";
				return ClickText(dialog, "Open");
			};
		}

		/// <summary>
		/// Answers a folder browser with the given folder.
		/// </summary>
		public static Func<Form, bool> ChooseFolder(string path)
		{
			return delegate(Form dialog) {
				((FolderBrowserDialog)dialog.GetType().GetField("owner", Hidden).GetValue(dialog)).SelectedPath = path;
				return ClickText(dialog, "OK");
			};
		}

		/// <summary>
		/// Answers a message box, keeping its caption and text.
		/// </summary>
		public static Func<Form, bool> ReadMessage(List<string> seen)
		{
			return delegate(Form box) {
				seen.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", Hidden).GetValue(box));
				box.Close();
				return true;
			};
		}

		private static bool ClickText(Form dialog, string text)
		{
			foreach (Control control in dialog.Controls)
				if (control is Button && control.Text == text)
					dialog.BeginInvoke(new MethodInvoker(((Button)control).PerformClick));
			return true;
		}
	}

	/// <summary>
	/// A test that runs in the program's folder with no saved session, with a folder of its own for
	/// its files.
	/// </summary>
	public abstract class ProgramFolderTest : IDisposable
	{
		protected readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

		protected ProgramFolderTest()
		{
			File.Delete(EncoderBotConfiguration.ConfigurationFile);
			Directory.CreateDirectory(Folder);
		}

		protected string NewFile(string name, int bytes)
		{
			string path = Path.Combine(Folder, name);
			byte[] data = new byte[bytes];
			new Random(bytes).NextBytes(data);
			File.WriteAllBytes(path, data);
			return path;
		}

		public virtual void Dispose()
		{
			File.Delete(EncoderBotConfiguration.ConfigurationFile);
			Directory.Delete(Folder, true);
		}
	}
}
