/*
 * Takes a Volume Shadow Copy snapshot of one writer's files and copies them from the shadow
 * volumes into a destination folder tree. The expected call order is initialize, then
 * prepareVssWriter to collect components and file patterns, then createSnapshot, then
 * prepareBackupFileList filling the shared fileList queue while copyTo drains it on another
 * thread, and finally deleteSnapshot or Dispose. Volumes and components gathered from writer
 * metadata go into the snapshot set. The snapshot device paths kept in volumeMap turn each pattern
 * into a shadow path for enumeration, and each shadow file path back into a drive-letter path
 * under the destination. Mirroring methods walk a destination tree and delete entries whose source
 * no longer exists, while syncFileCopy decides per file whether to copy, raising events and
 * updating counters.
 */
using RalraLin.BackupAgent.vss.Events;
using RalraLin.BackupAgent.win32.kernel32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Alphaleonis.Win32.Vss;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace RalraLin.BackupAgent.vss
{
	/// <summary>
	/// Holds one backup session; initialize creates every collection and the VSS backup component,
	/// so no other member can run before it.
	/// </summary>
	public class VssAgent : IDisposable
	{
		/// <summary>
		/// Low-water mark of the queue: once the enumerator pauses, it resumes only after the
		/// copier has cut fileList to this count or fewer.
		/// </summary>
		private const int minFileLimit = 10000;
		/// <summary>
		/// High-water mark: when fileList reaches this count, the enumerator sleeps in
		/// waitForConsumption, which keeps the queue near this size while copying lags.
		/// </summary>
		private const int maxFileLimit = 50000;
		/// <summary>
		/// Components chosen for the backup; createSnapshot adds each one to the backup set, and
		/// deleteSnapshot reports success or failure for each.
		/// </summary>
		private List<ComponentInfo> componentInfoList;
		/// <summary>
		/// False selects plain copying with BackupComplete and writer metadata release. True
		/// selects the compare-and-copy path in syncFileCopy and skips both VSS calls. initialize
		/// resets it to false, so the FileBackup setter has to be used after initialize.
		/// </summary>
		private bool fileBackup;
		/// <summary>
		/// Work queue shared by the enumerating thread, which appends at the end under a lock, and
		/// copyTo, which removes from the front under the same lock. Entries carry the shadow-side
		/// folder, the name, the size and a directory flag.
		/// </summary>
		public List<VssFileInfo> fileList;
		/// <summary>
		/// Maps each destination directory to the shadow-side directory its files came from;
		/// copyTo_Old fills it and mirror reads it.
		/// </summary>
		private Hashtable mirrorMap;
		private List<string> toBeDeletedDirectories;
		private List<string> toBeDeletedFiles;
		/// <summary>
		/// Distinct source patterns of the form folder\filespec, such as "C:\Data\*.mdf", built by
		/// storePattern.
		/// </summary>
		private List<string> patternList;
		/// <summary>
		/// Set by deleteSnapshot so that Dispose does not release the snapshots a second time.
		/// </summary>
		private bool snapshotsDeleted;
		/// <summary>
		/// Sum of the file sizes queued by enumeration; reset at the start of each
		/// prepareBackupFileList.
		/// </summary>
		private long totalBackupSize;
		/// <summary>
		/// Distinct upper-case three-character volume roots such as "C:\"; createSnapshot adds each
		/// one to the snapshot set and uses it as the volumeMap key.
		/// </summary>
		private List<string> volumeList;
		/// <summary>
		/// Maps a volume root to a VolumeMap; after createSnapshot each entry holds the snapshot id
		/// and the shadow device path that replaces the root in file paths.
		/// </summary>
		private Hashtable volumeMap;
		private IVssBackupComponents vssBackup;
		/// <summary>
		/// Set once prepareBackupFileList has walked every pattern; being public, it lets another
		/// thread tell a drained queue from a finished enumeration.
		/// </summary>
		public bool iterationComplete;
		public bool iterationStarted;
		/// <summary>
		/// Number of leading characters translateToSrc strips from a destination path to reach the
		/// drive-letter folder; it must be set before iterateFilesMirroring runs.
		/// </summary>
		public int prefixLength;
		/// <summary>
		/// deletedCount counts destination files removed by iterateFilesMirroring. skippedCount
		/// counts failed or skipped items. newCount and changedCount count files copied to absent
		/// or differing destinations, and sameCount files left untouched; initialize resets them
		/// all.
		/// </summary>
		private long deletedCount;
		private long skippedCount;
		private long newCount;
		private long changedCount;
		/// <summary>
		/// Files queued by iterateFiles, plus searches that failed while a warning handler was
		/// attached.
		/// </summary>
		private long totalCount;
		private long sameCount;
		private long errorCount;
		public event VssComponentAddStatusHandler EventComponentAddStatus;
		public event VssSetComponentBackupStatusHandler EventComponentBackupStatus;
		public event VssComponentFileInfoHandler EventComponentFileFound;
		public event VssComponentFoundHandler EventComponentFound;
		/// <summary>
		/// Reports found entries, copy start, end and failure, no-op decisions and deletions, with
		/// name, folder, target folder and size.
		/// </summary>
		public event VssFileIOHandler EventFileIO;
		public event VssWarningHandler EventWarning;
		public event VssWriterFoundHandler EventWriterFound;

		/// <summary>
		/// Adds a component unless it is non-selectable and already covered, meaning its logical
		/// path begins with the logical path of a component added earlier; the event then names the
		/// covering component with false. Example: with "Databases" already added, a non-selectable
		/// "Databases\Logs" is dropped, while a selectable one is always added and reported with
		/// its own path and true. Coverage depends on arrival order, so a child seen before its
		/// parent is kept.
		/// </summary>
		private void addComponent(ComponentInfo info, bool selectable)
		{
			if (!selectable)
			{
				foreach (ComponentInfo componentInformation in this.componentInfoList)
				{
					if (info.LogicalPath.StartsWith(componentInformation.LogicalPath))
					{
						if (this.EventComponentAddStatus != null)
						{
							this.EventComponentAddStatus(this, new ComponentAddStatusArgs(info.ComponentName, componentInformation.ComponentName, false));
						}
						return;
					}
				}
			}
			if (this.EventComponentAddStatus != null)
			{
				this.EventComponentAddStatus(this, new ComponentAddStatusArgs(info.ComponentName, info.LogicalPath, true));
			}
			this.componentInfoList.Add(info);
		}

		/// <summary>
		/// Takes entries from the front of fileList and rebuilds each under destinationPath as the
		/// drive letter plus the path below the shadow root. It creates folders and copies files
		/// through syncFileCopy. The loop stops as soon as the count is zero, so a queue that runs
		/// empty before enumeration ends stops this call. Per-item failures are warned and counted,
		/// a failure reading the queue ends the loop, and anything thrown outside the loop is only
		/// logged.
		/// </summary>
		public void copyTo(string destinationPath)
		{
			try
			{
				// FileInfo turns the destination into a full path, so a relative destination is
				// resolved against the current directory before paths are joined.
				FileInfo fileInfo = new FileInfo(destinationPath);
				string fullName = fileInfo.FullName;
				string sourcePath = "";
				string targetPath = "";
				// The count is read outside the lock; only taking the head entry is guarded.
				while (this.fileList.Count > 0)
				{
					VssFileInfo item;
					try
					{
						// The listing thread adds to the queue meanwhile, so both sides lock it.
						lock (this.fileList)
						{
							item = this.fileList[0];
							this.fileList.RemoveAt(0);
						}
						// Null entries are skipped, so one empty slot does not stop the copy.
						if (item != null)
						{
							Console.WriteLine(string.Concat("Processing ", item.Name));
						}
						else
						{
							continue;
						}
					}
					catch (Exception exception)
					{
						BackupAgent.logEvent(EventLogEntryType.Error, string.Concat(new object[] { "jdoe..fileList.Count=", this.fileList, ",", exception.Message, "\n", exception.StackTrace, "\n", exception.Source }));
						break;
					}
					if (item == null)
					{
						break;
					}
					try
					{
						// Example: FilePath S\Data, where S is a volume's shadow path, and Name
						// a.txt give S\Data\a.txt; with destination D:\Backup and volume C:\, the
						// loop below makes D:\Backup\C\Data\a.txt.
						sourcePath = string.Concat(item.FilePath, "\\", item.Name);
						targetPath = fullName ?? "";
						// Ensures exactly one separator between the destination root and the
						// drive-letter part.
						if (targetPath[targetPath.Length - 1] != '\\')
						{
							targetPath = string.Concat(targetPath, "\\");
						}
						// Only the first volume whose shadow path prefixes the source is used; if
						// none matches, the target stays the bare destination folder.
						foreach (VolumeMap volume in this.volumeMap.Values)
						{
							if (!sourcePath.StartsWith(volume.ShadowPath))
							{
								continue;
							}
							string drivePath = sourcePath ?? "";
							// Replaces the shadow device prefix with the volume's drive letter
							// without its colon, so each source volume gets its own subfolder such
							// as "C".
							drivePath = drivePath.Replace(volume.ShadowPath, volume.Name.Substring(0, 1));
							targetPath = string.Concat(targetPath, drivePath);
							break;
						}
						// Creates every folder up to the last separator. An empty-directory entry
						// ends in a separator, so its own folder is created and no copy is tried.
						if (this.createDirectories(targetPath))
						{
							// iterateFiles queues directories only when they are empty, so
							// creating the folder is all they need.
							if (!item.isDirectory)
							{
								this.syncFileCopy(item, targetPath);
							}
							int separator = targetPath.LastIndexOf("\\");
							if (separator != -1)
							{
								targetPath = targetPath.Substring(0, separator);
							}
							separator = sourcePath.LastIndexOf("\\");
							if (separator != -1)
							{
								sourcePath = sourcePath.Substring(0, separator);
							}
						}
					}
					catch (Exception exception)
					{
						// A failure on one item is reported and counted, and the loop moves on to
						// the next entry.
						Console.WriteLine(string.Concat("jdoe=", exception.Message));
						Console.WriteLine(exception.Source);
						Console.WriteLine(exception.StackTrace);
						BackupAgent.logEvent(EventLogEntryType.Warning, string.Concat(new string[] { exception.Message, "\n", exception.StackTrace, "\n", exception.Source }));
						if (this.EventWarning != null)
						{
							this.EventWarning(this, string.Format("Copy {0} to {1} failed: {3}:{2}", new object[] { sourcePath, targetPath, exception.Message, exception.GetType().ToString() }), new object[0]);
						}
						this.skippedCount++;
					}
				}
			}
			catch (Exception exception)
			{
				// Reached only by failures outside the per-item handlers, such as an invalid
				// destination path; the rest of the queue is left as it is.
				Console.WriteLine(string.Concat("jdoe2=", exception.Message));
				Console.WriteLine(exception.StackTrace);
				BackupAgent.logEvent(EventLogEntryType.Error, string.Concat(new string[] { "jdoe2", exception.Message, "\n", exception.StackTrace, "\n", exception.Source }));
			}
		}

		/// <summary>
		/// Creates each folder level of destination in turn, skipping the first three characters (a
		/// root such as "D:\") and anything after the last separator. Example:
		/// "D:\Backup\C\Data\a.txt" creates "D:\Backup", "D:\Backup\C" and "D:\Backup\C\Data".
		/// Folders that already exist are accepted; any other failure raises a warning and returns
		/// false, so the caller skips the item.
		/// </summary>
		private bool createDirectories(string destination)
		{
			int separator;
			int start = 3;
			do
			{
				separator = destination.IndexOf('\\', start);
				if (separator == -1)
				{
					break;
				}
				string directory = Util.convertLongPath(destination.Substring(0, separator));
				// When the converted prefix has no separators except a leading pair, no creation
				// is tried for it.
				if (!directory.StartsWith("\\\\") || directory.LastIndexOf("\\") != 1)
				{
					if (!Kernel32.CreateDirectoryW(directory, IntPtr.Zero))
					{
						int lastWin32Error = Marshal.GetLastWin32Error();
						int hRForLastWin32Error = Marshal.GetHRForLastWin32Error();
						// Win32 error 183 is ERROR_ALREADY_EXISTS, the usual result for folders
						// made by earlier items.
						if (lastWin32Error != 183)
						{
							Exception exceptionForHR = Marshal.GetExceptionForHR(hRForLastWin32Error);
							if (this.EventWarning != null)
							{
								this.EventWarning(this, string.Format("Could not create directory [{0}]: {1}:{2}", directory, exceptionForHR.GetType().ToString(), exceptionForHR.Message), new object[0]);
							}
							return false;
						}
					}
				}
				// Stops when the separator is the last character, as it is for an empty-directory
				// entry.
				if (destination.Length <= separator + 1)
				{
					break;
				}
				// start jumps to the next separator, which the IndexOf at the top finds again at
				// the same index; -1 means there are no more levels.
				start = destination.IndexOf("\\", separator + 1);
			}
			while (start >= 0);
			return true;
		}

		/// <summary>
		/// Builds and takes the snapshot in this order: start a set, add each collected volume, add
		/// each chosen component, set the backup state, prepare, then snapshot. A step that fails
		/// after the set is started aborts the backup and throws a new exception naming the step
		/// and the original type and message. Afterwards every volumeMap entry holds the shadow
		/// device path that prepareBackupFileList and copyTo depend on.
		/// </summary>
		public void createSnapshot(VssBackupType backupType)
		{
			try
			{
				this.vssBackup.StartSnapshotSet();
			}
			catch (Exception exception)
			{
				throw new Exception(string.Format("Start snapshot failed[{1}:{0}]", exception.Message, exception.GetType().ToString()));
			}
			try
			{
				foreach (string volumeName in this.volumeList)
				{
					// Keyed by the upper-case root from volumeList; prepareBackupFileList looks
					// volumes up with the same three-character key.
					VolumeMap volumeMap = new VolumeMap()
					{
						Name = volumeName,
						SnapshotId = this.vssBackup.AddToSnapshotSet(volumeName, new Guid("{b5946137-7b9f-4925-af80-51abd60b20d5}"))
					};
					this.volumeMap[volumeName] = volumeMap;
				}
			}
			catch (Exception exception)
			{
				// AbortBackup ends the started set before the error propagates; the original
				// exception survives only as text.
				this.vssBackup.AbortBackup();
				throw new Exception(string.Format("Failed to add volume to snapshot [{1}:{0}]", exception.Message, exception.GetType().ToString()));
			}
			try
			{
				foreach (ComponentInfo componentInformation in this.componentInfoList)
				{
					this.vssBackup.AddComponent(componentInformation.InstanceId, componentInformation.WriterId, componentInformation.ComponentType, componentInformation.LogicalPath, componentInformation.ComponentName);
				}
			}
			catch (Exception exception)
			{
				this.vssBackup.AbortBackup();
				throw new Exception(string.Format("Add component failed [{1}:{0}]", exception.Message, exception.GetType().ToString()));
			}
			try
			{
				// The arguments turn on component selection and bootable system state, pass the
				// requested backup type and turn off partial file support.
				this.vssBackup.SetBackupState(true, true, backupType, false);
			}
			catch (Exception exception)
			{
				this.vssBackup.AbortBackup();
				throw new Exception(string.Format("Setting backup state failed [{1}:{0}]", exception.Message, exception.GetType().ToString()));
			}
			try
			{
				using (IVssAsync vssAsync = this.vssBackup.PrepareForBackup())
				{
                    vssAsync.Wait();
				}
			}
			catch (Exception exception)
			{
				this.vssBackup.AbortBackup();
				throw new Exception(string.Format("Preparing for backup failed [{1}:{0}]", exception.Message, exception.GetType().ToString()));
			}
			// Unlike the earlier steps, a failure here is not wrapped, and no abort is issued
			// before it propagates.
			using (IVssAsync vssAsync = this.vssBackup.DoSnapshotSet())
			{
                vssAsync.Wait();
			}
			// Each snapshot's device object path becomes the volume's ShadowPath, the prefix that
			// stands in for the drive root in every enumerated path.
			foreach (VolumeMap volume in this.volumeMap.Values)
			{
				VssSnapshotProperties snapshotProperty = this.vssBackup.GetSnapshotProperties(volume.SnapshotId);
				volume.ShadowPath = snapshotProperty.SnapshotDeviceObject;
			}
		}

		/// <summary>
		/// Deletes the folder with all its contents; any exception is written to the console and
		/// reported as false instead of being thrown.
		/// </summary>
		private bool deleteDirectory(string directoryPath)
		{
			directoryPath = Util.convertLongPath(directoryPath);
			Console.WriteLine("Deleting directory " + directoryPath);
			bool deleted = true;
			try
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(directoryPath);
				directoryInfo.Delete(true);
			}
			catch (Exception exception)
			{
				deleted = false;
				Console.WriteLine(exception.Message);
				Console.WriteLine(exception.StackTrace);
			}
			return deleted;
		}

		/// <summary>
		/// Reports each selected component to its writer as succeeded or failed, and raises the
		/// status event for each. BackupComplete is sent only in plain mode, then every snapshot is
		/// deleted with force. volumeMap is cleared afterwards, so later copyTo calls can no longer
		/// map shadow paths to drive letters.
		/// </summary>
		public void deleteSnapshot(bool successValue)
		{
			foreach (ComponentInfo componentInformation in this.componentInfoList)
			{
				this.vssBackup.SetBackupSucceeded(componentInformation.InstanceId, componentInformation.WriterId, componentInformation.ComponentType, componentInformation.LogicalPath, componentInformation.ComponentName, successValue);
				if (this.EventComponentBackupStatus == null)
				{
					continue;
				}
				this.EventComponentBackupStatus(this, new ComponentBackupStatusArgs(componentInformation.ComponentName, successValue));
			}
			if (!this.fileBackup)
			{
				using (IVssAsync vssAsync = this.vssBackup.BackupComplete())
				{
                    vssAsync.Wait();
				}
			}
			foreach (VolumeMap volume in this.volumeMap.Values)
			{
				this.vssBackup.DeleteSnapshot(volume.SnapshotId, true);
			}
			this.snapshotsDeleted = true;
			this.volumeMap.Clear();
		}

		/// <summary>
		/// Releases snapshots not yet deleted, reporting every component as failed; errors there
		/// are ignored so the backup component is still freed. Writer metadata is released only in
		/// plain mode, matching the BackupComplete in deleteSnapshot. vssBackup is set to null, so
		/// a repeated Dispose skips that part.
		/// </summary>
		public void Dispose()
		{
			try
			{
				if (!this.snapshotsDeleted)
				{
					this.deleteSnapshot(false);
				}
			}
			catch
			{
			}
			if (this.vssBackup != null)
			{
				if (!this.fileBackup)
				{
					this.vssBackup.FreeWriterMetadata();
				}
				this.vssBackup.Dispose();
				this.vssBackup = null;
			}
		}

		/// <summary>
		/// Gathers writer metadata, waiting for the asynchronous call, and lists the name and id of
		/// each writer that reported.
		/// </summary>
		public List<VssWriterInfo> getAvailableWriters()
		{
			List<VssWriterInfo> vssWriterInfos = new List<VssWriterInfo>();
			using (IVssAsync vssAsync = this.vssBackup.GatherWriterMetadata())
			{
                vssAsync.Wait();
			}
			foreach (IVssExamineWriterMetadata writerMetadata in this.vssBackup.WriterMetadata)
			{
				VssWriterInfo vssWriterInfo = new VssWriterInfo(writerMetadata.WriterName, writerMetadata.WriterId);
				vssWriterInfos.Add(vssWriterInfo);
			}
			return vssWriterInfos;
		}

		/// <summary>
		/// Turns every component of one writer into a ComponentInfo with its file, database and log
		/// counts and the writer's ids. Each file, database and log entry is reported and passed to
		/// storePattern before the component is offered to addComponent. Patterns are stored even
		/// for components that addComponent drops.
		/// </summary>
		private void getBackupComponents(IVssExamineWriterMetadata writerMetadata)
		{
			foreach (IVssWMComponent component in writerMetadata.Components)
			{
				ComponentInfo componentInfo = new ComponentInfo();
				componentInfo.FileCount = component.Files.Count;
				componentInfo.DatabaseCount = component.DatabaseFiles.Count;
				componentInfo.LogCount = component.DatabaseLogFiles.Count;
				componentInfo.ComponentName = component.ComponentName;
				componentInfo.ComponentType = component.Type;
				componentInfo.LogicalPath = component.LogicalPath;
				componentInfo.InstanceId = writerMetadata.InstanceId;
				componentInfo.WriterId = writerMetadata.WriterId;
				if (this.EventComponentFound != null)
				{
					this.EventComponentFound(this, new ComponentFoundArgs(componentInfo, component.Selectable));
				}
				foreach (VssWMFileDescription file in component.Files)
				{
					string path = file.Path;
					string fileSpecification = file.FileSpecification;
					if (this.EventComponentFileFound != null)
					{
						this.EventComponentFileFound(this, new ComponentFileInfoArgs(componentInfo.ComponentName, ComponentFileType.File, path, fileSpecification));
					}
					this.storePattern(path, fileSpecification);
				}
				foreach (VssWMFileDescription databaseFile in component.DatabaseFiles)
				{
					string path = databaseFile.Path;
					string fileSpecification = databaseFile.FileSpecification;
					if (this.EventComponentFileFound != null)
					{
						this.EventComponentFileFound(this, new ComponentFileInfoArgs(componentInfo.ComponentName, ComponentFileType.Database, path, fileSpecification));
					}
					this.storePattern(path, fileSpecification);
				}
				foreach (VssWMFileDescription databaseLogFile in component.DatabaseLogFiles)
				{
					string path = databaseLogFile.Path;
					string fileSpecification = databaseLogFile.FileSpecification;
					if (this.EventComponentFileFound != null)
					{
						this.EventComponentFileFound(this, new ComponentFileInfoArgs(componentInfo.ComponentName, ComponentFileType.DatabaseLog, path, fileSpecification));
					}
					this.storePattern(path, fileSpecification);
				}
				this.addComponent(componentInfo, component.Selectable);
			}
		}

		/// <summary>
		/// Creates every collection, resets the counters and the mode flag, loads the VSS
		/// implementation and sets up a backup component for backup. Calling it again replaces the
		/// previous lists and queue with new empty ones.
		/// </summary>
		public void initialize()
		{
			this.componentInfoList = new List<ComponentInfo>();
			this.patternList = new List<string>();
			this.volumeList = new List<string>();
			this.toBeDeletedFiles = new List<string>();
			this.toBeDeletedDirectories = new List<string>();
			this.volumeMap = new Hashtable();
			this.fileList = new List<VssFileInfo>();
			this.mirrorMap = new Hashtable();
			this.snapshotsDeleted = false;
			IVssImplementation implementation = VssUtils.LoadImplementation();
			this.fileBackup = false;
			this.vssBackup = implementation.CreateVssBackupComponents();
			this.deletedCount = 0;
			this.skippedCount = 0;
			this.newCount = 0;
			this.changedCount = 0;
			this.totalCount = 0;
			this.sameCount = 0;
			this.errorCount = 0;
			this.vssBackup.InitializeForBackup(null);
		}

		/// <summary>
		/// Enumerates the entries matching a pattern such as "S\Data\*.mdf" and queues each file
		/// and each empty folder in fileList. It recurses into every matched folder with "\*", so
		/// everything below a matched folder is taken regardless of the file spec. When the queue
		/// reaches maxFileLimit, it waits for copyTo to drain it.
		/// </summary>
		private void iterateFiles(string path)
		{
			WIN32_FIND_DATA findData;
			string folder = path;
			string name = "";
			string entryPath = "";
			// folder is the pattern's directory part, e.g. "S\Data" for "S\Data\*.mdf"; queued
			// entries record it as their FilePath.
			int separator = path.LastIndexOf("\\");
			if (separator != -1)
			{
				folder = path.Remove(separator);
			}
			path = Util.convertLongPath(path);
			IntPtr findHandle = Kernel32.FindFirstFileW(path, out findData);
			if (findHandle == Constants.INVALID_HANDLE_VALUE)
			{
				Exception exceptionForHR = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
				if (this.EventWarning != null)
				{
					this.EventWarning(this, string.Format("File iteration failed {0}: {2}:{1}", path, exceptionForHR.Message, exceptionForHR.GetType().ToString()), new object[0]);
					this.skippedCount++;
					this.totalCount++;
					return;
				}
			}
			else
			{
				do
				{
					// Folder searches return "." and ".."; a continue inside a do-while still runs
					// FindNextFileW, so the enumeration advances.
					if (findData.cFileName == ".")
					{
						continue;
					}
					if (findData.cFileName == "..")
					{
						continue;
					}
					entryPath = folder ?? "";
					name = findData.cFileName ?? "";
					if (entryPath[entryPath.Length - 1] != '\\')
					{
						entryPath = string.Concat(entryPath, "\\");
					}
					entryPath = string.Concat(entryPath, name);
					// 16 is FILE_ATTRIBUTE_DIRECTORY.
					if ((findData.dwFileAttributes & 16) == 16)
					{
						if (this.EventFileIO != null)
						{
							this.EventFileIO(this, new FileIOArgs(FileIOType.FoundFile, "", entryPath, null, 0));
						}
						// Only empty folders are queued, with a trailing separator in the name so
						// that copyTo creates the folder itself; non-empty folders show up through
						// their files.
						if (this.isEmptyDirectory(string.Concat(entryPath, "\\*")))
						{
							VssFileInfo vssFileInfo = new VssFileInfo(string.Concat(name, "\\"), folder, findData.ftCreationTime, Util.getFileSizeFromStructWIN32_FIND_DATA(findData), true);
							// Appends under the same lock copyTo uses when removing; the size
							// check right after it is not locked.
							lock (this.fileList) this.fileList.Add(vssFileInfo);
							if (this.fileList.Count >= maxFileLimit)
							{
								this.waitForConsumption();
							}
						}
						entryPath = string.Concat(entryPath, "\\*");
						this.iterateFiles(entryPath);
					}
					else
					{
						VssFileInfo vssFileInfo = new VssFileInfo(name, folder, findData.ftCreationTime, Util.getFileSizeFromStructWIN32_FIND_DATA(findData), false);
						lock (this.fileList) this.fileList.Add(vssFileInfo);
						this.totalCount++;
						if (this.fileList.Count >= maxFileLimit)
						{
							this.waitForConsumption();
						}
						// Running total reported by BackupFileSize.
						this.totalBackupSize = this.totalBackupSize + Util.getFileSizeFromStructWIN32_FIND_DATA(findData);
					}
				}
				while (Kernel32.FindNextFileW(findHandle, out findData));
				// Closes this level's search handle; each recursive call has already closed its
				// own.
				Kernel32.FindClose(findHandle);
			}
		}

		/// <summary>
		/// Treats a folder as empty when its "\*" search yields at most two entries, taken as "."
		/// and ".."; a third entry ends the search with false. A failed search raises a warning and
		/// leaves the result true, so such a folder is queued as empty.
		/// </summary>
		private bool isEmptyDirectory(string path)
		{
			bool empty = true;
			WIN32_FIND_DATA findData;
			int separator = path.LastIndexOf("\\");
			if (separator != -1)
			{
				path.Remove(separator);
			}
			path = Util.convertLongPath(path);
			IntPtr findHandle = Kernel32.FindFirstFileW(path, out findData);
			if (findHandle == Constants.INVALID_HANDLE_VALUE)
			{
				Exception exceptionForHR = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
				if (this.EventWarning != null)
				{
					this.EventWarning(this, string.Format("File iteration failed {0}: {2}:{1}", path, exceptionForHR.Message, exceptionForHR.GetType().ToString()), new object[0]);
				}
			}
			else
			{
				int entryCount = 0;
				do
				{
					entryCount++;
					if (entryCount < 3)
					{
						continue;
					}
					empty = false;
					break;
				}
				while (Kernel32.FindNextFileW(findHandle, out findData));
				Kernel32.FindClose(findHandle);
			}
			return empty;
		}

		/// <summary>
		/// Polls every two seconds until the queue is down to minFileLimit or below. It keeps
		/// waiting until a consumer drains the queue, so copyTo has to run on another thread during
		/// enumeration.
		/// </summary>
		private void waitForConsumption()
		{
			do
			{
				Thread.Sleep(2000);
			}
			while (this.fileList.Count > minFileLimit);
		}

		/// <summary>
		/// Turns a destination path back into its source path by dropping prefixLength characters
		/// and putting a colon after the first segment. Example: with prefixLength 10,
		/// "D:\Backup\C\Data\a.txt" becomes "C\Data\a.txt" and then "C:\Data\a.txt", while a bare
		/// "C" becomes "C:\".
		/// </summary>
		private string translateToSrc(string path)
		{
			string sourcePath = path.Substring(this.prefixLength);
			int separator = sourcePath.IndexOf("\\");
			if (separator != -1)
			{
				sourcePath = string.Concat(sourcePath.Substring(0, separator), ":", sourcePath.Substring(separator));
			}
			else
			{
				sourcePath = string.Concat(sourcePath, ":\\");
			}
			return sourcePath;
		}

		/// <summary>
		/// Walks a destination tree and deletes entries whose source, found through translateToSrc,
		/// no longer exists. Each source is opened with backup semantics: an opened file is left
		/// alone and an opened folder is descended into with "\*". Only error 2 triggers deletion,
		/// and other open errors skip the entry silently. Deleted files add to deletedCount, and
		/// failed file deletions add to skippedCount.
		/// </summary>
		public void iterateFilesMirroring(string path)
		{
			WIN32_FIND_DATA findData;
			string folder = path;
			string name = "";
			string entryPath = "";
			string sourcePath = "";
			int separator = path.LastIndexOf("\\");
			if (separator != -1)
			{
				folder = path.Remove(separator);
			}
			path = Util.convertLongPath(path);
			IntPtr findHandle = Kernel32.FindFirstFileW(path, out findData);
			if (findHandle == Constants.INVALID_HANDLE_VALUE)
			{
				Exception exceptionForHR = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
				if (this.EventWarning != null)
				{
					this.EventWarning(this, string.Format("File iteration failed {0}: {2}:{1}", path, exceptionForHR.Message, exceptionForHR.GetType().ToString()), new object[0]);
				}
				this.skippedCount++;
				return;
			}
			do
			{
				if (findData.cFileName == ".")
				{
					continue;
				}
				if (findData.cFileName == "..")
				{
					continue;
				}
				entryPath = folder ?? "";
				name = findData.cFileName ?? "";
				if (entryPath[entryPath.Length - 1] != '\\')
				{
					entryPath = string.Concat(entryPath, "\\");
				}
				entryPath = string.Concat(entryPath, name);
				sourcePath = this.translateToSrc(entryPath);
				// Opening the source only tests whether it exists; the handle is closed straight
				// away.
				if ((findData.dwFileAttributes & 16) != 16)
				{
					IntPtr sourceHandle = Kernel32.CreateFileW(sourcePath, EFileAccess.GenericAll, EFileShare.Read, IntPtr.Zero, ECreationDisposition.OpenExisting, EFileAttributes.BackupSemantics, IntPtr.Zero);
					if (!sourceHandle.Equals(Constants.INVALID_HANDLE_VALUE))
					{
						Kernel32.CloseHandle(sourceHandle);
					}
					else
					{
						int lastWin32Error = Marshal.GetLastWin32Error();
						Marshal.GetHRForLastWin32Error();
						// Win32 error 2 is ERROR_FILE_NOT_FOUND; any other error, such as access
						// denied, leaves the destination entry in place.
						if (lastWin32Error != 2)
						{
							continue;
						}
						if (this.EventFileIO != null)
						{
							this.EventFileIO(this, new FileIOArgs(FileIOType.DeletingFile, findData.cFileName, folder, "", 0));
						}
						try
						{
							if (!Kernel32.DeleteFileW(entryPath))
							{
								Exception exception = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
								if (this.EventWarning != null)
								{
									this.EventWarning(this, string.Format("Delete file [{0}\\{1}] failed: {2}:{3}", new object[] { folder, findData.cFileName, exception.GetType().ToString(), exception.Message }), new object[0]);
								}
								this.skippedCount++;
							}
							else
							{
								this.deletedCount++;
							}
						}
						catch (Exception exception)
						{
							if (this.EventWarning != null)
							{
								this.EventWarning(this, string.Format("Delete file [{0}\\{1}] failed: {2}:{3}", new object[] { folder, findData.cFileName, exception.GetType().ToString(), exception.Message }), new object[0]);
							}
							this.skippedCount++;
						}
					}
				}
				else
				{
					// A folder whose source exists is checked recursively; one whose source is
					// missing is removed with all its contents through deleteDirectory.
					IntPtr sourceHandle = Kernel32.CreateFileW(sourcePath, EFileAccess.GenericAll, EFileShare.Read, IntPtr.Zero, ECreationDisposition.OpenExisting, EFileAttributes.BackupSemantics, IntPtr.Zero);
					if (!sourceHandle.Equals(Constants.INVALID_HANDLE_VALUE))
					{
						Kernel32.CloseHandle(sourceHandle);
						entryPath = string.Concat(entryPath, "\\*");
						this.iterateFilesMirroring(entryPath);
					}
					else
					{
						int lastWin32Error = Marshal.GetLastWin32Error();
						Marshal.GetHRForLastWin32Error();
						if (lastWin32Error != 2)
						{
							continue;
						}
						if ((findData.dwFileAttributes & 16) != 16)
						{
							continue;
						}
						if (this.EventFileIO != null)
						{
							this.EventFileIO(this, new FileIOArgs(FileIOType.DeletingDirectory, findData.cFileName, folder, "", 0));
						}
						try
						{
							// The folder branch changes no counter; only a warning reports a
							// failed removal.
							string directoryPath = Util.convertLongPath(string.Format("{0}\\{1}", folder, findData.cFileName));
							if (!this.deleteDirectory(directoryPath) && this.EventWarning != null)
							{
								this.EventWarning(this, string.Format("Delete directory [{0}\\{1}] failed.", folder, findData.cFileName), new object[0]);
							}
						}
						catch (Exception exception)
						{
							if (this.EventWarning != null)
							{
								this.EventWarning(this, string.Format("Delete directory [{0}\\{1}] failed: {2}:{3}", new object[] { folder, findData.cFileName, exception.GetType().ToString(), exception.Message }), new object[0]);
							}
						}
					}
				}
			}
			while (Kernel32.FindNextFileW(findHandle, out findData));
			Kernel32.FindClose(findHandle);
		}

		/// <summary>
		/// Checks each destination folder recorded in mirrorMap against its source folder, one
		/// level deep, and deletes destination files and folders whose source counterpart is not
		/// found (error 2). Other open failures raise a "Mirroring" warning. Folders are removed
		/// with their contents, and no counters change here.
		/// </summary>
		public void mirror()
		{
			WIN32_FIND_DATA findData;
			foreach (string key in this.mirrorMap.Keys)
			{
				string str = Util.convertLongPath(string.Format("{0}\\*", key));
				string item = (string)this.mirrorMap[key];
				IntPtr intPtr = Kernel32.FindFirstFileW(str, out findData);
				if (intPtr.Equals(Constants.INVALID_HANDLE_VALUE))
				{
					Exception exceptionForHR = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
					if (this.EventWarning != null)
					{
						this.EventWarning(this, string.Format("Find file failed [{0}]: {1}:{2}", str, exceptionForHR.GetType().ToString(), exceptionForHR.Message), new object[0]);
					}
				}
				else
				{
					do
					{
						if (findData.cFileName.Equals("."))
						{
							continue;
						}
						if (findData.cFileName.Equals(".."))
						{
							continue;
						}
						string str1 = string.Format("{0}\\{1}", item, findData.cFileName);
						string str2 = Util.convertLongPath(string.Format("{0}\\{1}", key, findData.cFileName));
						// The source check opens the shadow-side path with backup semantics and
						// closes it at once; it tests only whether the path exists.
						IntPtr intPtr1 = Kernel32.CreateFileW(str1, EFileAccess.GenericAll, EFileShare.Read, IntPtr.Zero, ECreationDisposition.OpenExisting, EFileAttributes.BackupSemantics, IntPtr.Zero);
						if (!intPtr1.Equals(Constants.INVALID_HANDLE_VALUE))
						{
							Kernel32.CloseHandle(intPtr1);
						}
						else
						{
							int lastWin32Error = Marshal.GetLastWin32Error();
							int hRForLastWin32Error = Marshal.GetHRForLastWin32Error();
							if (lastWin32Error != 2)
							{
								Exception exceptionForHR1 = Marshal.GetExceptionForHR(hRForLastWin32Error);
								if (this.EventWarning != null)
								{
									this.EventWarning(this, string.Format("Mirroring [{0}] failed: {1}:{2}", str1, exceptionForHR1.GetType().ToString(), exceptionForHR1.Message), new object[0]);
								}
							}
							else if ((findData.dwFileAttributes & 16) == 16)
							{
								if (this.EventFileIO != null)
								{
									this.EventFileIO(this, new FileIOArgs(FileIOType.DeletingDirectory, findData.cFileName, key, "", 0));
								}
								try
								{
									if (!this.deleteDirectory(str2) && this.EventWarning != null)
									{
										this.EventWarning(this, string.Format("Delete directory [{0}\\{1}] failed.", key, findData.cFileName), new object[0]);
									}
								}
								catch (Exception exception)
								{
									if (this.EventWarning != null)
									{
										this.EventWarning(this, string.Format("Delete directory [{0}\\{1}] failed: {2}:{3}", new object[] { key, findData.cFileName, exception.GetType().ToString(), exception.Message }), new object[0]);
									}
								}
							}
							else
							{
								if (this.EventFileIO != null)
								{
									this.EventFileIO(this, new FileIOArgs(FileIOType.DeletingFile, findData.cFileName, key, "", 0));
								}
								try
								{
									if (!Kernel32.DeleteFileW(str2))
									{
										Exception exception2 = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
										if (this.EventWarning != null)
										{
											this.EventWarning(this, string.Format("Delete file [{0}\\{1}] failed: {2}:{3}", new object[] { key, findData.cFileName, exception2.GetType().ToString(), exception2.Message }), new object[0]);
										}
									}
								}
								catch (Exception exception3)
								{
									if (this.EventWarning != null)
									{
										this.EventWarning(this, string.Format("Delete file [{0}\\{1}] failed: {2}:{3}", new object[] { key, findData.cFileName, exception3.GetType().ToString(), exception3.Message }), new object[0]);
									}
								}
							}
						}
					}
					while (Kernel32.FindNextFileW(intPtr, out findData));
					Kernel32.FindClose(intPtr);
				}
			}
		}

		/// <summary>
		/// Performs the same one-level check as mirror for a single pair: entries of dest missing
		/// from src are deleted, with folders removed entirely through deleteDirectory. A failed
		/// search of dest raises a warning and returns.
		/// </summary>
		public void performMirror(string dest, string src)
		{
			WIN32_FIND_DATA findData;
			string str = Util.convertLongPath(string.Format("{0}\\*", dest));
			IntPtr intPtr = Kernel32.FindFirstFileW(str, out findData);
			if (intPtr.Equals(Constants.INVALID_HANDLE_VALUE))
			{
				Exception exceptionForHR = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
				if (this.EventWarning != null)
				{
					this.EventWarning(this, string.Format("Find file failed [{0}]: {1}:{2}", str, exceptionForHR.GetType().ToString(), exceptionForHR.Message), new object[0]);
				}
				return;
			}
			do
			{
				if (findData.cFileName.Equals("."))
				{
					continue;
				}
				if (findData.cFileName.Equals(".."))
				{
					continue;
				}
				string str1 = string.Format("{0}\\{1}", src, findData.cFileName);
				string str2 = Util.convertLongPath(string.Format("{0}\\{1}", dest, findData.cFileName));
				IntPtr intPtr1 = Kernel32.CreateFileW(str1, EFileAccess.GenericAll, EFileShare.Read, IntPtr.Zero, ECreationDisposition.OpenExisting, EFileAttributes.BackupSemantics, IntPtr.Zero);
				if (!intPtr1.Equals(Constants.INVALID_HANDLE_VALUE))
				{
					Kernel32.CloseHandle(intPtr1);
				}
				else
				{
					int lastWin32Error = Marshal.GetLastWin32Error();
					int hRForLastWin32Error = Marshal.GetHRForLastWin32Error();
					if (lastWin32Error != 2)
					{
						Exception exceptionForHR1 = Marshal.GetExceptionForHR(hRForLastWin32Error);
						if (this.EventWarning != null)
						{
							this.EventWarning(this, string.Format("Mirroring [{0}] failed: {1}:{2}", str1, exceptionForHR1.GetType().ToString(), exceptionForHR1.Message), new object[0]);
						}
					}
					else if ((findData.dwFileAttributes & 16) == 16)
					{
						if (this.EventFileIO != null)
						{
							this.EventFileIO(this, new FileIOArgs(FileIOType.DeletingDirectory, findData.cFileName, dest, "", 0));
						}
						try
						{
							if (!this.deleteDirectory(str2) && this.EventWarning != null)
							{
								this.EventWarning(this, string.Format("Delete directory [{0}\\{1}] failed.", dest, findData.cFileName), new object[0]);
							}
						}
						catch (Exception exception)
						{
							if (this.EventWarning != null)
							{
								this.EventWarning(this, string.Format("Delete directory [{0}\\{1}] failed: {2}:{3}", new object[] { dest, findData.cFileName, exception.GetType().ToString(), exception.Message }), new object[0]);
							}
						}
					}
					else
					{
						if (this.EventFileIO != null)
						{
							this.EventFileIO(this, new FileIOArgs(FileIOType.DeletingFile, findData.cFileName, dest, "", 0));
						}
						try
						{
							if (!Kernel32.DeleteFileW(str2))
							{
								Exception exception2 = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
								if (this.EventWarning != null)
								{
									this.EventWarning(this, string.Format("Delete file [{0}\\{1}] failed: {2}:{3}", new object[] { dest, findData.cFileName, exception2.GetType().ToString(), exception2.Message }), new object[0]);
								}
							}
						}
						catch (Exception exception3)
						{
							if (this.EventWarning != null)
							{
								this.EventWarning(this, string.Format("Delete file [{0}\\{1}] failed: {2}:{3}", new object[] { dest, findData.cFileName, exception3.GetType().ToString(), exception3.Message }), new object[0]);
							}
						}
					}
				}
			}
			while (Kernel32.FindNextFileW(intPtr, out findData));
			Kernel32.FindClose(intPtr);
		}

		/// <summary>
		/// Walks each stored pattern inside its volume's shadow copy, filling fileList for copyTo;
		/// it must follow createSnapshot so that the shadow paths exist. Example: "C:\Data\*.mdf"
		/// uses the key "C:\" and becomes ShadowPath + "\Data\*.mdf". A pattern whose volume was
		/// not snapshotted only raises a warning.
		/// </summary>
		public void prepareBackupFileList()
		{
			this.iterationStarted = true;
			this.totalBackupSize = 0;
			Console.WriteLine("starting backup at " + DateTime.Now.ToString());
			foreach (string pattern in this.patternList)
			{
				// The key has to match the upper-case root stored by storePattern and used by
				// createSnapshot.
				string volumeName = pattern.Substring(0, 3).ToUpper();
				VolumeMap volume = (VolumeMap)this.volumeMap[volumeName];
				if (volume != null)
				{
					string shadowPath = volume.ShadowPath + pattern.Substring(2);
					this.iterateFiles(shadowPath);
				}
				else if (this.EventWarning == null)
				{
					continue;
				}
				else
				{
					this.EventWarning(this, string.Format("Volume [{0}] was not found", volumeName), new object[0]);
				}
			}
			this.iterationComplete = true;
		}

		/// <summary>
		/// Gathers writer metadata and takes the first writer whose id matches, registering its
		/// components and file patterns. An empty id or a writer that is not found throws. The
		/// metadata is gathered before the empty-id check, so that call is made even for an empty
		/// id.
		/// </summary>
		public void prepareVssWriter(Guid writerId)
		{
			bool found = false;
			using (IVssAsync vssAsync = this.vssBackup.GatherWriterMetadata())
			{
                vssAsync.Wait();
			}
			if (writerId.Equals(Guid.Empty))
			{
				throw new Exception("Vss writer class Id was not specified");
			}
			foreach (IVssExamineWriterMetadata writerMetadata in this.vssBackup.WriterMetadata)
			{
				if (!writerId.Equals(writerMetadata.WriterId))
				{
					continue;
				}
				if (this.EventWriterFound != null)
				{
					this.EventWriterFound(this, new WriterFoundArgs(writerMetadata.WriterName, writerMetadata.WriterId));
				}
				this.getBackupComponents(writerMetadata);
				found = true;
				break;
			}
			if (!found)
			{
				throw new Exception(string.Format("The writer [{0}] was not found", writerId.ToString()));
			}
		}

		/// <summary>
		/// Gathers metadata and then status, and returns the first status entry whose class id
		/// matches, or null if none does. The gathered status is freed before returning, and an
		/// empty id throws before anything is gathered.
		/// </summary>
		public VssWriterStatus queryWriterStatus(Guid writerId)
		{
			if (writerId.Equals(Guid.Empty))
			{
				throw new Exception("Query status failed: Writer GUID not provided");
			}
			VssWriterStatus status = null;
			using (IVssAsync vssAsync = this.vssBackup.GatherWriterMetadata())
			{
                vssAsync.Wait();
			}
			using (IVssAsync vssAsync = this.vssBackup.GatherWriterStatus())
			{
                vssAsync.Wait();
			}
			foreach (VssWriterStatusInfo writerStatus in this.vssBackup.WriterStatus)
			{
				if (!writerId.Equals(writerStatus.ClassId))
				{
					continue;
				}
				status = new VssWriterStatus(writerStatus.Name, writerStatus.ClassId, writerStatus.InstanceId, writerStatus.State, writerStatus.Failure);
				break;
			}
			this.vssBackup.FreeWriterStatus();
			return status;
		}

		/// <summary>
		/// Normalizes a writer path and records path\filespec and the volume root, each only once.
		/// A trailing separator is dropped when the path is longer than three characters, so
		/// "C:\Data\" becomes "C:\Data" while "C:\" is kept. Doubled separators past index 2 are
		/// collapsed, turning "C:\Data\\Logs" into "C:\Data\Logs".
		/// </summary>
		public void storePattern(string path, string filename)
		{
			int index = 0;
			if (path.Length > 3)
			{
				index = path.LastIndexOf('\\');
				if (index > 2 && index == path.Length - 1)
				{
					path = path.Remove(index, 1);
				}
			}
			for (index = path.IndexOf("\\\\"); index > 2 && index != -1; index = path.IndexOf("\\\\"))
			{
				path = path.Remove(index, 1);
			}
			string pattern = string.Concat(path, "\\", filename);
			if (!this.patternList.Contains(pattern))
			{
				this.patternList.Add(pattern);
			}
			// The root is the first three characters in upper case, so "c:\Data" gives "C:\"; a
			// path shorter than three characters throws here.
			string volumeName = path.Substring(0, 3).ToUpper();
			if (!this.volumeList.Contains(volumeName))
			{
				this.volumeList.Add(volumeName);
			}
		}

		/// <summary>
		/// Copies one queued file to destinationPath. In plain mode it always copies, overwriting,
		/// and stamps the copy's last-write time with the current time. In file-backup mode it
		/// opens both sides: a missing destination is copied and counted new. Otherwise, equal
		/// last-write times to the second with equal sizes count as same and skip the copy, and
		/// anything else is copied over and counted changed.
		/// </summary>
		private void syncFileCopy(VssFileInfo sourceFileInfo, string destinationPath)
		{
			string sourcePath = string.Format("{0}\\{1}", sourceFileInfo.FilePath, sourceFileInfo.Name);
			destinationPath = Util.convertLongPath(destinationPath);
			string destinationFolder = destinationPath;
			int separator = destinationPath.LastIndexOf("\\");
			if (separator != -1)
			{
				// destinationFolder appears only in events and in one warning text.
				destinationFolder = destinationFolder.Substring(0, separator);
			}
			if (!this.fileBackup)
			{
				if (this.EventFileIO != null)
				{
					this.EventFileIO(this, new FileIOArgs(FileIOType.CopyFileStarted, sourceFileInfo.Name, sourceFileInfo.FilePath, destinationFolder, sourceFileInfo.Size));
				}
				// The false argument lets CopyFileW overwrite an existing destination.
				if (!Kernel32.CopyFileW(sourcePath, destinationPath, false))
				{
					if (this.EventFileIO != null)
					{
						this.EventFileIO(this, new FileIOArgs(FileIOType.CopyFileFailed, sourceFileInfo.Name, sourceFileInfo.FilePath, destinationFolder, sourceFileInfo.Size));
					}
					Exception exception = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
					if (this.EventWarning != null)
					{
						this.EventWarning(this, string.Format("[1]File copy failed from {0} to {1}: {3}:{2}", new object[] { sourcePath, destinationPath, exception.Message, exception.GetType().ToString() }), new object[0]);
						return;
					}
				}
				else
				{
					if (this.EventFileIO != null)
					{
						this.EventFileIO(this, new FileIOArgs(FileIOType.CopyFileEnded, sourceFileInfo.Name, sourceFileInfo.FilePath, destinationFolder, sourceFileInfo.Size));
					}
					this.touchFile(destinationPath);
					return;
				}
			}
			else
			{
				// Opened only to read its file times, for reading and with backup semantics.
				IntPtr sourceHandle = Kernel32.CreateFileW(sourcePath, EFileAccess.GenericRead, EFileShare.Read, IntPtr.Zero, ECreationDisposition.OpenExisting, EFileAttributes.BackupSemantics, IntPtr.Zero);
				if (sourceHandle == Constants.INVALID_HANDLE_VALUE)
				{
					Exception exception = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
					if (this.EventWarning != null)
					{
						this.EventWarning(this, string.Format("[2.0]File copy failed from {0} to {1}: {3}:{2}", new object[] { sourcePath, destinationPath, exception.Message, exception.GetType().ToString() }), new object[0]);
						this.skippedCount++;
						return;
					}
				}
				else
				{
					// Opened only to learn whether the destination exists and to read its time and
					// size; error 2 means it is absent.
					IntPtr destinationHandle = Kernel32.CreateFileW(destinationPath, EFileAccess.GenericRead, EFileShare.Read, IntPtr.Zero, ECreationDisposition.OpenExisting, (EFileAttributes)0, IntPtr.Zero);
					if (destinationHandle == Constants.INVALID_HANDLE_VALUE)
					{
						int lastWin32Error = Marshal.GetLastWin32Error();
						int hRForLastWin32Error = Marshal.GetHRForLastWin32Error();
						// Every path below this point finishes without the source handle, so it is
						// released here.
						Kernel32.CloseHandle(sourceHandle);
						if (lastWin32Error != 2)
						{
							Exception exception = Marshal.GetExceptionForHR(hRForLastWin32Error);
							if (this.EventWarning != null)
							{
								this.EventWarning(this, string.Format("[2.2]File copy failed from {0} to {1}: {3}:{2}", new object[] { sourcePath, destinationPath, exception.Message, exception.GetType().ToString() }), new object[0]);
							}
							this.skippedCount++;
							return;
						}
						else
						{
							if (this.EventFileIO != null)
							{
								this.EventFileIO(this, new FileIOArgs(FileIOType.CopyFileStarted, sourceFileInfo.Name, sourceFileInfo.FilePath, destinationFolder, sourceFileInfo.Size));
							}
							if (!Kernel32.CopyFileW(sourcePath, destinationPath, false))
							{
								Exception exception = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
								if (this.EventFileIO != null)
								{
									this.EventFileIO(this, new FileIOArgs(FileIOType.CopyFileFailed, sourceFileInfo.Name, sourceFileInfo.FilePath, destinationFolder, sourceFileInfo.Size));
								}
								if (this.EventWarning != null)
								{
									this.EventWarning(this, string.Format("[2.1]File copy failed from {0} to {1}: {3}:{2}", new object[] { sourcePath, destinationPath, exception.Message, exception.GetType().ToString() }), new object[0]);
								}
								this.skippedCount++;
								return;
							}
							else
							{
								if (this.EventFileIO != null)
								{
									this.EventFileIO(this, new FileIOArgs(FileIOType.CopyFileEnded, sourceFileInfo.Name, sourceFileInfo.FilePath, destinationFolder, sourceFileInfo.Size));
								}
								// A destination created by this copy counts as new.
								this.newCount++;
							}
						}
					}
					else
					{
						FILETIME creationTime;
						FILETIME lastAccessTime;
						FILETIME sourceWriteTime;
						if (!Kernel32.GetFileTime(sourceHandle, out creationTime, out lastAccessTime, out sourceWriteTime))
						{
							Kernel32.CloseHandle(sourceHandle);
							Kernel32.CloseHandle(destinationHandle);
							Exception exception = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
							if (this.EventWarning != null)
							{
								this.EventWarning(this, string.Format("[4.0]File copy failed from {0} to {1}: {3}:{2}", new object[] { sourcePath, destinationPath, exception.Message, exception.GetType().ToString() }), new object[0]);
							}
							this.skippedCount++;
							return;
						}
						else
						{
							FILETIME destinationWriteTime;
							if (!Kernel32.GetFileTime(destinationHandle, out creationTime, out lastAccessTime, out destinationWriteTime))
							{
								Kernel32.CloseHandle(sourceHandle);
								Kernel32.CloseHandle(destinationHandle);
								Exception exception = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
								if (this.EventWarning != null)
								{
									this.EventWarning(this, string.Format("[4.1]File copy failed from {0} to {1}: {3}:{2}", new object[] { sourcePath, destinationPath, exception.Message, exception.GetType().ToString() }), new object[0]);
								}
								this.skippedCount++;
								return;
							}
							else
							{
								Kernel32.FileTimeToSystemTime(ref sourceWriteTime, out var sourceTime);
								Kernel32.FileTimeToSystemTime(ref destinationWriteTime, out var destinationTime);
								// GetFileTime fills creation, last access and last write, so
								// sourceWriteTime and destinationWriteTime hold the last-write
								// times of the source and the destination. When the destination
								// time carries no milliseconds, the source milliseconds are
								// cleared to match. The two times are then compared on the same
								// footing.
								if (destinationTime.Milliseconds == 0)
								{
									sourceTime.Milliseconds = 0;
									Kernel32.SystemTimeToFileTime(ref sourceTime, out sourceWriteTime);
								}
								// Example: a source at 10:15:30.250 and a destination at
								// 10:15:30.000 with equal sizes count as the same file and are not
								// copied; a different second or a size difference falls through to
								// the copy.
								if (this.isSame(sourceTime, destinationTime))
								{
									long size = sourceFileInfo.Size;
									// Compares the destination's current size with the size
									// recorded when the file was enumerated.
									if (!Kernel32.GetFileSizeEx(destinationHandle, out var fileSize))
									{
										this.skippedCount++;
										Exception exception = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
										if (this.EventWarning != null)
										{
											this.EventWarning(this, string.Format("[5]File copy failed from {0} to {1}: {3}:{2}", new object[] { sourcePath, destinationPath, exception.Message, exception.GetType().ToString() }), new object[0]);
										}
										Kernel32.CloseHandle(sourceHandle);
										Kernel32.CloseHandle(destinationHandle);
										return;
									}
									else if (size == fileSize)
									{
										this.sameCount++;
										Kernel32.CloseHandle(sourceHandle);
										Kernel32.CloseHandle(destinationHandle);
										if (this.EventFileIO != null)
										{
											this.EventFileIO(this, new FileIOArgs(FileIOType.NoOperation, sourceFileInfo.Name, sourceFileInfo.FilePath, destinationFolder, sourceFileInfo.Size));
										}
										return;
									}
								}
								// Both handles are closed before CopyFileW replaces the
								// destination.
								Kernel32.CloseHandle(sourceHandle);
								Kernel32.CloseHandle(destinationHandle);
								if (this.EventFileIO != null)
								{
									this.EventFileIO(this, new FileIOArgs(FileIOType.CopyFileStarted, sourceFileInfo.Name, sourceFileInfo.FilePath, destinationFolder, sourceFileInfo.Size));
								}
								if (!Kernel32.CopyFileW(sourcePath, destinationPath, false))
								{
									if (this.EventFileIO != null)
									{
										this.EventFileIO(this, new FileIOArgs(FileIOType.CopyFileFailed, sourceFileInfo.Name, sourceFileInfo.FilePath, destinationFolder, sourceFileInfo.Size));
									}
									Exception exception = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
									if (this.EventWarning != null)
									{
										this.EventWarning(this, string.Format("[6]File copy failed from {0} to {1}: {3}:{2}", new object[] { sourcePath, destinationFolder, exception.Message, exception.GetType().ToString() }), new object[0]);
									}
									this.skippedCount++;
									return;
								}
								else
								{
									if (this.EventFileIO != null)
									{
										this.EventFileIO(this, new FileIOArgs(FileIOType.CopyFileEnded, sourceFileInfo.Name, sourceFileInfo.FilePath, destinationFolder, sourceFileInfo.Size));
									}
									// An overwritten destination counts as changed.
									this.changedCount++;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets the file's last-write time to the local current time; plain mode calls it after
		/// each successful copy.
		/// </summary>
		private bool touchFile(string destinationPath)
		{
			destinationPath = Util.convertLongPath(destinationPath);
			FileInfo fileInfo = new FileInfo(destinationPath);
			fileInfo.LastWriteTime = DateTime.Now;
			return true;
		}

		/// <summary>
		/// True when the two times match from the year down to the second; milliseconds and the day
		/// of the week are ignored.
		/// </summary>
		private bool isSame(SYSTEMTIME systemtime, SYSTEMTIME systemtime2)
		{
			if (systemtime.Year == systemtime2.Year && systemtime.Month == systemtime2.Month && systemtime.Day == systemtime2.Day && systemtime.Hour == systemtime2.Hour && systemtime.Minute == systemtime2.Minute && systemtime.Second == systemtime2.Second)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Copies every queued entry without removing it and records each target folder with its
		/// source folder in mirrorMap for mirror. Errors on an entry become warnings and the loop
		/// continues.
		/// </summary>
		public void copyTo_Old(string destinationPath)
		{
			FileInfo fileInfo = new FileInfo(destinationPath);
			string fullName = fileInfo.FullName;
			string str = "";
			string str1 = "";
			bool flag = false;
			string str2 = "";
			foreach (VssFileInfo item in this.fileList)
			{
				try
				{
					str = string.Concat(item.FilePath, "\\", item.Name);
					str1 = fullName ?? "";
					if (str1[str1.Length - 1] != '\\')
					{
						str1 = string.Concat(str1, "\\");
					}
					foreach (VolumeMap volume in this.volumeMap.Values)
					{
						if (!str.StartsWith(volume.ShadowPath))
						{
							continue;
						}
						string str3 = str ?? "";
						str3 = str3.Replace(volume.ShadowPath, volume.Name.Substring(0, 1));
						str1 = string.Concat(str1, str3);
						break;
					}
					if (this.createDirectories(str1))
					{
						this.syncFileCopy(item, str1);
						int num1 = str1.LastIndexOf("\\");
						if (num1 != -1)
						{
							str1 = str1.Substring(0, num1);
						}
						num1 = str.LastIndexOf("\\");
						if (num1 != -1)
						{
							str = str.Substring(0, num1);
						}
						// The key is the target folder and the value the shadow-side folder that
						// mirror checks against.
						this.mirrorMap[str1] = str;
					}
				}
				catch (Exception exception)
				{
					if (this.EventWarning != null)
					{
						this.EventWarning(this, string.Format("Copy {0} to {1} failed: {3}:{2}", new object[] { str, str1, exception.Message, exception.GetType().ToString() }), new object[0]);
					}
				}
			}
			if (flag)
			{
				throw new Exception(str2);
			}
		}

		/// <summary>
		/// Recursive enumeration that queues only files, skips entries the list already contains
		/// and raises a FoundFile event with each file's size. It neither locks nor throttles the
		/// queue.
		/// </summary>
		private void iterateFiles_Old(string path)
		{
			WIN32_FIND_DATA findData;
			string str = path;
			int num = path.LastIndexOf("\\");
			if (num != -1)
			{
				str = path.Remove(num);
			}
			path = Util.convertLongPath(path);
			IntPtr intPtr = Kernel32.FindFirstFileW(path, out findData);
			if (intPtr == Constants.INVALID_HANDLE_VALUE)
			{
				Exception exceptionForHR = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
				if (this.EventWarning != null)
				{
					this.EventWarning(this, string.Format("File iteration failed {0}: {2}:{1}", path, exceptionForHR.Message, exceptionForHR.GetType().ToString()), new object[0]);
				}
			}
			else
			{
				do
				{
					if (findData.cFileName == ".")
					{
						continue;
					}
					if (findData.cFileName == "..")
					{
						continue;
					}
					string str1 = str ?? "";
					string str2 = findData.cFileName ?? "";
					if (str1[str1.Length - 1] != '\\')
					{
						str1 = string.Concat(str1, "\\");
					}
					str1 = string.Concat(str1, str2);
					if ((findData.dwFileAttributes & 16) == 16)
					{
						str1 = string.Concat(str1, "\\*");
						this.iterateFiles_Old(str1);
					}
					else
					{
						VssFileInfo vssFileInfo = new VssFileInfo(str2, str, findData.ftCreationTime, Util.getFileSizeFromStructWIN32_FIND_DATA(findData), false);
						if (!this.fileList.Contains(vssFileInfo))
						{
							this.fileList.Add(vssFileInfo);
							this.totalBackupSize = this.totalBackupSize + vssFileInfo.Size;
							if (this.EventFileIO != null)
							{
								this.EventFileIO(this, new FileIOArgs(FileIOType.FoundFile, vssFileInfo.Name, vssFileInfo.FilePath, null, vssFileInfo.Size));
							}
						}
					}
				}
				while (Kernel32.FindNextFileW(intPtr, out findData));
				Kernel32.FindClose(intPtr);
			}
		}

		/// <summary>
		/// Same pattern walk as prepareBackupFileList, but through iterateFiles_Old and without
		/// setting the iteration flags.
		/// </summary>
		public void prepareBackupFileList_Old()
		{
			this.totalBackupSize = 0;
			foreach (string str in this.patternList)
			{
				string upper = str.Substring(0, 3).ToUpper();
				VolumeMap volumeMap = (VolumeMap)this.volumeMap[upper];
				if (volumeMap != null)
				{
					string shadowPath = volumeMap.ShadowPath + str.Substring(2);
					this.iterateFiles_Old(shadowPath);
				}
				else if (this.EventWarning == null)
				{
					continue;
				}
				else
				{
					this.EventWarning(this, string.Format("Volume [{0}] was not found", upper), new object[0]);
				}
			}
		}

		/// <summary>
		/// Current queue length; it shrinks as copyTo removes entries, so during copying it shows
		/// the work still pending.
		/// </summary>
		public int BackupFileCount
		{
			get
			{
				return this.fileList.Count;
			}
		}

		/// <summary>
		/// Bytes summed during enumeration; each prepareBackupFileList resets it.
		/// </summary>
		public long BackupFileSize
		{
			get
			{
				return this.totalBackupSize;
			}
		}

		/// <summary>
		/// Chooses the copy mode; set it after initialize, which resets it to false.
		/// </summary>
		public bool FileBackup
		{
			get
			{
				return this.fileBackup;
			}
			set
			{
				this.fileBackup = value;
			}
		}

		public long DeletedCount
		{
			get
			{
				return this.deletedCount;
			}
		}

		public long SkippedCount
		{
			get
			{
				return this.skippedCount;
			}
		}

		public long ErrorCount
		{
			get
			{
				return this.errorCount;
			}
		}

		public long NewCount
		{
			get
			{
				return this.newCount;
			}
		}

		public long SameCount
		{
			get
			{
				return this.sameCount;
			}
		}

		/// <summary>
		/// Files overwritten because their time or size differed.
		/// </summary>
		public long ChangeCount
		{
			get
			{
				return this.changedCount;
			}
		}

		public long TotalCount
		{
			get
			{
				return this.totalCount;
			}
		}
	}
}
