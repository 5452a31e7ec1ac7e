/*
 * Shared types of the VSS event layer: an interface giving an event's kind and its log text, enums
 * naming event kinds, file operations and component file kinds, and the delegate types of
 * VssAgent's events that BackupAgent subscribes to.
 */
using System;

namespace RalraLin.BackupAgent.vss.Events
{
	public interface IVssEventArgs
	{
		VssEventType EventType { get; }
		string ToString();
	}

	/// <summary>
	/// One value for each event args class.
	/// </summary>
	public enum VssEventType
	{
		VssEvent,
		WriterFound,
		ComponentFound,
		ComponentAddStatus,
		ComponentFileInfo,
		SetComponentBackupStatus,
		FileIO
	}

	public enum FileIOType
	{
		NoOperation,
		FoundFile,
		CopyFileStarted,
		CopyFileEnded,
		CopyFileFailed,
		DeletingFile,
		DeletingDirectory
	}

	public enum ComponentFileType
	{
		File,
		Database,
		DatabaseLog
	}

	/// <summary>
	/// The params array carries format arguments along with the message, and BackupAgent passes
	/// them on unchanged through its own VssWarning event.
	/// </summary>
	public delegate void VssWarningHandler(object source, string message, params object[] args);
	public delegate void VssFileIOHandler(object sender, FileIOArgs args);
	public delegate void VssWriterFoundHandler(object sender, WriterFoundArgs args);
	public delegate void VssComponentFoundHandler(object sender, ComponentFoundArgs args);
	public delegate void VssComponentAddStatusHandler(object sender, ComponentAddStatusArgs args);
	public delegate void VssComponentFileInfoHandler(object sender, ComponentFileInfoArgs args);
	public delegate void VssSetComponentBackupStatusHandler(object sender, ComponentBackupStatusArgs args);
}
