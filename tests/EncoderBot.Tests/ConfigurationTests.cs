/*
 * Checks how EncoderBotConfiguration.ReadConfigurationFile treats a missing file and a saved
 * session whose destination and one profile no longer exist, each test starting with no saved
 * session and a fresh temporary folder from ProgramFolderTest.
 */
using System;
using System.Collections;
using System.IO;
using Xunit;

namespace Norvovio.EncoderBot.Tests
{
	public class ConfigurationTests : ProgramFolderTest
	{
		[Fact]
		public void MissingFileIsNotReadAndEmptiesTheOutputs()
		{
			// The media list starts non-empty, so the test shows that a failed read sets it to
			// null rather than leaving it as it was.
			ArrayList mediaFiles = new ArrayList { "kept?" }, profiles = new ArrayList();
			string outputDirectory = Folder;

			Assert.False(EncoderBotConfiguration.ReadConfigurationFile(Path.Combine(Folder, "none.cfg"), ref mediaFiles, ref profiles, ref outputDirectory));
			Assert.Null(mediaFiles);
			Assert.Null(profiles);
			Assert.Equal(String.Empty, outputDirectory);
		}

		[Fact]
		public void GoneDestinationFallsBackToTheDefaultAndGoneProfilesAreDropped()
		{
			string profile = NewFile("kept.prx", 10);
			string file = Path.Combine(Folder, "session.cfg");
			// The destination and the first profile are paths that are never created, while the
			// second profile exists.
			File.WriteAllText(file, "<encoderSettings><files/><destination>" + Path.Combine(Folder, "gone") + "</destination>"
				+ "<profiles><profile>" + Path.Combine(Folder, "gone.prx") + "</profile><profile>" + profile + "</profile></profiles></encoderSettings>");
			ArrayList mediaFiles = null, profiles = null;
			string outputDirectory = null;

			Assert.True(EncoderBotConfiguration.ReadConfigurationFile(file, ref mediaFiles, ref profiles, ref outputDirectory));
			Assert.Empty(mediaFiles);
			Assert.Equal(new object[] { profile }, profiles.ToArray());
			Assert.Equal(EncoderBotConfiguration.DefaultOutputDirectory.FullName, outputDirectory);
		}
	}
}
