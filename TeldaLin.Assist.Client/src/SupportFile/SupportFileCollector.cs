/*
 * Collects support data into one zip. Initialize must run first: it creates an empty archive on
 * the desktop and sets FileName, which every Add method writes to. Registry keys become .reg text,
 * and event logs, file contents and folder listings become entries under Registry/, EventLogs/,
 * Files/ and Directories/, named from the source path. Each entry goes through WriteEntry, which
 * reopens the zip under a lock, adds one entry and closes it. Missing keys and folders are logged
 * and skipped, and a failing file or event log is logged while the rest go on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using TeldaLin.Assist.Client.Utilities;

namespace TeldaLin.Assist.Core.SupportFile
{
    /// <summary>
    /// The support file: a zip on the desktop named after the product and the time. Every Add call
    /// writes its entry into the zip at once, so what was collected survives a later failure.
    /// </summary>
    public class SupportFileCollector
    {
        private readonly object sync = new object();

        public string FileName { get; private set; }

        public void Initialize()
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            Directory.CreateDirectory(desktop);
            // The time uses HHmmss without separators because a colon cannot appear in a file
            // name; two calls within the same second produce the same name.
            FileName = Path.Combine(desktop, string.Format("{0} {1:yyyy-MM-dd HHmmss}.zip", GlobalState.Instance.ProductTitle, DateTime.Now));
            // Create mode, disposed at once, leaves a valid empty archive, which the Update mode
            // in WriteEntry needs in order to open the file.
            using (ZipFile.Open(FileName, ZipArchiveMode.Create))
            {
            }
            Logger.LogInfo("Support file created: {0}", FileName);
        }

        public void AddKey(RegistryKey root, string subKeyName)
        {
            // Opened read-only; a missing subkey is logged and adds nothing to the zip.
            using (RegistryKey key = root.OpenSubKey(subKeyName))
            {
                if (key == null)
                {
                    Logger.LogInfo("Support file: registry key {0}\\{1} not found.", root.Name, subKeyName);
                    return;
                }
                AddKey(key);
            }
        }

        /// <summary>
        /// Adds the key's values (not its subkeys) in the .reg file format.
        /// </summary>
        public void AddKey(RegistryKey key)
        {
            // Version 5.00 .reg files are UTF-16 text, which is why the bytes written at the end
            // carry the Unicode preamble.
            var text = new StringBuilder("Windows Registry Editor Version 5.00\r\n\r\n");
            text.AppendFormat("[{0}]\r\n", key.Name);
            foreach (string name in key.GetValueNames())
            {
                object value = key.GetValue(name);
                string shown;
                // A DWORD comes back as int and is written as eight hex digits, e.g. 255 gives
                // dword:000000ff and -1 gives dword:ffffffff.
                if (value is int)
                {
                    shown = string.Format("dword:{0:x8}", value);
                }
                else if (value is string[])
                {
                    // A multi-string is written as its UTF-16 bytes: each string ends with a null,
                    // the list with one more.
                    shown = "hex(7):" + BitConverter.ToString(Encoding.Unicode.GetBytes(string.Join("\0", (string[])value) + "\0\0")).Replace('-', ',');
                }
                else if (value is byte[])
                {
                    // Bytes become comma-separated uppercase pairs, e.g. {1, 171} gives hex:01,AB.
                    shown = "hex:" + BitConverter.ToString((byte[])value).Replace('-', ',');
                }
                else
                {
                    // Any other value, including a QWORD read as long and an expandable string as
                    // GetValue returns it expanded, is written as a quoted string.
                    shown = RegString(value.ToString());
                }
                // The empty name is the key's default value, which .reg syntax writes as @.
                text.AppendFormat("{0}={1}\r\n", name == string.Empty ? "@" : RegString(name), shown);
            }
            // E.g. HKEY_LOCAL_MACHINE\SOFTWARE\X gives the entry
            // Registry/HKEY_LOCAL_MACHINE/SOFTWARE/X.reg. Adding the same key twice makes two
            // entries with the same name.
            WriteEntry("Registry/" + EntryName(key.Name) + ".reg", Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(text.ToString())).ToArray());
        }

        /// <summary>
        /// A quoted .reg string, in which \ and " are escaped with a backslash.
        /// </summary>
        private static string RegString(string text)
        {
            // Backslashes are doubled before quotes are escaped, so the backslashes added for
            // quotes are not doubled again; e.g. a\b"c becomes "a\\b\"c".
            return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Adds the entries of the last given number of days from the Application and System logs.
        /// </summary>
        public void AddEventLogs(int days)
        {
            // Measured back from the current local time, e.g. days = 7 keeps the entries generated
            // in the last seven days.
            DateTime since = DateTime.Now.AddDays(-days);
            foreach (string logName in new[] { "Application", "System" })
            {
                try
                {
                    var text = new StringBuilder();
                    using (var log = new EventLog(logName))
                    {
                        // Every entry of the log is read and filtered here, so a large log is
                        // walked in full even for a short period.
                        foreach (EventLogEntry entry in log.Entries)
                        {
                            if (entry.TimeGenerated >= since)
                            {
                                text.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\r\n", entry.TimeGenerated, entry.EntryType, entry.Source, entry.InstanceId, entry.Message);
                            }
                        }
                    }
                    // One entry per log, even an empty text when nothing is recent. A failure
                    // reading one log is logged, and the other log is still tried.
                    WriteEntry("EventLogs/" + logName + ".txt", Encoding.UTF8.GetBytes(text.ToString()));
                }
                catch (Exception e)
                {
                    Logger.LogError("Support file: unable to read event log {0}: {1}", logName, e.Message);
                }
            }
        }

        public void AddFiles(string folder, string searchPattern)
        {
            if (!Directory.Exists(folder))
            {
                Logger.LogInfo("Support file: folder {0} not found.", folder);
                return;
            }
            // Only files directly in the folder that match the pattern are taken; subfolders are
            // not searched.
            foreach (string file in Directory.GetFiles(folder, searchPattern))
            {
                try
                {
                    // Sharing ReadWrite and Delete lets a file that another process holds open for
                    // writing still be read.
                    using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        var content = new byte[stream.Length];
                        stream.Read(content, 0, content.Length);
                        // Named by the full path without colons, e.g. C:\Logs\a.txt gives
                        // Files/C/Logs/a.txt.
                        WriteEntry("Files/" + EntryName(Path.GetFullPath(file)), content);
                    }
                }
                catch (Exception e)
                {
                    // A failure on one file is only a warning, and the loop goes on with the next
                    // file.
                    Logger.LogWarning("Support file: unable to add {0}: {1}", file, e.Message);
                }
            }
        }

        /// <summary>
        /// Adds a listing of the folder's files and subfolders.
        /// </summary>
        public void AddDirectory(string folder)
        {
            if (!Directory.Exists(folder))
            {
                Logger.LogInfo("Support file: folder {0} not found.", folder);
                return;
            }
            var text = new StringBuilder();
            var directory = new DirectoryInfo(folder);
            text.AppendFormat("Directory of {0}\r\n\r\n", directory.FullName);
            // Lists only the folder's direct children, not the contents of its subfolders.
            foreach (FileSystemInfo item in directory.GetFileSystemInfos())
            {
                var file = item as FileInfo;
                // The size column is right-aligned to 14 characters, and a folder shows <DIR> in
                // place of a length.
                text.AppendFormat("{0:yyyy-MM-dd HH:mm}  {1,14}  {2}\r\n", item.LastWriteTime, file == null ? "<DIR>" : file.Length.ToString(), item.Name);
            }
            WriteEntry("Directories/" + EntryName(directory.FullName) + ".txt", Encoding.UTF8.GetBytes(text.ToString()));
        }

        private static string EntryName(string path)
        {
            // Drops every colon, turns backslashes into slashes and trims slashes at both ends, so
            // a UNC path \\srv\share becomes srv/share.
            return path.Replace(":", string.Empty).Replace('\\', '/').Trim('/');
        }

        private void WriteEntry(string entryName, byte[] content)
        {
            // The lock stops two threads of this object from opening the archive at once; it has
            // no effect on other processes.
            lock (sync)
            {
                // Update mode loads and rewrites the whole archive, so the cost of each entry
                // grows with the zip, but the file on disk holds every entry once this call
                // returns.
                using (ZipArchive archive = ZipFile.Open(FileName, ZipArchiveMode.Update))
                using (Stream stream = archive.CreateEntry(entryName).Open())
                {
                    stream.Write(content, 0, content.Length);
                }
            }
        }
    }
}
