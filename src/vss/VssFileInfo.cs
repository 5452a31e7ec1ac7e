using System;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace RalraLin.BackupAgent.vss
{
	/// <summary>
	/// A file or folder found in a shadow copy: its name, the folder it was found in, its creation
	/// time and size. Two entries are equal when name and folder are.
	/// </summary>
	public class VssFileInfo
	{
		private FILETIME creationTime;
		private string filePath;
		private bool directory;
		private string name;
		private long size;

		public VssFileInfo(string name, string path, FILETIME creationTime, long size, bool isDirectory)
		{
			this.name = name;
			this.filePath = path;
			this.creationTime = creationTime;
			this.size = size;
			this.directory = isDirectory;
		}

		public override bool Equals(object obj)
		{
			VssFileInfo other = obj as VssFileInfo;
			return other != null && other.name == name && other.filePath == filePath;
		}

		public override int GetHashCode()
		{
			return (name + "\\" + filePath).GetHashCode();
		}

		public string FilePath { get { return filePath; } }
		public bool isDirectory { get { return directory; } }
		public string Name { get { return name; } }
		public long Size { get { return size; } }
	}
}
