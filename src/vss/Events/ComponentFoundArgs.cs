using System;

namespace RalraLin.BackupAgent.vss.Events
{
	/// <summary>
	/// Event data for a component of the chosen writer, and ToString gives the log line.
	/// </summary>
	public class ComponentFoundArgs : VssEventArgs
	{
		private ComponentInfo info;
		private bool selectable;

		/// <summary>
		/// Private and throwing, so every instance carries its component.
		/// </summary>
		private ComponentFoundArgs() : base(VssEventType.ComponentFound) { throw new NotImplementedException("ComponentFoundArgs: Cannot use default constructor"); }

		public ComponentFoundArgs(ComponentInfo info, bool selectable)
			: base(VssEventType.ComponentFound)
		{
			this.info = info;
			this.selectable = selectable;
		}

		public override string ToString()
		{
			return string.Format("Component found: {0} [{1}], Files: {2}, Databases: {3}, Logs: {4}, Selectable: {5}",
				info.ComponentName, info.LogicalPath, info.FileCount, info.DatabaseCount, info.LogCount, selectable);
		}
	}
}
