// Stand-in for the accounting product's program BraneliaAdm.Exe (the installer stand-in also
// places it as BraneliaFor.Exe or BraneliaFkt.Exe). ValneRa starts it with /PWDADM to reset the
// database password; it logs the request and succeeds. Another command line fails with exit code 1.
using System;
using System.Reflection;

[assembly: AssemblyVersion("18.0.0.0")]
[assembly: AssemblyFileVersion("18.0.0.0")]

internal static class Program
{
    private static int Main(string[] args)
    {
        ProductLog.Write("started with '{0}'", string.Join(" ", args));

        if (args.Length == 1 && args[0].Equals("/PWDADM", StringComparison.OrdinalIgnoreCase))
        {
            ProductLog.Write("database password reset");
            return 0;
        }

        ProductLog.Write("unknown command line");
        return 1;
    }
}
