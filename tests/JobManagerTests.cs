/*
 * Tests that store jobs and settings through a Sandbox, then check them with reload(), which gives
 * a JobManager freshly initialized from the registry. Each assertion therefore sees what was
 * written, not what an existing object holds.
 */
using System.Collections.Generic;
using Xunit;

namespace RalraLin.BackupAgent.Tests
{
	public class JobManagerTests
	{
		/// <summary>
		/// A new instance for every check, so nothing cached in memory masks the stored values.
		/// </summary>
		private static JobManager reload()
		{
			JobManager jobs = new JobManager();
			jobs.initialize();
			return jobs;
		}

		/// <summary>
		/// Apply in the configuration window deletes the job it edits and adds it anew.
		/// </summary>
		[Fact]
		public void JobIsAddedChangedAndDeletedAsTheConfigurationWindowDoesIt()
		{
			using (Sandbox box = new Sandbox())
			{
				string name = box.AddJob("Directory", @"C:\data", @"D:\photos");

				BackupJob job = reload().getJob(name);
				Assert.Equal(BACKUP_TYPE.Directory, job.BackupType);
				Assert.True(job.Enabled);
				Assert.Equal(new List<string> { @"C:\data", @"D:\photos" }, job.Sources);

				// Added again under its name, the job keeps only the sources given now.
				box.Jobs.addJob(name, "Directory", new List<string> { @"C:\data" }, true);
				Assert.Equal(new List<string> { @"C:\data" }, reload().getJob(name).Sources);

				// Delete and then add, the same order Apply uses; the disabled flag and the new
				// sources replace the old ones.
				box.Jobs.deleteJob(name);
				box.Jobs.addJob(name, "Directory", new List<string> { @"C:\other" }, false);
				job = reload().getJob(name);
				Assert.False(job.Enabled);
				Assert.Equal(new List<string> { @"C:\other" }, job.Sources);
				// Editing jobs leaves the RemoteAddress that the Sandbox set unchanged.
				Assert.Equal(box.Backup, reload().RemoteAddress);

				box.Jobs.deleteJob(name);
				Assert.Null(reload().getJob(name));
			}
		}

		[Fact]
		public void SettingsFallBackToFiveAttemptsThirtySecondsApartWhenNotNumbers()
		{
			using (Sandbox box = new Sandbox())
			{
				// A non-numeric Attempts and an absent Interval must fall back to 5 attempts and
				// 30 seconds.
				Microsoft.Win32.Registry.LocalMachine.CreateSubKey(JobManager.REGISTRY_SUBKEY).SetValue("Attempts", "many");
				Microsoft.Win32.Registry.LocalMachine.CreateSubKey(JobManager.REGISTRY_SUBKEY).DeleteValue("Interval");

				JobManager jobs = reload();

				Assert.Equal(5, jobs.Attempts);
				Assert.Equal(30, jobs.AttemptInterval);
			}
		}

		[Fact]
		public void OnlyDirectoryJobsReadTheirSources()
		{
			using (Sandbox box = new Sandbox())
			{
				// The source is stored, but a System_State job reads no sources back, so the list
				// is empty.
				string name = box.AddJob("System_State", @"C:\data");

				Assert.Empty(reload().getJob(name).Sources);
			}
		}
	}
}
