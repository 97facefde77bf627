// Shared by the stand-ins for the accounting product's programs and libraries: each line a
// stand-in logs goes to stdout and is appended to <its file name>.log beside it.
using System;
using System.IO;
using System.Reflection;

internal static class ProductLog
{
    internal static void Write(string format, params object[] args)
    {
        string location = Assembly.GetExecutingAssembly().Location;
        // Mono puts the current folder before a program started by a Windows rooted path such as
        // "\Galbemex Smi\smi32.exe"; the part from that backslash on is the real path.
        int rooted = location.IndexOf('\\');
        if (rooted > 0 && location[rooted - 1] == '/')
        {
            location = location.Substring(rooted).Replace('\\', '/');
        }

        string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}", DateTime.Now, Path.GetFileName(location), string.Format(format, args));

        Console.WriteLine(line);
        File.AppendAllText(Path.ChangeExtension(location, ".log"), line + Environment.NewLine);
    }
}
