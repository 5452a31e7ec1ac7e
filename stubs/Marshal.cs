// Stand-in for the part of System.Runtime.InteropServices.Marshal that Mono leaves out:
// GetHRForLastWin32Error throws NotImplementedException there, and VssAgent calls it on every
// failed Win32 call (even the expected "already exists" of CreateDirectoryW). Compiled into csvss
// outside Windows only; standing in the namespace that encloses VssAgent's, it is found before
// the framework's Marshal, and hands the rest on to it.
using System;

namespace RalraLin.BackupAgent
{
	internal static class Marshal
	{
		public static int GetLastWin32Error()
		{
			return System.Runtime.InteropServices.Marshal.GetLastWin32Error();
		}

		/// <summary>
		/// The HRESULT of the last Win32 error code, as HRESULT_FROM_WIN32 makes it.
		/// </summary>
		public static int GetHRForLastWin32Error()
		{
			int error = GetLastWin32Error();
			return error <= 0 ? error : (error & 0xFFFF) | unchecked((int)0x80070000);
		}

		public static Exception GetExceptionForHR(int errorCode)
		{
			return System.Runtime.InteropServices.Marshal.GetExceptionForHR(errorCode);
		}
	}
}
