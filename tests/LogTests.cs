/*
 * Points windir at a fresh temporary folder and runs LOG's calls in order: create the file, write,
 * close. It then checks that exactly one matching log file exists and that its text is one record.
 */
using System;
using System.IO;
using Xunit;

namespace GalreRo.RemoteCoreSDK.Viewer.WPF.Tests
{
    public class LogTests
    {
        [Theory]
        [InlineData(1, "CCON ")]
        [InlineData(2, "CBPW ")]
        public void WriteLog_WritesOneRecord_UnderWindirIncops3Log(int flag, string type)
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string windir = Path.Combine(root, "windows");
            Directory.CreateDirectory(Path.Combine(windir, "INCOPS3", "log"));
            Environment.SetEnvironmentVariable("windir", windir);
            try
            {
                LOG log = new LOG();
                log.MakeLogFile();
                log.WriteLog(flag, "10.0.0.5");
                log.Close(flag, "10.0.0.5");

                // On Linux the backslashes of the log's path end up in the file's name.
                string file = Assert.Single(Directory.GetFiles(root, "*pc2link_c_*.log", SearchOption.AllDirectories));
                Assert.Matches("^" + type + @"\d{14}\d{3}\.\d{3}\.\d{3}\.\d{3}010\.000\.000\.005$", File.ReadAllText(file));
            }
            finally
            {
                // Deleting recursively also removes the log file and the folders created above.
                Directory.Delete(root, true);
            }
        }
    }
}
