using System;
using System.Runtime.InteropServices;

namespace RalraLin.BackupAgent.win32.ole32
{
    /// <summary>
    /// Platform invoke declaration of the ole32.dll function that sets the process-wide COM
    /// security.
    /// </summary>
    public class Ole32
    {
        [DllImport("ole32.dll")]
        public static extern int CoInitializeSecurity(IntPtr pSecDesc, int cAuthSvc, IntPtr asAuthSvc, IntPtr pReserved1,
            RpcAuthnLevel dwAuthnLevel, RpcImpLevel dwImpLevel, IntPtr pAuthList, EoAuthnCap dwCapabilities, IntPtr pReserved3);
    }

    public enum RpcAuthnLevel
    {
        PktPrivacy = 6
    }

    public enum RpcImpLevel
    {
        Identify = 2
    }

    [Flags]
    public enum EoAuthnCap
    {
        None = 0x00
    }
}
