using System;

namespace RalraLin.BackupAgent.vss.Events
{
	/// <summary>
	/// Event data saying whether a component was added to the backup: when added, pathOrParent is
	/// its logical path, otherwise the name of the component that already covers it.
	/// </summary>
	public class ComponentAddStatusArgs : VssEventArgs
	{
		private bool added;
		private string componentName;
		private string pathOrParent;

		/// <summary>
		/// Private and throwing, so every instance has a name and a status.
		/// </summary>
		private ComponentAddStatusArgs() : base(VssEventType.ComponentAddStatus) { throw new NotImplementedException("ComponentAddStatusArgs: Cannot use default constructor"); }

		public ComponentAddStatusArgs(string componentName, string pathOrParent, bool added)
			: base(VssEventType.ComponentAddStatus)
		{
			this.componentName = componentName;
			this.pathOrParent = pathOrParent;
			this.added = added;
		}

		public override string ToString()
		{
			if (added)
				return string.Format("Component {0} added [{1}]", componentName, pathOrParent);
			else
				return string.Format("Component {0} not added, it is covered by {1}", componentName, pathOrParent);
		}
	}
}
