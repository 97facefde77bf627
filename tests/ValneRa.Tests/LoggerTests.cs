/*
 * Tests Logger through its shared singleton. Other tests log to the same instance, so the counts
 * are checked as growth over values read before logging, and text is checked with Contains, not
 * equality.
 */
using System.IO;
using TeldaLin.Assist.Core;
using Xunit;

namespace ValneRa.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void LogFormatsOnlyWithArgumentsAndCountsByLevel()
        {
            Logger logger = Logger.Instance;
            // Read first because the singleton keeps the counts of every earlier test in the run.
            int errors = logger.ErrorCount, warnings = logger.WarningCount, messages = logger.MessageCount;

            Logger.LogError("Disk {0} is {1}% full", "C:", 95);
            Logger.LogWarning("Braces {kept} as written");
            Logger.LogInfo("Info");
            Logger.Log("Plain");

            string text = logger.ToString();
            Assert.Contains(" Error: Disk C: is 95% full", text);
            Assert.Contains(" Warning: Braces {kept} as written", text);
            Assert.Contains("\nPlain", text);
            Assert.Equal(errors + 1, logger.ErrorCount);
            Assert.Equal(warnings + 1, logger.WarningCount);
            // LogInfo and Log each add a message, hence 2.
            Assert.Equal(messages + 2, logger.MessageCount);
        }

        [Fact]
        public void SaveWritesFolderNameLogAndAppendsOnRequest()
        {
            string folder = Path.GetTempPath();
            string file = Path.Combine(folder, "ValneRa test.log");
            try
            {
                Logger.Log("Saved line");
                Logger.Instance.Save(folder, "ValneRa test", false);
                Logger.Instance.Save(folder, "ValneRa test", true);

                string expected = Logger.Instance.ToString();
                Assert.Contains("Saved line", expected);
                // The file is the folder plus the name and ".log"; the first Save writes the log
                // and the second, with true, appends it, so the file holds the same text twice.
                Assert.Equal(expected + expected, File.ReadAllText(file));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
