using System;

namespace RalraLin.BackupAgent.vss
{
	/// <summary>
	/// A VSS writer on the system, by name and class id.
	/// </summary>
	public class VssWriterInfo
	{
		private Guid classId;
		private string name;

		public VssWriterInfo(string name, Guid classId)
		{
			this.name = name;
			this.classId = classId;
		}

		public Guid ClassId { get { return classId; } }
		public string Name { get { return name; } }
	}
}
