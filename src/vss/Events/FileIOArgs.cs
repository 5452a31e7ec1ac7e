/*
 * Holds the details of one file I/O event as event arguments tagged with the FileIO event type,
 * and renders them as a one-line log message. Values are set only through the five-argument
 * constructor and read back through getter-only properties, so an instance never changes after
 * creation.
 */
using System;

namespace RalraLin.BackupAgent.vss.Events
{

	public class FileIOArgs : VssEventArgs
	{

		// HIDDEN
		private FileIOArgs () : base (VssEventType.FileIO)
		{
			// The parameterless constructor is private and throws, so every instance must come
			// from the full constructor.
			throw new NotImplementedException ("FileIOArgs: Cannot use default constructor");
		}

		/// <summary>
		/// No argument is checked; a null string shows as empty text when string.Format builds the
		/// message.
		/// </summary>
		public FileIOArgs (FileIOType op, string filename, string source, string destination, long size) : base (VssEventType.FileIO)
		{
			type = op;
			name = filename;
			sourcePath = source;
			destinationPath = destination;
			fileSize = size;
		}

		public override string ToString ()
		{
			// Each case prints only the fields it uses: found omits destination, and both delete
			// cases omit destination and size. Any value not listed falls to default, which prints
			// all four.
			switch (type)
			{
				case FileIOType.NoOperation:
					return string.Format ("[No Action]File: {0}; Source: {1}; Destination: {2}; Size: {3}",
					                     name, sourcePath, destinationPath, fileSize);

				case FileIOType.FoundFile:
					return string.Format ("[Found]File: {0}; Source: {1}; Size: {2}", 
					                     name, sourcePath, fileSize);

				case FileIOType.CopyFileStarted:
					return string.Format ("[Copy]File: {0}; Source: {1}; Destination: {2}; Size: {3}",
					                     name, sourcePath, destinationPath, fileSize);

				case FileIOType.CopyFileEnded:
					return string.Format ("[Copy ended]File: {0}; Source: {1}; Destination: {2}; Size: {3}",
					                     name, sourcePath, destinationPath, fileSize);

				case FileIOType.DeletingFile:
					return string.Format ("[Delete file]File: {0}; Source: {1}", name, sourcePath);

				case FileIOType.DeletingDirectory:
					return string.Format ("[Delete directory]Directory: {0}; Source: {1}", name, sourcePath);

				default:
					return string.Format ("[Unspecified File I/O]File: {0}; Source: {1}; Destination: {2}; Size: {3}",
					                     name, sourcePath, destinationPath, fileSize);
			}
		}

		public string DestinationPath
		{
			get { return destinationPath; }
		}

		public long FileSize
		{
			get { return fileSize; }
		}

		public string Name
		{
			get { return name; }
		}

		public string SourcePath
		{
			get { return sourcePath; }
		}

		public FileIOType Type
		{
			get { return type; }
		}

		#region Private Variables
		private string destinationPath;
		private long fileSize;
		private string name;
		private string sourcePath;
		private FileIOType type;
		#endregion
	}
}
