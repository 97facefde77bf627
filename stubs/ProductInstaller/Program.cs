// Stand-in for the accounting product's installer: lays out an installed product in a folder
// (the App Paths values ValneRa's plug-in reads, the folders they name, and the product's
// programs and libraries, which are the stand-ins beside this program, and the product's copy of
// ValneRa, which is the build beside this program's folder), on request a GALBEMEX
// SQL Server instance with a demo company backup, and removes all of it again.
//
//   ProductInstaller.exe <folder> [--product "Galbemex Administration"|"Galbemex Förening"|"Galbemex Fakturering"]
//                                 [--type Server|StandAlone|Klient] [--sql]
//   ProductInstaller.exe <folder> --remove
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

internal static class Program
{
    private const string AppPaths = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";
    private const string SharedDlls = @"SOFTWARE\Microsoft\Windows\CurrentVersion\SharedDLLs";
    private const string SqlServer = @"SOFTWARE\Microsoft\Microsoft SQL Server";
    private const string SqlInstanceNames = SqlServer + @"\Instance Names\SQL";
    private const string SqlInstanceId = "MSSQL12.GALBEMEX";
    private const string UserGroup = "BraneliaUsers";

    // Product name (AdmSettings.ProductName) -> program file name and demo company backup.
    private static readonly Dictionary<string, string[]> Products = new Dictionary<string, string[]>
    {
        { "Galbemex Administration", new[] { "BraneliaAdm.Exe", "BRANELIA_Adm_Ovnbol.bak" } },
        { "Galbemex Förening", new[] { "BraneliaFor.Exe", "BRANELIA_For_Idrfor.bak" } },
        { "Galbemex Fakturering", new[] { "BraneliaFkt.Exe", "BRANELIA_Fkt_Övningsbolaget.bak" } },
    };

    private static int Main(string[] args)
    {
        List<string> options = args.Skip(1).ToList();
        if (args.Length == 0 || args[0].StartsWith("--"))
        {
            Console.Error.WriteLine("Usage: ProductInstaller.exe <folder> [--product <name>] [--type Server|StandAlone|Klient] [--sql] | <folder> --remove");
            return 2;
        }

        string root = Dir(Path.GetFullPath(args[0]));
        if (options.Contains("--remove"))
        {
            Remove(root);
            return 0;
        }

        string product = Option(options, "--product", "Galbemex Administration");
        string type = Option(options, "--type", "Server");
        if (!Products.ContainsKey(product) || !new[] { "Server", "StandAlone", "Klient" }.Contains(type))
        {
            Console.Error.WriteLine("Unknown product '{0}' or type '{1}'.", product, type);
            return 2;
        }

        Install(root, product, type, options.Contains("--sql"));
        return 0;
    }

    private static string Option(List<string> options, string name, string defaultValue)
    {
        int index = options.IndexOf(name);
        return index >= 0 && index + 1 < options.Count ? options[index + 1] : defaultValue;
    }

    // Folder values end with a separator: the plug-in appends file names to them directly.
    private static string Dir(string path)
    {
        return path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
    }

    private static string SmiFolder
    {
        // The folder the plug-in registers and unregisters smi32/smi64.exe in.
        get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\Galbemex Smi\"; }
    }

    private static string ValneRaFolder
    {
        // The folder PreUninstallTask copies ValneRa from; ProgramFiles is empty on Mono, as
        // CommonProgramFiles is.
        get { return (Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\SPCS\Galbemex Administration\Tools\Configuration\").Replace('\\', Path.DirectorySeparatorChar); }
    }

    private static void Install(string root, string product, string type, bool sql)
    {
        string exe = Products[product][0];
        string stubs = AppDomain.CurrentDomain.BaseDirectory;
        string program = Dir(root + "Program");
        string commonApp = Dir(root + "Data");
        string commonFiles = Dir(commonApp + "Gemensamma filer");
        string companies = Dir(commonApp + "Företag");
        string clientSetup = Dir(commonApp + Path.Combine("Klientinstallation", "Setup"));
        string ini = Dir(root + "Ini");

        foreach (string folder in new[] { program, commonApp, commonFiles, companies, clientSetup, ini })
        {
            Directory.CreateDirectory(folder);
        }

        File.Copy(Path.Combine(stubs, "BraneliaAdm.exe"), program + exe, true);
        File.Copy(Path.Combine(stubs, "SafSQLProcedures.dll"), program + "SafSQLProcedures.dll", true);
        File.Copy(Path.Combine(stubs, "SafWinHelper.dll"), program + "SafWinHelper.dll", true);

        using (RegistryKey key = Software32().CreateSubKey(AppPaths + exe))
        {
            key.SetValue("", program + exe);
            key.SetValue("Path", program);
            key.SetValue("CommonApp", commonApp);
            key.SetValue("CommonFiles", commonFiles);
            key.SetValue("AdmIni", ini);
            key.SetValue("DefaultCompanyPath", companies);
            key.SetValue("ClientSetupDir", clientSetup);
            key.SetValue("InstallType", type == "Klient" ? "Klient" : "Server");
            key.SetValue("Share", type == "Server" ? 1 : 0, RegistryValueKind.DWord);
        }

        // The COM server and its shared-DLL reference count, which the uninstall reads.
        string smiFolder = SmiFolder.Replace('\\', Path.DirectorySeparatorChar);
        Directory.CreateDirectory(smiFolder);
        using (RegistryKey key = Software32().CreateSubKey(SharedDlls))
        {
            foreach (string smi in new[] { "smi32.exe", "smi64.exe" })
            {
                File.Copy(Path.Combine(stubs, "smi32.exe"), smiFolder + smi, true);
                key.SetValue(SmiFolder + smi, 1, RegistryValueKind.DWord);
            }
        }

        string valneRa = Path.Combine(Path.GetDirectoryName(stubs.TrimEnd(Path.DirectorySeparatorChar)), "ValneRa");
        foreach (string file in Directory.GetFiles(valneRa, "*", SearchOption.AllDirectories))
        {
            string copy = ValneRaFolder + file.Substring(valneRa.Length + 1);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy, true);
        }

        Console.WriteLine("Installed {0} ({1}) in {2}", product, type, root);

        if (sql)
        {
            string dataRoot = root + Path.Combine(SqlInstanceId, "MSSQL");
            Directory.CreateDirectory(Path.Combine(dataRoot, "Data"));

            using (RegistryKey key = Software64().CreateSubKey(SqlInstanceNames))
            {
                key.SetValue("GALBEMEX", SqlInstanceId);
            }

            using (RegistryKey key = Software64().CreateSubKey(SqlServer + @"\" + SqlInstanceId + @"\Setup"))
            {
                key.SetValue("SQLDataRoot", dataRoot);
            }

            string backup = companies + Products[product][1];
            File.WriteAllText(backup, "Demo company backup " + Path.GetFileNameWithoutExtension(backup));
            Console.WriteLine("Installed SQL Server instance GALBEMEX ({0}), data root {1}, demo backup {2}", SqlInstanceId, dataRoot, backup);
        }
    }

    private static void Remove(string root)
    {
        // The product's uninstall may already have removed its App Paths key.
        bool installed = Directory.Exists(root + "Program");
        foreach (string exe in Products.Values.Select(names => names[0]))
        {
            using (RegistryKey key = Software32().OpenSubKey(AppPaths + exe))
            {
                if (key == null || !(key.GetValue("Path", "") as string).StartsWith(root))
                {
                    continue;
                }
            }

            Software32().DeleteSubKeyTree(AppPaths + exe);
            installed = true;
            Console.WriteLine("Removed App Paths\\{0}", exe);
        }

        using (RegistryKey key = Software64().OpenSubKey(SqlServer + @"\" + SqlInstanceId + @"\Setup"))
        {
            if (key != null && (key.GetValue("SQLDataRoot", "") as string).StartsWith(root))
            {
                Software64().DeleteSubKeyTree(SqlServer + @"\" + SqlInstanceId);
                using (RegistryKey names = Software64().OpenSubKey(SqlInstanceNames, true))
                {
                    names.DeleteValue("GALBEMEX", false);
                }

                DeleteIfEmpty(Software64(), SqlInstanceNames, SqlServer + @"\Instance Names", SqlServer);
                // The service states the SMO stand-in keeps for the instance.
                foreach (string service in new[] { @"SYSTEM\CurrentControlSet\Services\MSSQL$GALBEMEX", @"SYSTEM\CurrentControlSet\Services\SQLBrowser" })
                {
                    Registry.LocalMachine.DeleteSubKeyTree(service, false);
                }

                DeleteIfEmpty(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services", @"SYSTEM\CurrentControlSet", "SYSTEM");
                Console.WriteLine("Removed SQL Server instance GALBEMEX");
            }
        }

        if (installed)
        {
            using (RegistryKey key = Software32().OpenSubKey(SharedDlls, true))
            {
                if (key != null)
                {
                    key.DeleteValue(SmiFolder + "smi32.exe", false);
                    key.DeleteValue(SmiFolder + "smi64.exe", false);
                }
            }

            DeleteIfEmpty(Software32(), SharedDlls);
            DeleteFolder(SmiFolder.Replace('\\', Path.DirectorySeparatorChar));
            DeleteFolder(ValneRaFolder);
            // The folders above it too, as far as they are left empty.
            for (DirectoryInfo parent = Directory.GetParent(ValneRaFolder.TrimEnd(Path.DirectorySeparatorChar)); parent.Exists && !parent.EnumerateFileSystemInfos().Any(); parent = parent.Parent)
            {
                parent.Delete();
            }

            // The product's user group, which SafWinHelper sets up during the configuration.
            if (File.ReadAllLines("/etc/group").Any(line => line.Split(':')[0] == UserGroup))
            {
                System.Diagnostics.Process.Start("groupdel", UserGroup).WaitForExit();
                Console.WriteLine("Removed group {0}", UserGroup);
            }
        }

        DeleteFolder(root);
    }

    private static void DeleteFolder(string folder)
    {
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
            Console.WriteLine("Removed {0}", folder);
        }
    }

    private static void DeleteIfEmpty(RegistryKey software, params string[] paths)
    {
        foreach (string path in paths)
        {
            using (RegistryKey key = software.OpenSubKey(path))
            {
                if (key == null || key.ValueCount > 0 || key.SubKeyCount > 0)
                {
                    return;
                }
            }

            software.DeleteSubKey(path);
        }
    }

    private static RegistryKey Software32()
    {
        return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
    }

    private static RegistryKey Software64()
    {
        return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
    }
}
