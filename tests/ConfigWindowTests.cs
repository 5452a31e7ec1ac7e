/*
 * Tests that exercise the configuration window's job handling without showing it. Each test builds
 * RalraLinAgentConfigGUI over a Sandbox's jobs and, where needed, a writers file, then fills it
 * through initializeGUI with a splash screen. Controls are found by name with Controls.Find and
 * are read or set directly. Apply is raised by invoking Button.OnClick through reflection. The
 * results are read back from a fresh JobManager. Writer state is checked through VssAgent itself,
 * and the About box through its labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alphaleonis.Win32.Vss;
using RalraLin.BackupAgent.Gui;
using RalraLin.BackupAgent.vss;
using Xunit;

namespace RalraLin.BackupAgent.Tests
{
	/// <summary>
	/// The configuration window's jobs through its own classes, without its modal dialogs.
	/// </summary>
	public class ConfigWindowTests
	{
		/// <summary>
		/// The display name of the type, as it appears in supportedVssTypes and in the type box.
		/// </summary>
		private const string SqlServer = "Microsoft SQL Server";

		/// <summary>The SQL Server writer, failed and retryable, is the only writer of the VSS stand-in.</summary>
		private static void writeSqlServerWriter(Sandbox box)
		{
			// The only writer listed is SqlServerWriter, in state Failed with a Retryable failure,
			// which the status test expects back.
			Environment.SetEnvironmentVariable("VSS_WRITERS", box.WriteFile("writers.xml",
				"<writers><writer name=\"SqlServerWriter\" classId=\"{A65FAA63-5EA8-4EBC-9DBD-A0C4DB26912A}\" state=\"Failed\" failure=\"Retryable\"/></writers>"));
		}

		private static Guid classIdOf(string type)
		{
			// supportedVssTypes holds each display name followed by its class id string, so the id
			// sits one index after the name; the name must be present in the array.
			return new Guid(RalraLinAgentConfigGUI.supportedVssTypes[Array.IndexOf(RalraLinAgentConfigGUI.supportedVssTypes, type) + 1]);
		}

		[Fact]
		public void WindowListsTheJobsAndOffersDirectoryAndTheTypesOfPresentWriters()
		{
			using (Sandbox box = new Sandbox())
			using (RalraLinAgentConfigGUI window = new RalraLinAgentConfigGUI())
			using (RalraLinSplashScreen splash = new RalraLinSplashScreen())
			{
				writeSqlServerWriter(box);
				// The source need not exist, since the window only lists and edits it.
				string job = box.AddJob("Directory", @"C:\data");

				window.initializeGUI(splash);

				// Passing true searches nested controls as well; [0] requires a control of that
				// name.
				ComboBox jobs = (ComboBox)window.Controls.Find("cmbSelectJob", true)[0];
				ComboBox types = (ComboBox)window.Controls.Find("cmbJobType", true)[0];
				Assert.Contains(job, jobs.Items.Cast<string>());
				// Directory is offered with no writer behind it; SQL Server is offered because its
				// writer is listed; Exchange and MSDE are not, because their writers are absent.
				Assert.Contains("Directory", types.Items.Cast<string>());
				Assert.Contains(SqlServer, types.Items.Cast<string>());
				Assert.DoesNotContain("Microsoft Exchange", types.Items.Cast<string>());
				Assert.DoesNotContain("MSDE", types.Items.Cast<string>());
			}
		}

		[Fact]
		public void JobOfAnAbsentWriterShowsNoTypeRatherThanThePreviousJobs()
		{
			using (Sandbox box = new Sandbox())
			using (RalraLinAgentConfigGUI window = new RalraLinAgentConfigGUI())
			using (RalraLinSplashScreen splash = new RalraLinSplashScreen())
			{
				string directoryJob = box.AddJob("Directory", @"C:\data");
				// No VSS_WRITERS file: the Exchange writer is absent, so its type is not offered.
				string exchangeJob = box.AddJob("Microsoft_Exchange");
				window.initializeGUI(splash);
				ComboBox jobs = (ComboBox)window.Controls.Find("cmbSelectJob", true)[0];
				ComboBox types = (ComboBox)window.Controls.Find("cmbJobType", true)[0];

				// Selecting the directory job first puts Directory in the type box, so the next
				// selection must clear it rather than keep it.
				jobs.SelectedItem = directoryJob;
				jobs.SelectedItem = exchangeJob;

				Assert.Null(types.SelectedItem);
			}
		}

		[Fact]
		public void ApplyStoresSourcesWithoutTheSpacesAfterTheirSemicolons()
		{
			using (Sandbox box = new Sandbox())
			using (RalraLinAgentConfigGUI window = new RalraLinAgentConfigGUI())
			using (RalraLinSplashScreen splash = new RalraLinSplashScreen())
			{
				string job = box.AddJob("Directory", @"C:\data");
				window.initializeGUI(splash);
				((ComboBox)window.Controls.Find("cmbSelectJob", true)[0]).SelectedItem = job;

				// The space after the semicolon must be dropped when the sources are stored.
				window.Controls.Find("txtSource", true)[0].Text = @"C:\data; D:\photos";
				// A click on Apply; PerformClick ignores a window that is not shown.
				typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(window.Controls.Find("cmdApply", true)[0], new object[] { EventArgs.Empty });

				// A fresh JobManager reads what Apply stored in the registry, not the window's
				// state.
				JobManager jobs = new JobManager();
				jobs.initialize();
				Assert.Equal(new List<string> { @"C:\data", @"D:\photos" }, jobs.getJob(job).Sources);
			}
		}

		[Fact]
		public void CheckGivesTheStateAndErrorOfAPresentWriterAndNothingForAnAbsentOne()
		{
			using (Sandbox box = new Sandbox())
			using (VssAgent agent = new VssAgent())
			{
				writeSqlServerWriter(box);
				// initialize must come before queryWriterStatus.
				agent.initialize();

				VssWriterStatus status = agent.queryWriterStatus(classIdOf(SqlServer));

				Assert.Equal(VssWriterState.Failed, status.State);
				Assert.Equal(VssError.Retryable, status.Error);
				// A class id whose writer is not in the file gives null rather than a status.
				Assert.Null(agent.queryWriterStatus(classIdOf("Microsoft Exchange")));
			}
		}

		[Fact]
		public void AboutShowsTheProductNameAndVersionOfTheBuild()
		{
			using (AboutBox1 about = new AboutBox1())
			{
				Assert.Equal("RalraLin Backup Agent", about.Controls.Find("labelProductName", false)[0].Text);
				// The version label shows the build's assembly version.
				Assert.Equal("Version 1.0.0.0", about.Controls.Find("labelVersion", false)[0].Text);
			}
		}
	}
}
