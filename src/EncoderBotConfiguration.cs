namespace Norvovio.EncoderBot
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Windows.Forms;
	using System.Xml;
	using System.Xml.XPath;
#region EncoderBotConfiguration
	/// <summary>
	/// This is the class responsible for reading and writing the last session file for EncoderBot.<br>
	/// This file will retain the list of files you have added, your output directory and your profiles.
	/// </summary>
	public sealed class EncoderBotConfiguration
	{
#region private
		/// <summary>
		/// Stores the default profiles.
		/// </summary>
		private static ArrayList _defaultProfiles;
		
		/// <summary>
		/// Determines if we have a default directory.
		/// </summary>
		private static DirectoryInfo _defaultOutputDirectory;

		/// <summary>
		/// Every member is static, so the private constructor keeps the class from being
		/// instantiated.
		/// </summary>
		private EncoderBotConfiguration() {}
#endregion

#region Public
		/// <summary>
		/// Where the configuration file is that we will be reading.
		/// </summary>
		public static readonly string ConfigurationFile = Application.StartupPath+@"\encoderconfig.cfg";

		/// <summary>
		/// Static constructor that initializes our default profiles and our default directory.
		/// </summary>
		static EncoderBotConfiguration() 
		{
			// This creates our default profile list..
			_defaultProfiles = new ArrayList();

			// This is the location of the profiles directory.
			string profilesDirectory = Application.StartupPath + @"\";

			#region Default Profiles
			// This rips through each of the default profiles and adds them if it exists.
			string currentProfile = profilesDirectory + "vod_56_7.prx";
			// Profiles are checked in a fixed order, and each one is added only if its file sits
			// next to the executable when the type is first used. Missing files are skipped, so
			// the list can be empty.
			if (File.Exists(currentProfile)) 
			{
				_defaultProfiles.Add(currentProfile);
			}

			currentProfile = profilesDirectory + "vod_56_9.prx";
			if (File.Exists(currentProfile)) 
			{
				_defaultProfiles.Add(currentProfile);	
			}

			currentProfile = profilesDirectory + "vod_100_7.prx";
			if (File.Exists(currentProfile)) 
			{
				_defaultProfiles.Add(currentProfile);
			}
			
			currentProfile = profilesDirectory + "vod_100_9.prx";
			if (File.Exists(currentProfile)) 
			{
				_defaultProfiles.Add(currentProfile);
			}

			currentProfile = profilesDirectory + "vod_300_7.prx";
			if (File.Exists(currentProfile)) 
			{
				_defaultProfiles.Add(currentProfile);
			}

			currentProfile = profilesDirectory + "vod_300_9.prx";
			if (File.Exists(currentProfile)) 
			{
				_defaultProfiles.Add(currentProfile);
			}

			currentProfile = profilesDirectory + "vod_500_7.prx";
			if (File.Exists(currentProfile)) 
			{
				_defaultProfiles.Add(currentProfile);
			}

			currentProfile = profilesDirectory + "vod_500_9.prx";
			if (File.Exists(currentProfile)) 
			{
				_defaultProfiles.Add(currentProfile);
			}
			#endregion

			// Creates the default output directory, or if it already exists - get it.
			try 
			{
				// CreateDirectory returns the existing directory when it is already there. If it
				// throws, the error is shown and the default directory stays null.
				_defaultOutputDirectory = Directory.CreateDirectory(Application.StartupPath+@"\EncodedFiles");
			} 
			catch (Exception e) 
			{
				ExceptionUtilities.DisplayException("Unable to create the default output directory.",e);
			}
		}

		/// <summary>
		/// Reads a configuration file to determine which media files are to be encoded with what profiles and to what location they
		/// should be outputted to.
		/// </summary>
		/// <param name="mediaFiles">An ArrayList that is initialized to the list of media files that the configuration file contains.</param>
		/// <param name="profiles">An ArrayList that is initialized to the list of profiles that the configuration file contains.</param>
		/// <param name="outputDirectory">An string that is initialized to the output directory of the last configuration.</param>
		/// <returns>True if the the configuration file was found, false if not (and all the output parameteres will be empty).</returns>
		public static bool ReadConfigurationFile(ref ArrayList mediaFiles, ref ArrayList profiles, ref string outputDirectory) 
		{
			// Reads the encoderconfig.cfg file in the startup folder.
			return ReadConfigurationFile(ConfigurationFile,ref mediaFiles,ref profiles,ref outputDirectory);
		}

		/// <summary>
		/// Reads a specified configuration file to determine which media files are to be encoded with what profiles and 
		/// to what location they should be outputted to.
		/// </summary>
		/// <param name="configurationFile">A string with the location of the configuration file.</param>
		/// <param name="mediaFiles">An ArrayList that is initialized to the list of media files that the configuration file contains.</param>
		/// <param name="profiles">An ArrayList that is initialized to the list of profiles that the configuration file contains.</param>
		/// <param name="outputDirectory">An string that is initialized to the output directory of the last configuration.</param>
		/// <returns>True if the the configuration file was found, false if not (and all the output parameteres will be empty).</returns>
		public static bool ReadConfigurationFile(string configurationFile, ref ArrayList mediaFiles, ref ArrayList profiles, ref string outputDirectory) 
		{
			// The path must be checked before File.Exists, which only returns false for an empty
			// path.
			if (configurationFile == null || configurationFile == String.Empty) 
			{
				throw new ArgumentException("You must specify the configuration file path");
			}

			// We only try to read the configuration file if it exists..
			if (File.Exists(configurationFile)) 
			{
				// If we don't have any lists, then we have to create them.
				if (mediaFiles == null) 
				{
					// Lists passed in are appended to and never cleared, so their existing entries
					// and any duplicates are kept.
					mediaFiles = new ArrayList();
				}
				if (profiles == null) 
				{
					profiles = new ArrayList();
				}

				// We create our configuration document and our navigator and retrieve each of the settings.
				XPathDocument document = new XPathDocument(configurationFile);
				XPathNavigator navigator = document.CreateNavigator();

				// We get the media files from the configuration file - and only add the one's that exist.
				XPathNodeIterator mediaIterator = navigator.Select("/encoderSettings/files/file");
				// Stored paths whose files no longer exist are dropped without notice. The order
				// of the remaining paths is kept.
				while(mediaIterator.MoveNext()) 
				{
					string mediaFile = mediaIterator.Current.Value;
					if (File.Exists(mediaFile)) 
					{
						mediaFiles.Add(mediaFile);
					}
				}
				
				// We retrieve the output directory - or if it does not exist (or if it was not specified) we use the default output directory.
				XPathNodeIterator destinationIterator = navigator.Select("/encoderSettings/destination");
				// Only the first destination element is read.
				destinationIterator.MoveNext();

				// If it is empty or does not exist then we simply default back to our default output directory.
				if (destinationIterator.Current.Value.Length > 0 && Directory.Exists(destinationIterator.Current.Value)) 
				{
					outputDirectory = destinationIterator.Current.Value;
				} 
				else 
				{
					// Used when the stored path is empty or the directory was removed after the
					// last session.
					outputDirectory = DefaultOutputDirectory.FullName;
				}

				// We get the profile files from the configuration file - and only add the one's that exist.
				XPathNodeIterator profileIterator = navigator.Select("/encoderSettings/profiles/profile");
				while(profileIterator.MoveNext()) 
				{
					string profile = profileIterator.Current.Value;
					if (File.Exists(profile)) 
					{
						profiles.Add(profile);
					}
				}

				// True means only that the file was read. Every entry may have been dropped, so
				// both lists can be empty.
				return true;
			}

			// If we did not read the file, we set the outputs back to their defaults and return false.
			outputDirectory = String.Empty;
			// When the file is missing the lists are set to null, even if the caller passed lists
			// in, so callers must check for null before use.
			profiles = null;
			mediaFiles = null;
			return false;
		}

		/// <summary>
		/// Writes the configuration file for EncoderBot with the specified media files, profiles and output directory.
		/// </summary>
		/// <param name="mediaFiles">A list of media files.</param>
		/// <param name="profiles">A list of profiles.</param>
		/// <param name="outputDirectory">An output directory where all the converted files will be written to.</param>
		public static void WriteConfigurationFile(ArrayList mediaFiles, ArrayList profiles, string outputDirectory) 
		{
			// validate the parameters...

			// The media files list cannot be null.
			if (mediaFiles == null) 
			{
				throw new ArgumentException("mediaFiles cannot be null");
			}

			// The profiles list cannot be null.
			if (profiles == null) 
			{
				throw new ArgumentException("profiles cannot be null");
			}

			// The output directory cannot be null.
			if (outputDirectory == null) 
			{
				throw new ArgumentException("outputDirectory cannot be null");
			}

			// Create an XMLWriter to write the configuration file.
			XmlTextWriter writer = new XmlTextWriter(new StreamWriter(ConfigurationFile,false));

			// Set it to pretty print (with indentation).
			writer.Formatting = Formatting.Indented;
            
			// Write the document start.
			writer.WriteStartDocument();

			// Write the start element.
			writer.WriteStartElement("encoderSettings");

			// Now write the file sections...
			writer.WriteStartElement("files");

			for (int i=0; i < mediaFiles.Count; i++) 
			{
				// Each item is written with ToString, so the list may hold any object. It is read
				// back as a plain string.
				writer.WriteElementString("file",mediaFiles[i].ToString());
			}
			writer.WriteEndElement();

			// Write the output directory
			writer.WriteElementString("destination",outputDirectory);
			
			// Write the profiles...
			writer.WriteStartElement("profiles");

			for (int i=0; i < profiles.Count; i++) 
			{
				writer.WriteElementString("profile",profiles[i].ToString());
			}
			writer.WriteEndElement();

			// Close everything up.
			writer.WriteEndElement();            
			// Closing also closes the StreamWriter, which flushes the file. The files, destination
			// and profiles element names must match the XPath paths used in ReadConfigurationFile.
			writer.Close();
		}
#endregion
#region Properties
		/// <summary>
		/// Gets an ArrayList of default profiles.  These profiles can be used just in case the configration file could not be found.
		/// </summary>
		public static ArrayList DefaultProfiles 
		{
			// Returns the shared list itself, so changes made by a caller are seen by every later
			// reader.
			get { return _defaultProfiles; }
		}

		/// <summary>
		/// Gets a DirectoryInfo object of a directory (a directory that should always exist) that an encoded file will be written to
		/// in the case that the last configuration could not be read.
		/// </summary>
		public static DirectoryInfo DefaultOutputDirectory 
		{
			// Null if the static constructor could not create the directory.
			get { return _defaultOutputDirectory; }
		}
#endregion
	}
#endregion
}
