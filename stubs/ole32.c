/*
 * Stand-in for Windows' ole32.dll. There is no COM here, so setting the process-wide COM
 * security succeeds (S_OK). Built by src/csvss.csproj into libole32.so beside csvss.exe, which
 * App.config maps ole32.dll to.
 */
int CoInitializeSecurity(void *securityDescriptor, int authenticationServices, void *authenticationService,
                         void *reserved1, unsigned authenticationLevel, unsigned impersonationLevel,
                         void *authenticationList, unsigned capabilities, void *reserved3)
{
    return 0;
}
