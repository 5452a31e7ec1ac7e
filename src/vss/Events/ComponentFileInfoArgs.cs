/*
 * Event data for one file that belongs to a VSS component: component name, path, file name and
 * ComponentFileType. The base constructor tags it as VssEventType.ComponentFileInfo, and no member
 * changes the values after construction.
 */
using System;

namespace RalraLin.BackupAgent.vss.Events
{
	public class ComponentFileInfoArgs : VssEventArgs
	{
		string componentName;
		string filename;
		ComponentFileType fileType;
		string path;

		/// <summary>
		/// Private and throwing, so the four-argument constructor is the only way to build an
		/// instance.
		/// </summary>
		private ComponentFileInfoArgs() : base(VssEventType.ComponentFileInfo) { throw new NotImplementedException("ComponentFileInfoArgs: Cannot use default constructor"); }

		public ComponentFileInfoArgs(string component, ComponentFileType type, string fpath, string fname)
			: base(VssEventType.ComponentFileInfo)
		{
			componentName = component;
			fileType = type;
			path = fpath;
			filename = fname;
		}

		#region Accessors

		public string ComponentName { get { return componentName; } }
		public string Filename { get { return filename; } }
		public string FilePath { get { return path; } }
		public ComponentFileType FileType { get { return fileType; } }

		#endregion

		public override string ToString()
		{
			// Path and file name are joined with one backslash, with the component name in
			// brackets in front.
			return string.Format("[{0}]File: {1}\\{2}, Type: {3}", componentName, path, filename, fileType.ToString());
		}
	}
}
