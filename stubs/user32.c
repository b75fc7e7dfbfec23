/* Stand-in for the Windows user32.dll under Mono: only SetProcessDPIAware, which Program.Main calls.
   The SipUploader build compiles it into its output folder as libuser32.so (see the dllmap in App.config). */
int SetProcessDPIAware(void)
{
    return 1;
}
