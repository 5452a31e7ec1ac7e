/*
 * Win32 constants. INVALID_HANDLE_VALUE is -1 as a pointer, which handle-returning calls use to
 * signal failure.
 */
using System;

namespace RalraLin.BackupAgent.win32.kernel32
{
    public class Constants
    {
        public static IntPtr INVALID_HANDLE_VALUE
        {
            get { return new IntPtr(-1); }
        }
    }
}
