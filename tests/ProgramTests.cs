using System;
using System.Diagnostics;
using System.IO;
using System.Text;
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
		private static Process start(string arguments, Sandbox box = null)
		{
			// As README starts it: under the copy of the Mono runtime named csvss beside csvss.exe.
			string exe = typeof(BackupAgent).Assembly.Location;
			ProcessStartInfo start = new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(exe), "csvss"), "\"" + exe + "\" " + arguments);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardInput = true;
			start.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out";
			if (box != null)
			{
				start.EnvironmentVariables["HOME"] = box.Home;
				start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(box.Root, "registry");
			}
			Process csvss = Process.Start(start);
			csvss.StandardInput.Close();
			return csvss;
		}

		private static string run(string arguments, Sandbox box = null)
		{
			using (Process csvss = start(arguments, box))
			{
				Task<string> output = csvss.StandardOutput.ReadToEndAsync();
				bool exited = csvss.WaitForExit(60000);
				if (!exited)
					csvss.Kill();
				Assert.True(exited, "csvss did not end");
				return output.Result;
			}
		}

		/// <summary>Reads the output of a running csvss up to the first line that holds the text.</summary>
		private static void readUntil(Process csvss, string text)
		{
			StringBuilder read = new StringBuilder();
			Task reading = Task.Run(() =>
			{
				string line;
				do
					read.AppendLine(line = csvss.StandardOutput.ReadLine());
				while (line != null && !line.Contains(text));
			});
			Assert.True(reading.Wait(60000), "csvss did not write " + text);
			Assert.Contains(text, read.ToString());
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
				// One log a month, written on its day: the oldest, of 6 January, comes last in name order.
				for (int month = 1; month <= 6; month++)
				{
					string old = Path.Combine(home, string.Format("csvss_0{0}-0{1}-2000_00_00_00.txt", 7 - month, month));
					File.WriteAllText(old, "old");
					File.SetLastWriteTime(old, new DateTime(2000, month, 7 - month));
				}

				// The batch window closes itself when the batch has ended.
				run("debug batch", box);

				string[] logs = Directory.GetFiles(home, "csvss_*.txt");
				Assert.Equal(5, logs.Length);
				Assert.False(File.Exists(Path.Combine(home, "csvss_06-01-2000_00_00_00.txt")));
				Assert.False(File.Exists(Path.Combine(home, "csvss_05-02-2000_00_00_00.txt")));
				string log = File.ReadAllText(Array.Find(logs, name => File.ReadAllText(name) != "old"));
				Assert.Contains("Debug started on", log);
				Assert.Contains("Starting batch using window mode", log);
				Assert.Contains("Debug ended at", log);
			}
		}

		[Fact]
		public void SecondCsvssIsRefusedAndRunsNoBatch()
		{
			using (Sandbox box = new Sandbox())
			using (Process first = start("", box))
			{
				Process second = null;
				try
				{
					readUntil(first, "Starting agent configuration user interface");
					second = start("batch console", box);
					// Refused before its batch starts; the refusal box stays open, so both are ended below.
					readUntil(second, "Only one RalraLin Process may be running");
				}
				finally
				{
					first.Kill();
					if (second != null)
						second.Kill();
				}
			}
		}
	}
}
