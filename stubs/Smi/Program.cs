// Stand-in for the accounting product's COM server smi32.exe (the installer stand-in places it as
// smi64.exe too). It is registered with /regserver and unregistered with /unregserver; it logs the
// request and succeeds. Another command line fails with exit code 1.
using System;

internal static class Program
{
    private static int Main(string[] args)
    {
        ProductLog.Write("started with '{0}'", string.Join(" ", args));

        if (args.Length == 1 && args[0].Equals("/regserver", StringComparison.OrdinalIgnoreCase))
        {
            ProductLog.Write("COM server registered");
            return 0;
        }

        if (args.Length == 1 && args[0].Equals("/unregserver", StringComparison.OrdinalIgnoreCase))
        {
            ProductLog.Write("COM server unregistered");
            return 0;
        }

        ProductLog.Write("unknown command line");
        return 1;
    }
}
