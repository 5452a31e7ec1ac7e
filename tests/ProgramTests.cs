using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace RalraLin.BackupAgent.Tests
{
	/// <summary>
	/// csvss.exe started as a program, under the mono that runs the tests.
	/// </summary>
	public class ProgramTests
	{
		/// <summary>
		/// With a sandbox, its home folder is the personal folder, and an empty registry of its own
		/// keeps the machine's jobs out of the batch.
		/// </summary>
		private static string run(string arguments, Sandbox box = null)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(BackupAgent).Assembly.Location + "\" " + arguments);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardInput = true;
			if (box != null)
			{
				start.EnvironmentVariables["HOME"] = box.Home;
				start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(box.Root, "registry");
			}
			using (Process csvss = Process.Start(start))
			{
				csvss.StandardInput.Close();
				Task<string> output = csvss.StandardOutput.ReadToEndAsync();
				bool exited = csvss.WaitForExit(60000);
				if (!exited)
					csvss.Kill();
				Assert.True(exited, "csvss did not end");
				return output.Result;
			}
		}

		[Fact]
		public async Task BadArgumentsAndUninstallBesideAnotherWordGiveTheUsageText()
		{
			// Each waits out the console's 10 second countdown, so the two run side by side.
			Task<string> unknown = Task.Run(() => run("backup"));
			Task<string> uninstall = Task.Run(() => run("/u={7D1A2C3B-0000-4000-8000-000000000001} batch"));

			Assert.Contains("Argument parameters are as follows", await unknown);
			Assert.Contains("Argument parameters are as follows", await uninstall);
			Assert.DoesNotContain("msiexec", await uninstall);
		}

		[Fact]
		public void DebugWritesALogInThePersonalFolderAndKeepsFive()
		{
			using (Sandbox box = new Sandbox())
			{
				string home = box.Home;
				Directory.CreateDirectory(home);
				for (int day = 1; day <= 6; day++)
					File.WriteAllText(Path.Combine(home, string.Format("csvss_0{0}-01-2000_00_00_00.txt", day)), "old");

				// The batch window closes itself when the batch has ended.
				run("debug batch", box);

				string[] logs = Directory.GetFiles(home, "csvss_*.txt");
				Assert.Equal(5, logs.Length);
				Assert.False(File.Exists(Path.Combine(home, "csvss_01-01-2000_00_00_00.txt")));
				Assert.False(File.Exists(Path.Combine(home, "csvss_02-01-2000_00_00_00.txt")));
				string log = File.ReadAllText(Array.Find(logs, name => File.ReadAllText(name) != "old"));
				Assert.Contains("Debug started on", log);
				Assert.Contains("Starting batch using window mode", log);
				Assert.Contains("Debug ended at", log);
			}
		}
	}
}
