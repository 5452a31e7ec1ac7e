using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using RalraLin.BackupAgent;
using Xunit;

// The tests share HKLM\SOFTWARE\RalraLin\BackupAgent and the csvss process name, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalraLin.BackupAgent.Tests
{
	/// <summary>
	/// A folder of its own under /tmp with a backup destination in it, and the agent's registry
	/// values set for a test: what it adds is removed and what it changes is put back.
	/// </summary>
	public class Sandbox : IDisposable
	{
		private static readonly string[] settings = { "RemoteAddress", "Attempts", "Interval" };
		private readonly Dictionary<string, object> saved = new Dictionary<string, object>();
		private readonly List<string> jobs = new List<string>();

		public readonly string Root = Path.Combine(Path.GetTempPath(), "csvss-test-" + Guid.NewGuid().ToString("N"));
		public readonly JobManager Jobs = new JobManager();

		public Sandbox()
		{
			Directory.CreateDirectory(Backup);
			RegistryKey key = Registry.LocalMachine.CreateSubKey(JobManager.REGISTRY_SUBKEY);
			foreach (string name in settings)
				saved[name] = key.GetValue(name);
			Jobs.RemoteAddress = Backup;
			key.SetValue("Attempts", "1");
			key.SetValue("Interval", "0");
		}

		public string Backup { get { return Path.Combine(Root, "backup"); } }

		public string Home { get { return Path.Combine(Root, "home"); } }

		/// <summary>The job's source folder written as a Windows path: C:\ stands for / here.</summary>
		public static string WindowsPath(string path)
		{
			return "C:" + path.Replace('/', '\\');
		}

		/// <summary>Where a batch puts the backup copy of a file of this machine.</summary>
		public string BackupCopy(string job, string path)
		{
			return Path.Combine(Backup, job, "C") + path;
		}

		public string WriteFile(string relativePath, string text)
		{
			string path = Path.Combine(Root, relativePath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		public string AddJob(string type, params string[] sources)
		{
			// Mono keeps registry key names in lower case, so the job's name is written that way.
			string name = "job-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			jobs.Add(name);
			Jobs.addJob(name, type, sources.Length > 0 ? new List<string>(sources) : null, true);
			return name;
		}

		public void Dispose()
		{
			RegistryKey key = Registry.LocalMachine.CreateSubKey(JobManager.REGISTRY_SUBKEY);
			RegistryKey jobsKey = key.CreateSubKey(JobManager.JOB_SUBKEY);
			foreach (string name in jobs)
				jobsKey.DeleteSubKeyTree(name, false);
			foreach (string name in settings)
			{
				if (saved[name] == null)
					key.DeleteValue(name, false);
				else
					key.SetValue(name, saved[name]);
			}
			Environment.SetEnvironmentVariable("VSS_WRITERS", null);
			Directory.Delete(Root, true);
		}
	}
}
