/*
 * Base class for VSS event data, carrying only an event type that is set at construction and shown
 * by ToString.
 */
using System;

namespace RalraLin.BackupAgent.vss.Events
{
	public class VssEventArgs : IVssEventArgs
	{
		private VssEventType eventType;

		#region IVssEventArgs Members

		private VssEventArgs() { eventType = VssEventType.VssEvent; }

		/// <summary>
		/// Subclasses pass their own type here; the private constructor is not reachable from
		/// outside the class.
		/// </summary>
		protected VssEventArgs(VssEventType type) { eventType = type; }

		public override string ToString() { return String.Format("Event: {0}", eventType.ToString()); }
		public VssEventType EventType { get { return eventType; } }
		#endregion
	}
}
