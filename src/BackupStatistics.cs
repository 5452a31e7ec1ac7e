/*
 * Counters for one backup run, filled through internal fields by code in the same assembly and
 * exposed read-only through public getters. The file I/O start and end times have no public getter
 * here.
 */
using System;

namespace RalraLin.BackupAgent
{
	public class BackupStatistics
	{
		internal double bytesPerSecond;
		internal int deletedDirectories;
		internal int deletedFiles;
		internal DateTime fileIOEndTime;
		internal DateTime fileIOStartTime;
		internal int totalFiles;
		internal long totalFileSize;
		internal int warnings;

		#region Accessors

		public double BytesPerSecond { get { return bytesPerSecond; } }
		public int DeletedDirectories { get { return deletedDirectories; } }
		public int DeletedFiles { get { return deletedFiles; } }
		public int TotalFileCount { get { return totalFiles; } }
		public long TotalFileSize { get { return totalFileSize; } }
		public int WarningCount { get { return warnings; } }

		#endregion
	}
}
