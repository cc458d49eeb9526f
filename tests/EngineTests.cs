/*
 * These tests drive the real engine through EngineHarness. The harness writes a master folder for
 * one module with two source folders, then starts the engine through its OnStart method, as the
 * service host does. Each test then triggers a backup, restore, maintenance, mirror, mail or crash
 * path and checks the files under the destination and the module's results file. The engine works
 * on its own threads, so the tests wait with sleeps and with poll loops whose counts bound the
 * wait. Private members are reached by reflection through the harness's Call and Field methods.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Wormhole.Common;
using Wormhole.ServiceEngine;
using Xunit;

namespace Wormhole.Tests
{
    /// <summary>
    /// Shares the collection with CommonTests because both rewrite the master folder, so their
    /// tests never run at the same time.
    /// </summary>
    [Collection("master folder")]
    public class EngineTests
    {
        [Fact]
        public void FirstBackupCopiesAllThenChangesGoToLatestAndHistory()
        {
            using (EngineHarness h = new EngineHarness())
            {
                // The watcher must already be running before the first backup, or the changes made
                // after it would not be counted.
                Assert.True(h.Module.WormWatcherStatus());
                h.Backup();
                Assert.Equal(Definitions.OperationResults.Success, h.Results().Last().SnapshotResult);
                Assert.Equal("version 1", File.ReadAllText(h.Latest + "/a.txt"));
                Assert.Equal("bee", File.ReadAllText(h.Latest + "/sub/b.txt"));

                // Each kind of change is made once: a modified file, a new file, a deleted file, a
                // rename, and a new folder holding a file.
                File.WriteAllText(EngineHarness.SourceA + "/a.txt", "version 2");
                File.WriteAllText(EngineHarness.SourceA + "/new.txt", "new");
                File.Delete(EngineHarness.SourceA + "/sub/b.txt");
                File.Move(EngineHarness.SourceB + "/c.txt", EngineHarness.SourceB + "/d.txt");
                Directory.CreateDirectory(EngineHarness.SourceA + "/newdir");
                File.WriteAllText(EngineHarness.SourceA + "/newdir/n.txt", "in a new folder");
                // The pause gives the watcher time to record the events. The check below is only a
                // lower bound, at least four, not an exact count.
                Thread.Sleep(1500);
                Assert.True(h.Module.ChangeCount >= 4);
                h.Backup();
                // The results file holds one entry per backup, so two entries are expected here.
                Assert.Equal(2, h.Results().Count);
                Assert.Equal(Definitions.OperationResults.Success, h.Results().Last().SnapshotResult);
                Assert.Equal("version 2", File.ReadAllText(h.Latest + "/a.txt"));
                Assert.True(File.Exists(h.Latest + "/new.txt"));
                Assert.Equal("in a new folder", File.ReadAllText(h.Latest + "/newdir/n.txt"));
                // A file deleted in the source is also gone from Latest. For the rename, the new
                // name is present and the old one is gone.
                Assert.False(File.Exists(h.Latest + "/sub/b.txt"));
                string latestB = h.Module.InternalModule.IncludeList[1].LatestDestPath + EngineHarness.SourceB;
                Assert.Equal("sea", File.ReadAllText(latestB + "/d.txt"));
                Assert.False(File.Exists(latestB + "/c.txt"));
                // The History folder is found by replacing "Latest" with "History" in the Latest
                // path. The replaced a.txt is kept there under a name that begins with "a.txt-".
                string history = h.Latest.Replace("Latest", "History");
                Assert.Contains(Directory.GetFiles(history, "*", SearchOption.AllDirectories), f => Path.GetFileName(f).StartsWith("a.txt-"));
            }
        }

        [Fact]
        public void ScheduledModuleIsDueAtNextWeeksSlotOrAtTheDefaultHour()
        {
            using (EngineHarness h = new EngineHarness())
            {
                DateTime now = DateTime.Now;
                h.Module.InternalModule.Frequency = Definitions.Frequencies.Schedule;
                // The schedule names the current hour on today's weekday. The asserted range of
                // six to seven days in minutes shows that this slot counts as already passed, so
                // the next one falls a week later.
                h.Module.InternalModule.Schedules.Add(new Schedule { StartHour = now.Hour, Days = { now.DayOfWeek } });
                Assert.InRange((int)h.Call("GetNextTime", 0), 6 * 24 * 60, 7 * 24 * 60);

                XMLMaster master = h.Field<XMLMaster>(h.Engine, "xMaster");
                master.DefaultFrequency = Definitions.Frequencies.OnceDaily;
                // The default hour is 23, or 22 when the current hour is 23, so it never equals
                // the current hour.
                master.DefaultHour1 = new DateTime(1, 1, 1, now.Hour == 23 ? 22 : 23, 0, 0);
                h.Module.InternalModule.Frequency = Definitions.Frequencies.UseDefault;
                DateTime due = now.Date.AddHours(master.DefaultHour1.Hour);
                // If now is 10:30, the due time is 23:00 today, which gives 750 minutes. If now is
                // 23:15, 22:00 today is already past, so a day is added, which gives 1365 minutes.
                int minutes = (int)due.AddDays(due <= now ? 1 : 0).Subtract(now).TotalMinutes;
                // A one-minute margin allows for the clock moving between computing now and the
                // engine's own call.
                Assert.InRange((int)h.Call("GetNextTime", 0), minutes - 1, minutes + 1);
            }
        }

        /// <summary>
        /// Two backups, the second with a changed a.txt and a new later.txt; returns the time of the first.
        /// </summary>
        private static DateTime TwoSnapshots(EngineHarness h)
        {
            DateTime first = h.TwoBackups(EngineHarness.SourceA + "/later.txt");
            Assert.Equal(2, h.Results().Count);
            return first;
        }

        [Fact]
        public void FileAndFolderAreRestoredFromAnOlderSnapshot()
        {
            using (EngineHarness h = new EngineHarness())
            {
                DateTime first = TwoSnapshots(h);
                string target = EngineHarness.Root + "/restored";
                Directory.CreateDirectory(target);
                // The file is queued with true in the third argument and its folder with false.
                // Both restore from the first snapshot.
                h.Module.QueueRestore(first, EngineHarness.SourceA + "/a.txt", true, target, true, false);
                h.Module.QueueRestore(first, EngineHarness.SourceA, false, target + "/docs", true, false);
                h.Module.Activate(Definitions.ModuleActions.Restore);
                // The loop waits until DoRestoreNow clears, for at most 120 polls of 250 ms, which
                // is 30 seconds.
                for (int i = 0; i < 120 && h.Module.DoRestoreNow; i++) Thread.Sleep(250);
                Assert.Equal("version 1", File.ReadAllText(target + "/a.txt"));
                Assert.Equal("version 1", File.ReadAllText(target + "/docs/a.txt"));
                Assert.Equal("bee", File.ReadAllText(target + "/docs/sub/b.txt"));
                // later.txt was written only after the first snapshot, so the folder restored from
                // that snapshot must not contain it.
                Assert.False(File.Exists(target + "/docs/later.txt"));

                File.Delete(EngineHarness.SourceA + "/a.txt");
                // With DateTime.MinValue the restore gives "version 2", the latest copy, and it is
                // written back into the source folder.
                h.Module.QueueRestore(DateTime.MinValue, EngineHarness.SourceA + "/a.txt", true, EngineHarness.SourceA, true, false);
                h.Module.Activate(Definitions.ModuleActions.Restore);
                for (int i = 0; i < 120 && h.Module.DoRestoreNow; i++) Thread.Sleep(250);
                Assert.Equal("version 2", File.ReadAllText(EngineHarness.SourceA + "/a.txt"));
            }
        }

        [Fact]
        public void LargeFileKeepsItsOldVersionAsAReverseDelta()
        {
            // The module's ReverseDelta is set to 0. As the checks below expect, the old version
            // of this 300,000-byte file is then kept as a .dlt delta.
            using (EngineHarness h = new EngineHarness("", null, 0))
            {
                byte[] data = new byte[300000];
                // The fixed seed makes the file's content the same on every run.
                new Random(1).NextBytes(data);
                File.WriteAllBytes(EngineHarness.SourceA + "/big.bin", data);
                h.Backup();
                DateTime first = h.Results().Last().SnapshotTime;
                byte[] changed = (byte[])data.Clone();
                // Only one byte changes, so the delta must stay well under the file's size. The
                // assertion below requires less than 20,000 of the 300,000 bytes.
                changed[1000] ^= 0xFF;
                File.WriteAllBytes(EngineHarness.SourceA + "/big.bin", changed);
                Thread.Sleep(1500);
                h.Backup();
                string[] deltas = Directory.GetFiles(h.Latest.Replace("Latest", "History"), "big.bin-*.dlt");
                Assert.Single(deltas);
                Assert.True(new FileInfo(deltas[0]).Length < 20000);
                string target = EngineHarness.Root + "/restored";
                Directory.CreateDirectory(target);
                h.Module.QueueRestore(first, EngineHarness.SourceA + "/big.bin", true, target, true, false);
                h.Module.Activate(Definitions.ModuleActions.Restore);
                for (int i = 0; i < 120 && h.Module.DoRestoreNow; i++) Thread.Sleep(250);
                // Restoring from the first snapshot must rebuild the original bytes exactly, from
                // the latest copy together with the delta.
                Assert.Equal(data, File.ReadAllBytes(target + "/big.bin"));
            }
        }

        [Fact]
        public void SnapshotIsDeletedUndeletedAndItsHistoryMaintainedAway()
        {
            using (EngineHarness h = new EngineHarness())
            {
                DateTime first = TwoSnapshots(h);
                // The engine's Maintenance instance is read from its non-public EngineMaintenance
                // field by reflection.
                Maintenance maintenance = h.Field<Maintenance>(h.Engine, "EngineMaintenance");
                string history = h.Latest.Replace("Latest", "History");
                // Deleting marks the first snapshot's result as Deleted, and undeleting clears
                // that mark again. Files are removed only by the maintenance run further down.
                Assert.Equal(Definitions.ReturnResult.Success, maintenance.DeleteSnapshot("Documents", first));
                Assert.True(h.Results().First().Deleted);
                Assert.Equal(Definitions.ReturnResult.Success, maintenance.UndeleteSnapshots("Documents"));
                Assert.False(h.Results().First().Deleted);

                maintenance.DeleteSnapshot("Documents", first);
                // ForceMaintenance is set before DoMaintenance, which is asserted to return true.
                // The run must then remove the first snapshot's a.txt history version and mark its
                // result Maintained.
                maintenance.ForceMaintenance = true;
                Assert.True(maintenance.DoMaintenance(DateTime.Now));
                Assert.DoesNotContain(Directory.GetFiles(history, "*", SearchOption.AllDirectories), f => Path.GetFileName(f).StartsWith("a.txt-"));
                Assert.True(h.Results().First().Maintained);
            }
        }

        [Fact]
        public void BackupsAreMirroredToTheSecondDrive()
        {
            // The mirror folder is emptied first, so any a.txt found below comes from this run.
            string mirror = "/tmp/wh-mirror";
            if (Directory.Exists(mirror)) Directory.Delete(mirror, true);
            Directory.CreateDirectory(mirror);
            using (EngineHarness h = new EngineHarness(mirror))
            {
                h.Backup();
                Assert.True((bool)h.Call("StartMirror"));
                // The pause lets the mirror run begin, so the poll loop does not see Mirroring
                // still false and stop at once.
                Thread.Sleep(500);
                for (int i = 0; i < 120 && h.Field<bool>(h.Engine, "Mirroring"); i++) Thread.Sleep(250);
                // The mirror's layout is not fixed by the test. Any copy of a.txt anywhere under
                // the folder that holds "version 1" passes.
                Assert.Contains(Directory.GetFiles(mirror, "a.txt", SearchOption.AllDirectories), f => File.ReadAllText(f) == "version 1");
                XMLSyncCollection log;
                XMLSyncLog.GetDocument(out log);
                // The outcome of the mirror is checked through the last entry in the sync log.
                Assert.Equal(Definitions.OperationResults.Success, log.ResultsList.Last().SyncResult);
            }
        }

        [Fact]
        public void BackupResultIsMailed()
        {
            MailNotificationTests.EndWaitBetweenMails();
            using (SmtpServer server = new SmtpServer())
            using (EngineHarness h = new EngineHarness("", MailNotificationTests.Settings()))
            {
                h.Backup();
                Assert.True(server.WaitFor("First Backup", 40));
            }
        }

        [Fact]
        public void StartRollsBackASnapshotThatACrashLeftHalfDone()
        {
            using (EngineHarness h = new EngineHarness())
            {
                h.Backup();
                // A folder with a file in it under Latest stands for work that a backup had copied
                // before it crashed.
                string copied = h.Latest + "/half";
                Directory.CreateDirectory(copied);
                File.WriteAllText(copied + "/x.txt", "copied before the crash");
                string upper = XMLFileUtilities.GetUpperDestPath(h.Module.InternalModule.IncludeList[0], false);
                // The trace path is built from the upper destination path up to its last
                // backslash. Then come the product subfolder, the recovery-data folder, the module
                // name and the consistency file name.
                string trace = upper.Substring(0, upper.LastIndexOf('\\')) + "\\" + ProductBrandManager.WORMHOLE_SUBDIR + "\\"
                    + Wormhole.Common.Properties.FileNames.Default.RECOVERY_DATA + "\\Documents\\" + Wormhole.Common.Properties.FileNames.Default.FILE_CONSISTENCY;
                XMLConsistencyTrace consistency = new XMLConsistencyTrace();
                consistency.SnapshotTime = DateTime.Now;
                // A CREATED entry for the copied folder tells the start-up rollback that this
                // folder was added by the unfinished snapshot and must be removed.
                consistency.ConsEntries.Add(new XMLConsistencyEntry(Definitions.ConsistencyTrace.CREATED, copied, "", new System.Collections.Generic.List<string>(), DateTime.MinValue));
                string error;
                XMLConsistencyFile.SetDocument(ref consistency, trace, out error);

                // Restart stops the engine and starts a new one on the same master folder, which
                // is when the trace left behind is found.
                h.Restart();
                // The loop waits for the rollback to delete the trace file, for at most 60 polls
                // of 250 ms, which is 15 seconds.
                for (int i = 0; i < 60 && File.Exists(trace); i++) Thread.Sleep(250);
                Assert.False(Directory.Exists(copied));
                Assert.False(File.Exists(trace));
                // The rolled-back snapshot is recorded as the last result, with Unsuccessful as
                // its outcome.
                Assert.Equal(Definitions.OperationResults.Unsuccessful, h.Results().Last().SnapshotResult);
            }
        }

        [Fact]
        public void UnhandledCrashLeavesTheMarkerForTheMonitor()
        {
            using (EngineHarness h = new EngineHarness())
            {
                string marker = Path.Combine(XMLMasterFile.GetMasterPath(), "CrashDump.dat");
                // The engine's unhandled-exception handler is called directly by reflection. The
                // check then looks for the exception's message in CrashDump.dat in the master
                // folder.
                h.Call("CurrentDomain_UnhandledException", null, new UnhandledExceptionEventArgs(new Exception("boom"), true));
                Assert.Contains("boom", File.ReadAllText(marker));
            }
        }
    }
}
