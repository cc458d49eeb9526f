using System;
using System.IO;
using System.Linq;
using System.Threading;
using Wormhole.Common;
using Xunit;

namespace Wormhole.Tests
{
    [Collection("master folder")]
    public class EngineTests
    {
        [Fact]
        public void FirstBackupCopiesAllThenChangesGoToLatestAndHistory()
        {
            using (EngineHarness h = new EngineHarness())
            {
                Assert.True(h.Module.WormWatcherStatus());
                h.Backup();
                Assert.Equal(Definitions.OperationResults.Success, h.Results().Last().SnapshotResult);
                Assert.Equal("version 1", File.ReadAllText(h.Latest + "/a.txt"));
                Assert.Equal("bee", File.ReadAllText(h.Latest + "/sub/b.txt"));

                File.WriteAllText(EngineHarness.SourceA + "/a.txt", "version 2");
                File.WriteAllText(EngineHarness.SourceA + "/new.txt", "new");
                File.Delete(EngineHarness.SourceA + "/sub/b.txt");
                Thread.Sleep(1500);
                Assert.True(h.Module.ChangeCount >= 3);
                h.Backup();
                Assert.Equal(2, h.Results().Count);
                Assert.Equal(Definitions.OperationResults.Success, h.Results().Last().SnapshotResult);
                Assert.Equal("version 2", File.ReadAllText(h.Latest + "/a.txt"));
                Assert.True(File.Exists(h.Latest + "/new.txt"));
                Assert.False(File.Exists(h.Latest + "/sub/b.txt"));
                string history = h.Latest.Replace("Latest", "History");
                Assert.Contains(Directory.GetFiles(history, "*", SearchOption.AllDirectories), f => Path.GetFileName(f).StartsWith("a.txt-"));
            }
        }

        [Fact]
        public void UnhandledCrashLeavesTheMarkerForTheMonitor()
        {
            using (EngineHarness h = new EngineHarness())
            {
                string marker = Path.Combine(XMLMasterFile.GetMasterPath(), "CrashDump.dat");
                h.Call("CurrentDomain_UnhandledException", null, new UnhandledExceptionEventArgs(new Exception("boom"), true));
                Assert.Contains("boom", File.ReadAllText(marker));
            }
        }
    }
}
