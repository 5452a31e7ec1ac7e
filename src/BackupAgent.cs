using System;
using System.Diagnostics;
using System.Threading;

using Alphaleonis.Win32.Vss;
using RalraLin.BackupAgent.Gui;
using RalraLin.BackupAgent.vss;
using RalraLin.BackupAgent.vss.Events;

namespace RalraLin.BackupAgent
{
	public delegate void EstimatedTimeHandler(object source, double bytesPerSecond, double timeDifference, long fileSize);

	/// <summary>
	/// Backs up every enabled job of the JobManager, each through a VssAgent of its own, to
	/// RemoteAddress\job name, and reports its progress through BackupState and its events.
	/// </summary>
	public class BackupAgent : IDisposable
	{
		/// <summary>
		/// Class ids of the writers that are not in the configuration window's table.
		/// </summary>
		private const string SYSTEM_WRITER = "{E8132975-6F93-4464-A53E-1050253AE220}";
		private const string ASR_WRITER = "{BE000CBE-11FE-4426-9C58-531AA6355FC4}";

		public event VssWarningHandler Error;
		public event EstimatedTimeHandler EstimatedTime;
		public event VssWarningHandler VssWarning;

		private BackupAgentStateInfo backupState = new BackupAgentStateInfo();
		private VssAgent vssAgent;

		public static void logEvent(EventLogEntryType type, string message)
		{
			RalraLinAgentConfigGUI.logEvent(type, message);
		}

		public void performBatch()
		{
			JobManager jobManager = new JobManager();
			jobManager.initialize();

			string remoteAddress = jobManager.RemoteAddress;
			if ( remoteAddress == null || remoteAddress.Trim().Length == 0 )
			{
				if ( Error != null ) { Error(this, "No remote address is configured", new object[] { null }); }
				return;
			}

			foreach ( BackupJob job in jobManager.getJobs() )
			{
				if ( !job.Enabled )
				{
					continue;
				}

				// A failed job is tried again after the interval, Attempts tries in all.
				for ( int attempt = 1; attempt <= jobManager.Attempts; attempt++ )
				{
					try
					{
						backupJob(job, remoteAddress + "\\" + job.Name);
						break;
					}
					catch ( Exception e )
					{
						if ( Error != null ) { Error(this, String.Format("Backup job {0} failed (attempt {1} of {2}): {3}", job.Name, attempt, jobManager.Attempts, e.Message), e); }

						if ( attempt < jobManager.Attempts )
						{
							Thread.Sleep(jobManager.AttemptInterval * 1000);
						}
					}
					finally
					{
						Dispose();
					}
				}
			}
		}

		private void backupJob(BackupJob job, string destination)
		{
			BACKUP_TYPE type = job.BackupType;

			backupState.setJobName(job.Name);
			backupState.setJobDescription(String.Format("Type: {0}; Sources: {1}; Destination: {2}", job.Type, String.Join(";", job.Sources.ToArray()), destination));
			backupState.setStateRange(0, 5);

			backupState.setStateDescription("Initializing the shadow copy");
			vssAgent = new VssAgent();
			vssAgent.EventWarning += new VssWarningHandler(vssAgent_EventWarning);
			vssAgent.EventFileIO += new VssFileIOHandler(vssAgent_EventFileIO);
			vssAgent.EventWriterFound += new VssWriterFoundHandler(vssAgent_Event);
			vssAgent.EventComponentFound += new VssComponentFoundHandler(vssAgent_Event);
			vssAgent.EventComponentAddStatus += new VssComponentAddStatusHandler(vssAgent_Event);
			vssAgent.EventComponentFileFound += new VssComponentFileInfoHandler(vssAgent_Event);
			vssAgent.EventComponentBackupStatus += new VssSetComponentBackupStatusHandler(vssAgent_Event);
			vssAgent.initialize();

			if ( type == BACKUP_TYPE.Directory )
			{
				vssAgent.FileBackup = true;
				foreach ( string source in job.Sources )
				{
					vssAgent.storePattern(source, "*");
				}
			}
			else
			{
				backupState.setStateDescription("Preparing the writer of " + job.Type);
				vssAgent.prepareVssWriter(getWriterClassId(type));
			}

			backupState.setStateDescription("Creating the snapshot");
			vssAgent.createSnapshot(VssBackupType.Full);

			// Listing and copying must run on different threads: the listing waits for the copying
			// once its queue is full.
			backupState.setStateDescription("Copying files to " + destination);
			DateTime start = DateTime.Now;
			Thread listing = new Thread(new ThreadStart(vssAgent.prepareBackupFileList));
			listing.Start();
			do
			{
				vssAgent.copyTo(destination);
			}
			while ( !listing.Join(100) || vssAgent.BackupFileCount > 0 );
			double seconds = (DateTime.Now - start).TotalSeconds;

			if ( type == BACKUP_TYPE.Directory )
			{
				backupState.setStateDescription("Removing backup copies of deleted files");
				vssAgent.prefixLength = (destination + "\\").Length;
				vssAgent.iterateFilesMirroring(destination + "\\*");
			}

			backupState.setStateDescription("Deleting the snapshot");
			vssAgent.deleteSnapshot(true);

			long size = vssAgent.BackupFileSize;
			if ( EstimatedTime != null ) { EstimatedTime(this, seconds > 0 ? size / seconds : 0, seconds, size); }
		}

		/// <summary>
		/// The class id of the writer that backs up a job of this type; Guid.Empty when there is none.
		/// </summary>
		private static Guid getWriterClassId(BACKUP_TYPE type)
		{
			if ( type == BACKUP_TYPE.System_State ) { return new Guid(SYSTEM_WRITER); }
			if ( type == BACKUP_TYPE.Bare_Metal_Recovery ) { return new Guid(ASR_WRITER); }

			string name = type.ToString().Replace('_', ' ');
			for ( int i = 0; i < RalraLinAgentConfigGUI.supportedVssTypes.Length; i += 2 )
			{
				if ( RalraLinAgentConfigGUI.supportedVssTypes[i].Equals(name) )
				{
					return new Guid(RalraLinAgentConfigGUI.supportedVssTypes[i + 1]);
				}
			}

			return Guid.Empty;
		}

		/// <summary>
		/// Writer and component events are described without counting as operations.
		/// </summary>
		void vssAgent_Event(object sender, VssEventArgs args)
		{
			backupState.setOperationDescription(args.ToString(), false);
		}

		void vssAgent_EventFileIO(object sender, FileIOArgs args)
		{
			backupState.setOperationDescription(args.ToString());

			if ( args.Type == FileIOType.CopyFileStarted )
			{
				backupState.setCurrentFile(args.SourcePath + "\\" + args.Name, args.DestinationPath + "\\" + args.Name);
			}
		}

		void vssAgent_EventWarning(object source, string message, params object[] args)
		{
			if ( VssWarning != null ) { VssWarning(this, message, args); }
		}

		/// <summary>
		/// Releases the VssAgent of a job that is still open.
		/// </summary>
		public void Dispose()
		{
			if ( vssAgent != null )
			{
				vssAgent.Dispose();
				vssAgent = null;
			}
		}

		public BackupAgentStateInfo BackupState
		{
			get { return backupState; }
		}
	}
}
