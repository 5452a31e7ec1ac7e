using System;
using Alphaleonis.Win32.Vss;

namespace RalraLin.BackupAgent.vss
{
	/// <summary>
	/// A writer component chosen for the backup: its file counts and the ids that VSS needs to add
	/// it and to report its result.
	/// </summary>
	public class ComponentInfo
	{
		public int FileCount;
		public int DatabaseCount;
		public int LogCount;
		public string ComponentName;
		public VssComponentType ComponentType;
		public string LogicalPath;
		public Guid InstanceId;
		public Guid WriterId;
	}
}
