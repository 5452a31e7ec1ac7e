/*
 * Declares the kernel32 functions, structures and flag values that the agent calls through
 * platform invoke. They cover console allocation, wildcard file enumeration, copying, deleting,
 * creating directories, and reading times and sizes through an open handle. Each entry point uses
 * Unicode strings and SetLastError, so the code of a failure is read with
 * Marshal.GetLastWin32Error right after the call. Each flag enum holds only one or two members.
 */
using System;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace RalraLin.BackupAgent.win32.kernel32
{
    /// <summary>
    /// Platform invoke declarations of the kernel32.dll functions that the agent calls.
    /// </summary>
    public class Kernel32
    {
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool FreeConsole();

        /// <summary>
        /// Returns a search handle, or INVALID_HANDLE_VALUE (-1, not zero) on failure. The handle
        /// is released with FindClose, not CloseHandle.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr FindFirstFileW(string lpFileName, out WIN32_FIND_DATA lpFindFileData);

        /// <summary>
        /// Returns false once no entry is left, with ERROR_NO_MORE_FILES as the last error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool FindNextFileW(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool FindClose(IntPtr hFindFile);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CreateDirectoryW(string lpPathName, IntPtr lpSecurityAttributes);

        /// <summary>
        /// Also returns -1 on failure. Opening a directory needs BackupSemantics among the flags.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateFileW(string lpFileName, EFileAccess dwDesiredAccess, EFileShare dwShareMode,
            IntPtr lpSecurityAttributes, ECreationDisposition dwCreationDisposition, EFileAttributes dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool DeleteFileW(string lpFileName);

        /// <summary>
        /// With bFailIfExists false, an existing target file is overwritten.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CopyFileW(string lpExistingFileName, string lpNewFileName, bool bFailIfExists);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool GetFileTime(IntPtr hFile, out FILETIME lpCreationTime, out FILETIME lpLastAccessTime,
            out FILETIME lpLastWriteTime);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool FileTimeToSystemTime(ref FILETIME lpFileTime, out SYSTEMTIME lpSystemTime);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool SystemTimeToFileTime(ref SYSTEMTIME lpSystemTime, out FILETIME lpFileTime);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool GetFileSizeEx(IntPtr hFile, out long lpFileSize);
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WIN32_FIND_DATA
    {
        public uint dwFileAttributes;
        public FILETIME ftCreationTime;
        public FILETIME ftLastAccessTime;
        public FILETIME ftLastWriteTime;
        /// <summary>
        /// The file size is (nFileSizeHigh &lt;&lt; 32) | nFileSizeLow, so high 1 and low 0 make
        /// 4,294,967,296 bytes.
        /// </summary>
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
        public uint dwReserved0;
        public uint dwReserved1;
        /// <summary>
        /// These are fixed buffers of 260 and 14 UTF-16 characters, as in the native
        /// WIN32_FIND_DATAW, which this struct must match field for field.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
        public string cAlternateFileName;
    }

    /// <summary>
    /// The fields keep the native order, with DayOfWeek between Month and Day and Sunday as 0.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEMTIME
    {
        public ushort Year;
        public ushort Month;
        public ushort DayOfWeek;
        public ushort Day;
        public ushort Hour;
        public ushort Minute;
        public ushort Second;
        public ushort Milliseconds;
    }

    [Flags]
    public enum EFileAccess : uint
    {
        GenericRead = 0x80000000,
        GenericAll = 0x10000000
    }

    [Flags]
    public enum EFileShare : uint
    {
        Read = 0x00000001
    }

    public enum ECreationDisposition : uint
    {
        /// <summary>
        /// The call fails when the file does not exist instead of creating it.
        /// </summary>
        OpenExisting = 3
    }

    [Flags]
    public enum EFileAttributes : uint
    {
        /// <summary>
        /// This flag is required for a handle to a directory. It also lets a caller that holds the
        /// backup privilege pass file security checks.
        /// </summary>
        BackupSemantics = 0x02000000
    }
}
