/*
 * Tests for the agent's rules in isolation: size and time formatting, lookup of backup types by
 * name, counting of operations in BackupAgentStateInfo, and VssAgent merging several spellings of
 * one folder into a single entry of the backup list.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using RalraLin.BackupAgent.vss;
using Xunit;

namespace RalraLin.BackupAgent.Tests
{
	public class RuleTests
	{
		public RuleTests()
		{
			// xUnit makes a new instance for each test, so every test runs under the invariant
			// culture; this gives the "," grouping and "." decimal point of the expected strings.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		}

		/// <summary>
		/// 1023 is below 1024 and so stays in bytes (1,023.00). 1536 / 1024 = 1.50KB, and 3 × 1024³
		/// gives exactly 3.00GB.
		/// </summary>
		[Theory]
		[InlineData(0, "0.00Bytes")]
		[InlineData(1023, "1,023.00Bytes")]
		[InlineData(1536, "1.50KB")]
		[InlineData(3L * 1024 * 1024 * 1024, "3.00GB")]
		public void SizeStringTakesTheLargestUnitBelowTheSize(long size, string text)
		{
			Assert.Equal(text, Util.getSizeString(size));
		}

		/// <summary>
		/// 90 / 60 = 1.5 minutes, 5400 / 3600 = 1.5 hours, 129600 / 86400 = 1.5 days, 907200 /
		/// 604800 = 1.5 weeks; 59 stays in seconds.
		/// </summary>
		[Theory]
		[InlineData(59, "59.00 second(s)")]
		[InlineData(90, "1.50 minute(s)")]
		[InlineData(5400, "1.50 hour(s)")]
		[InlineData(129600, "1.50 day(s)")]
		[InlineData(907200, "1.50 week(s)")]
		public void TimeStringTakesTheLargestUnitBelowTheTime(double seconds, string text)
		{
			Assert.Equal(text, Util.getTimeString(seconds));
		}

		/// <summary>
		/// The match is exact: a display name with spaces, or a name in different case, gives
		/// UNKNOWN.
		/// </summary>
		[Theory]
		[InlineData("Directory", BACKUP_TYPE.Directory)]
		[InlineData("Microsoft_SharePoint_Services", BACKUP_TYPE.Microsoft_SharePoint_Services)]
		[InlineData("Microsoft SQL Server", BACKUP_TYPE.UNKNOWN)]
		[InlineData("directory", BACKUP_TYPE.UNKNOWN)]
		public void BackupTypeIsFoundByItsExactName(string name, BACKUP_TYPE type)
		{
			Assert.Equal(type, BackupJob.getBackupType(name));
		}

		[Fact]
		public void OperationsAreCountedFromOneWithinEachState()
		{
			BackupAgentStateInfo state = new BackupAgentStateInfo();
			state.setStateRange(0, 3);

			// Two counted descriptions give 2; the call passing false is not counted.
			state.setOperationDescription("first");
			state.setOperationDescription("second");
			state.setOperationDescription("not counted", false);
			Assert.Equal(2, state.CurrentOperationCount);

			// A new state sets both the current and the maximum count back to 0.
			state.setStateDescription("next state");
			Assert.Equal(0, state.CurrentOperationCount);
			Assert.Equal(0, state.MaxOperationCount);
			state.setOperationDescription("first again");
			Assert.Equal(1, state.CurrentOperationCount);

			// Setting an operation range also resets the current count to 0.
			state.setOperationRange(4, 0);
			Assert.Equal(0, state.CurrentOperationCount);
		}

		[Fact]
		public void StoredPatternsOfOneFolderWrittenThreeWaysAreListedOnce()
		{
			using (Sandbox box = new Sandbox())
			{
				string file = box.WriteFile("docs/a.txt", "a");
				string folder = Sandbox.WindowsPath(Path.GetDirectoryName(file));
				using (VssAgent agent = new VssAgent())
				{
					agent.initialize();
					agent.FileBackup = true;
					// The same folder is given plain, with a trailing backslash, and with a
					// doubled backslash before docs; all three must give one file.
					agent.storePattern(folder, "*");
					agent.storePattern(folder + "\\", "*");
					agent.storePattern(folder.Replace("\\docs", "\\\\docs"), "*");
					// The snapshot must exist before prepareBackupFileList builds the list.
					agent.createSnapshot(Alphaleonis.Win32.Vss.VssBackupType.Full);

					agent.prepareBackupFileList();

					Assert.Equal(1, agent.BackupFileCount);
					Assert.Equal(1, agent.TotalCount);
				}
			}
		}
	}
}
