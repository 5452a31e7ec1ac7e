// Stand-in for the AlphaVSS library (namespace Alphaleonis.Win32.Vss) and for the Volume Shadow
// Copy service of Windows that it wraps. Only the members that csvss calls are here.
// Writers are read from the XML file that the environment variable VSS_WRITERS names (none when it
// is unset or the file is missing). A snapshot is not a frozen copy: its device object
// \\?\GLOBALROOT\Device\HarddiskVolumeShadowCopy<n> is read by the kernel32 stand-in as the live
// root file system.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Alphaleonis.Win32.Vss
{
	public enum VssBackupType { Full }

	public enum VssComponentType { Undefined, Database, FileGroup }

	public enum VssWriterState { Unknown, Stable, WaitingForFreeze, Failed }

	public enum VssError { Success, Retryable, NonRetryable }

	public interface IVssAsync : IDisposable
	{
		void Wait();
	}

	public interface IVssImplementation
	{
		IVssBackupComponents CreateVssBackupComponents();
	}

	public interface IVssBackupComponents : IDisposable
	{
		void InitializeForBackup(string xml);
		IVssAsync GatherWriterMetadata();
		IList<IVssExamineWriterMetadata> WriterMetadata { get; }
		void FreeWriterMetadata();
		IVssAsync GatherWriterStatus();
		IList<VssWriterStatusInfo> WriterStatus { get; }
		void FreeWriterStatus();
		Guid StartSnapshotSet();
		Guid AddToSnapshotSet(string volumeName, Guid providerId);
		void AbortBackup();
		void AddComponent(Guid instanceId, Guid writerId, VssComponentType componentType, string logicalPath, string componentName);
		void SetBackupState(bool selectComponents, bool backupBootableSystemState, VssBackupType backupType, bool partialFileSupport);
		IVssAsync PrepareForBackup();
		IVssAsync DoSnapshotSet();
		VssSnapshotProperties GetSnapshotProperties(Guid snapshotId);
		void SetBackupSucceeded(Guid instanceId, Guid writerId, VssComponentType componentType, string logicalPath, string componentName, bool succeeded);
		IVssAsync BackupComplete();
		void DeleteSnapshot(Guid snapshotId, bool forceDelete);
	}

	public interface IVssExamineWriterMetadata
	{
		string WriterName { get; }
		Guid WriterId { get; }
		Guid InstanceId { get; }
		IList<IVssWMComponent> Components { get; }
	}

	public interface IVssWMComponent
	{
		string ComponentName { get; }
		string LogicalPath { get; }
		VssComponentType Type { get; }
		bool Selectable { get; }
		IList<VssWMFileDescription> Files { get; }
		IList<VssWMFileDescription> DatabaseFiles { get; }
		IList<VssWMFileDescription> DatabaseLogFiles { get; }
	}

	public class VssWMFileDescription
	{
		internal VssWMFileDescription(XElement file)
		{
			Path = (string)file.Attribute("path");
			FileSpecification = (string)file.Attribute("spec");
		}

		public string Path { get; private set; }
		public string FileSpecification { get; private set; }
	}

	public class VssSnapshotProperties
	{
		internal VssSnapshotProperties(string deviceObject) { SnapshotDeviceObject = deviceObject; }

		public string SnapshotDeviceObject { get; private set; }
	}

	public class VssWriterStatusInfo
	{
		internal VssWriterStatusInfo(Writer writer)
		{
			ClassId = writer.WriterId;
			InstanceId = writer.InstanceId;
			Name = writer.WriterName;
			State = writer.State;
			Failure = writer.Failure;
		}

		public Guid ClassId { get; private set; }
		public Guid InstanceId { get; private set; }
		public string Name { get; private set; }
		public VssWriterState State { get; private set; }
		public VssError Failure { get; private set; }
	}

	public static class VssUtils
	{
		public static IVssImplementation LoadImplementation() { return new Implementation(); }
	}

	internal class Implementation : IVssImplementation
	{
		public IVssBackupComponents CreateVssBackupComponents() { return new BackupComponents(); }
	}

	/// <summary>
	/// The work is done when a call is made, so waiting has nothing left to wait for.
	/// </summary>
	internal class CompletedAsync : IVssAsync
	{
		public void Wait() { }
		public void Dispose() { }
	}

	internal class Writer : IVssExamineWriterMetadata
	{
		internal Writer(XElement writer)
		{
			WriterName = (string)writer.Attribute("name");
			WriterId = new Guid((string)writer.Attribute("classId"));
			InstanceId = new Guid((string)writer.Attribute("instanceId") ?? Guid.Empty.ToString());
			State = (VssWriterState)Enum.Parse(typeof(VssWriterState), (string)writer.Attribute("state") ?? "Stable");
			Failure = (VssError)Enum.Parse(typeof(VssError), (string)writer.Attribute("failure") ?? "Success");
			Components = writer.Elements("component").Select(c => (IVssWMComponent)new Component(c)).ToList();
		}

		public string WriterName { get; private set; }
		public Guid WriterId { get; private set; }
		public Guid InstanceId { get; private set; }
		public IList<IVssWMComponent> Components { get; private set; }
		internal VssWriterState State { get; private set; }
		internal VssError Failure { get; private set; }

		/// <summary>
		/// The writers of the file that VSS_WRITERS names, read anew at each call.
		/// </summary>
		internal static List<Writer> Load()
		{
			string file = Environment.GetEnvironmentVariable("VSS_WRITERS");
			if (String.IsNullOrEmpty(file) || !File.Exists(file))
				return new List<Writer>();
			return XDocument.Load(file).Root.Elements("writer").Select(w => new Writer(w)).ToList();
		}
	}

	internal class Component : IVssWMComponent
	{
		internal Component(XElement component)
		{
			ComponentName = (string)component.Attribute("name");
			LogicalPath = (string)component.Attribute("logicalPath") ?? "";
			Type = (VssComponentType)Enum.Parse(typeof(VssComponentType), (string)component.Attribute("type") ?? "FileGroup");
			Selectable = (bool?)component.Attribute("selectable") ?? true;
			Files = component.Elements("file").Select(f => new VssWMFileDescription(f)).ToList();
			DatabaseFiles = component.Elements("database").Select(f => new VssWMFileDescription(f)).ToList();
			DatabaseLogFiles = component.Elements("log").Select(f => new VssWMFileDescription(f)).ToList();
		}

		public string ComponentName { get; private set; }
		public string LogicalPath { get; private set; }
		public VssComponentType Type { get; private set; }
		public bool Selectable { get; private set; }
		public IList<VssWMFileDescription> Files { get; private set; }
		public IList<VssWMFileDescription> DatabaseFiles { get; private set; }
		public IList<VssWMFileDescription> DatabaseLogFiles { get; private set; }
	}

	/// <summary>
	/// One backup session: gathers writers and keeps the snapshot set in the order VSS demands.
	/// </summary>
	internal class BackupComponents : IVssBackupComponents
	{
		private static int shadowCopyCount;

		private List<Writer> writers = new List<Writer>();
		private List<Writer> statusWriters = new List<Writer>();
		private bool setStarted;
		private bool prepared;
		// The snapshots of the set, and the device object each got from DoSnapshotSet.
		private HashSet<Guid> snapshots = new HashSet<Guid>();
		private Dictionary<Guid, string> devices = new Dictionary<Guid, string>();

		/// <summary>
		/// Ignores its argument and checks nothing. In AlphaVSS this call must come first in a
		/// session, before the writers are gathered.
		/// </summary>
		public void InitializeForBackup(string xml) { }

		public IVssAsync GatherWriterMetadata()
		{
			writers = Writer.Load();
			return new CompletedAsync();
		}

		public IList<IVssExamineWriterMetadata> WriterMetadata
		{
			get { return writers.Cast<IVssExamineWriterMetadata>().ToList(); }
		}

		public void FreeWriterMetadata() { writers.Clear(); }

		public IVssAsync GatherWriterStatus()
		{
			statusWriters = Writer.Load();
			return new CompletedAsync();
		}

		public IList<VssWriterStatusInfo> WriterStatus
		{
			get { return statusWriters.Select(w => new VssWriterStatusInfo(w)).ToList(); }
		}

		public void FreeWriterStatus() { statusWriters.Clear(); }

		public Guid StartSnapshotSet()
		{
			setStarted = true;
			prepared = false;
			return Guid.NewGuid();
		}

		public Guid AddToSnapshotSet(string volumeName, Guid providerId)
		{
			if (!setStarted)
				throw new InvalidOperationException("No snapshot set was started");
			// Only a drive root such as C:\ is accepted here, while VSS also takes volume GUID
			// paths and mount points.
			if (volumeName == null || !Regex.IsMatch(volumeName, @"^[A-Za-z]:\\$"))
				throw new ArgumentException(String.Format("The volume [{0}] is not known", volumeName));
			Guid snapshotId = Guid.NewGuid();
			snapshots.Add(snapshotId);
			return snapshotId;
		}

		public void AbortBackup() { setStarted = prepared = false; }

		/// <summary>
		/// Records nothing, so writers are never told which components are in the backup, unlike
		/// VSS.
		/// </summary>
		public void AddComponent(Guid instanceId, Guid writerId, VssComponentType componentType, string logicalPath, string componentName) { }

		/// <summary>
		/// Has no effect here. In VSS it sets the backup type and whether components are selected.
		/// </summary>
		public void SetBackupState(bool selectComponents, bool backupBootableSystemState, VssBackupType backupType, bool partialFileSupport) { }

		public IVssAsync PrepareForBackup()
		{
			if (!setStarted)
				throw new InvalidOperationException("No snapshot set was started");
			prepared = true;
			return new CompletedAsync();
		}

		public IVssAsync DoSnapshotSet()
		{
			if (!prepared)
				throw new InvalidOperationException("The backup was not prepared");
			foreach (Guid snapshotId in snapshots)
				devices[snapshotId] = @"\\?\GLOBALROOT\Device\HarddiskVolumeShadowCopy" + (++shadowCopyCount);
			return new CompletedAsync();
		}

		public VssSnapshotProperties GetSnapshotProperties(Guid snapshotId)
		{
			if (!devices.ContainsKey(snapshotId))
				throw new ArgumentException(String.Format("The snapshot [{0}] was not taken", snapshotId));
			return new VssSnapshotProperties(devices[snapshotId]);
		}

		/// <summary>
		/// Keeps no result here. In VSS the outcome reaches the writer at BackupComplete.
		/// </summary>
		public void SetBackupSucceeded(Guid instanceId, Guid writerId, VssComponentType componentType, string logicalPath, string componentName, bool succeeded) { }

		public IVssAsync BackupComplete()
		{
			if (!setStarted)
				throw new InvalidOperationException("No snapshot set was started");
			setStarted = prepared = false;
			return new CompletedAsync();
		}

		public void DeleteSnapshot(Guid snapshotId, bool forceDelete)
		{
			snapshots.Remove(snapshotId);
			devices.Remove(snapshotId);
		}

		/// <summary>
		/// Releases nothing here. The AlphaVSS object frees its underlying VSS COM interface on
		/// Dispose.
		/// </summary>
		public void Dispose() { }
	}
}
