/*
 * Invokes the monitor's private EnsureRunningService twice. With no crash marker, no lock file
 * appears. With CrashDump.dat present, the marker is deleted and a lock file in the temp folder
 * names a live process id, checked through /proc. That process is then killed.
 */
using System;
using System.IO;
using System.Reflection;
using Wormhole.Common;
using Xunit;

namespace Wormhole.Tests
{
    [Collection("master folder")]
    public class MonitorTests
    {
        private static void Check()
        {
            // A new Monitor is built for each call, so no instance state carries from one check to
            // the next.
            typeof(OopsBackup.ServiceMonitor.Monitor).GetMethod("EnsureRunningService", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new OopsBackup.ServiceMonitor.Monitor(), null);
        }

        [Fact]
        public void StoppedEngineIsRestartedOnlyAfterACrashMarker()
        {
            string marker = Path.Combine(XMLMasterFile.GetMasterPath(), "CrashDump.dat");
            string lockFile = Path.Combine(Path.GetTempPath(), ProductBrandManager.ServiceName + ".lock");
            Directory.CreateDirectory(XMLMasterFile.GetMasterPath());
            File.Delete(marker);
            File.Delete(lockFile);
            Check();
            Assert.False(File.Exists(lockFile));

            File.WriteAllText(marker, "");
            Check();
            Assert.False(File.Exists(marker));
            string pid = File.ReadAllText(lockFile).Trim();
            // On Linux, /proc holds a directory for each running process id.
            Assert.True(Directory.Exists("/proc/" + pid));
            System.Diagnostics.Process.GetProcessById(int.Parse(pid)).Kill();
        }
    }
}
