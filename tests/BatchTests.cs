/*
 * Tests that drive the agent's whole batch against a Sandbox, which holds a temporary folder, a
 * backup destination and registry jobs. A batch runs either through BatchConsole.runConsole, whose
 * trace output is captured, or through BackupAgent.performBatch, whose Error event messages are
 * collected. Each test then checks the files in the backup destination against the sources, and
 * checks the trace text or the errors. Disposing the Sandbox removes the jobs it added and puts
 * back the settings it changed, so the tests can follow one another.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace RalraLin.BackupAgent.Tests
{
	/// <summary>
	/// The batch as `csvss batch console` runs it, against the stand-ins for kernel32 and VSS.
	/// </summary>
	public class BatchTests
	{
		/// <summary>Runs the console batch and gives its trace output.</summary>
		private static string runBatch()
		{
			StringWriter output = new StringWriter();
			TextWriterTraceListener listener = new TextWriterTraceListener(output);
			// The listener is removed in finally, so a later run does not write into this writer
			// even when runConsole throws.
			Trace.Listeners.Add(listener);
			try
			{
				new BatchConsole().runConsole();
			}
			finally
			{
				Trace.Listeners.Remove(listener);
			}
			// Each call makes a fresh writer, so any count of trace markers covers one run only.
			return output.ToString();
		}

		[Fact]
		public void DirectoryJobCopiesThenSkipsUnchangedFilesThenMirrorsDeletions()
		{
			using (Sandbox box = new Sandbox())
			{
				string first = box.WriteFile("docs/a.txt", "first");
				string second = box.WriteFile("docs/sub/b.txt", "second");
				// The source is the docs folder in the C:\ form that Sandbox.WindowsPath makes
				// from the real path.
				string job = box.AddJob("Directory", Sandbox.WindowsPath(Path.Combine(box.Root, "docs")));

				string trace = runBatch();
				Assert.Equal("first", File.ReadAllText(box.BackupCopy(job, first)));
				Assert.Equal("second", File.ReadAllText(box.BackupCopy(job, second)));
				// One "[Copy ended]" is traced for each copied file: the two files give 2.
				Assert.Equal(2, Regex.Matches(trace, @"\[Copy ended\]").Count);

				// On a second run with unchanged sources nothing is copied, and each of the two
				// files is traced as "[No Action]" instead.
				trace = runBatch();
				Assert.DoesNotContain("[Copy]", trace);
				Assert.Equal(2, Regex.Matches(trace, @"\[No Action\]").Count);

				// After a.txt is deleted, the third run removes its backup copy too, while b.txt's
				// copy stays: the backup mirrors deletions.
				File.Delete(first);
				runBatch();
				Assert.False(File.Exists(box.BackupCopy(job, first)));
				Assert.True(File.Exists(box.BackupCopy(job, second)));
			}
		}

		[Fact]
		public void SqlServerJobCopiesTheDatabaseAndLogOfItsWriter()
		{
			using (Sandbox box = new Sandbox())
			{
				string database = box.WriteFile("sql/shop.mdf", "data");
				string log = box.WriteFile("sql/shop_log.ldf", "log");
				string folder = Sandbox.WindowsPath(Path.GetDirectoryName(database));
				// One SqlServerWriter component whose database (wildcard *.mdf) and log (exact
				// file name) both point at the sql folder.
				string writers = box.WriteFile("writers.xml",
					"<writers><writer name=\"SqlServerWriter\" classId=\"{A65FAA63-5EA8-4EBC-9DBD-A0C4DB26912A}\">" +
					"<component name=\"shop\" logicalPath=\"SQL\" type=\"Database\">" +
					"<database path=\"" + folder + "\" spec=\"*.mdf\"/><log path=\"" + folder + "\" spec=\"shop_log.ldf\"/>" +
					"</component></writer></writers>");
				// The writers file is named through VSS_WRITERS; Sandbox.Dispose clears the
				// variable again.
				Environment.SetEnvironmentVariable("VSS_WRITERS", writers);
				// The job is given no sources: its files come from the writer's component only.
				string job = box.AddJob("Microsoft_SQL_Server");

				string trace = runBatch();

				Assert.Equal("data", File.ReadAllText(box.BackupCopy(job, database)));
				Assert.Equal("log", File.ReadAllText(box.BackupCopy(job, log)));
				Assert.Contains("Component shop backed up successfully", trace);
			}
		}

		[Fact]
		public void FailedJobIsTriedAttemptsTimesAndTheOtherJobsStillRun()
		{
			using (Sandbox box = new Sandbox())
			{
				// Attempts is raised to 2 over the Sandbox's 1, while its Interval of 0 keeps the
				// retries from waiting.
				Microsoft.Win32.Registry.LocalMachine.CreateSubKey(JobManager.REGISTRY_SUBKEY).SetValue("Attempts", "2");
				string file = box.WriteFile("docs/a.txt", "a");
				string directoryJob = box.AddJob("Directory", Sandbox.WindowsPath(Path.GetDirectoryName(file)));
				// No VSS_WRITERS file: the Exchange writer is not found.
				string exchangeJob = box.AddJob("Microsoft_Exchange");
				List<string> errors = new List<string>();

				using (BackupAgent agent = new BackupAgent())
				{
					// Only the message text is kept, and each message must name the failing job.
					agent.Error += delegate(object source, string message, object[] args) { errors.Add(message); };
					agent.performBatch();
				}

				// Two errors, one for each attempt at the Exchange job; the directory job still
				// copies its file.
				Assert.Equal(2, errors.Count);
				Assert.All(errors, message => Assert.Contains(exchangeJob, message));
				Assert.True(File.Exists(box.BackupCopy(directoryJob, file)));
			}
		}

		[Fact]
		public void BatchWithoutRemoteAddressReportsAnErrorAndCopiesNothing()
		{
			using (Sandbox box = new Sandbox())
			{
				string file = box.WriteFile("docs/a.txt", "a");
				box.AddJob("Directory", Sandbox.WindowsPath(Path.GetDirectoryName(file)));
				// An empty RemoteAddress leaves the batch with no destination.
				box.Jobs.RemoteAddress = "";
				List<object[]> errors = new List<object[]>();

				using (BackupAgent agent = new BackupAgent())
				{
					agent.Error += delegate(object source, string message, object[] args) { errors.Add(args); };
					agent.performBatch();
				}

				// A single error is raised, its first argument is null, and the backup folder
				// stays empty.
				Assert.Single(errors);
				Assert.Null(errors[0][0]);
				Assert.Empty(Directory.GetFileSystemEntries(box.Backup));
			}
		}
	}
}
