// Stand-in for the part of System.Windows.Forms.Application that Mono does otherwise than the .NET
// Framework: there, Exit called while the application is already exiting (as the configuration
// window's FormClosing handler does) returns at once; Mono's raises FormClosing again, without end.
// Compiled into csvss outside Windows only; standing in the namespace that encloses csvss's code,
// it is found before the framework's Application, and hands the rest on to it.
using System.Windows.Forms;

namespace RalraLin.BackupAgent
{
	internal static class Application
	{
		private static bool exiting;

		public static void EnableVisualStyles()
		{
			System.Windows.Forms.Application.EnableVisualStyles();
		}

		public static void SetCompatibleTextRenderingDefault(bool defaultValue)
		{
			System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(defaultValue);
		}

		public static void Run(Form mainForm)
		{
			System.Windows.Forms.Application.Run(mainForm);
		}

		public static void Exit()
		{
			if (exiting)
				return;
			exiting = true;
			try
			{
				System.Windows.Forms.Application.Exit();
			}
			finally
			{
				exiting = false;
			}
		}
	}
}
