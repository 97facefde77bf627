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
        string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}", DateTime.Now, Path.GetFileName(location), string.Format(format, args));

        Console.WriteLine(line);
        File.AppendAllText(Path.ChangeExtension(location, ".log"), line + Environment.NewLine);
    }
}
