/*
 * Runs a snapshot and a single-file restore end to end through the SystemController singleton, and
 * checks each step from the controller's events and return values. The handlers append "verb
 * module" strings to one list, so a single assertion can check which events fired and in what
 * order. PollUntil keeps the controller polling from the test thread until a condition holds.
 * Other test classes reuse PollUntil.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Wormhole.Common;
using Wormhole.SystemController;
using Xunit;

namespace Wormhole.Tests
{
    /// <summary>
    /// xUnit does not run tests in parallel when they share a collection, so tests that use the
    /// shared controller and its folders run one at a time.
    /// </summary>
    [Collection("master folder")]
    public class LinkTests
    {
        /// <summary>
        /// Polls until Done holds (at most 60 s).
        /// </summary>
        internal static void PollUntil(Func<bool> Done)
        {
            // The condition is checked before each poll, so a condition that already holds returns
            // at once. The bound is 1200 rounds × 50 ms = 60 s. Running out of time returns
            // quietly, and the caller's next assertion reports the failure.
            for (int i = 0; i < 1200 && !Done(); i++)
            {
                // Per the note in the test, the controller raises its events while polling, so the
                // wait has to keep polling rather than only sleep.
                SystemController.SystemController.Instance.PollStatus();
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void BackupSnapshotListAndRestoreThroughTheController()
        {
            // The manager polls from its UI thread, where the events are raised.
            new System.Windows.Forms.Control().Dispose();
            SystemController.SystemController sc = SystemController.SystemController.Instance;
            List<string> seen = new List<string>();
            // One "started" handler is attached to both StartedFirstSnapshot and StartedSnapshot,
            // so either start event is recorded the same way.
            ModuleEventHandler started = (s, m) => seen.Add("started " + m);
            ModuleEventHandler finished = (s, m) => seen.Add("finished " + m);
            ModuleEventHandler restored = (s, m) => seen.Add("restored " + m);
            sc.StartedFirstSnapshot += started;
            sc.StartedSnapshot += started;
            sc.SnapshotFinished += finished;
            sc.FinishedRestore += restored;
            // The handlers are removed in finally because the controller is a singleton. Handlers
            // left attached would keep writing to this list in later tests.
            try
            {
                using (EngineHarness h = new EngineHarness())
                {
                    sc.PollStatus();
                    MessageEventArgs message;
                    Assert.True(sc.StartSnapshot("Documents", true, out message) == Definitions.ReturnResult.Success, message.Message);
                    PollUntil(() => seen.Contains("finished Documents"));
                    // Exact sequence equality fails on a missing event, a repeated event or a
                    // wrong order.
                    Assert.Equal(new[] { "started Documents", "finished Documents" }, seen);

                    XMLResultsCollection results;
                    Assert.Equal(Definitions.ReturnResult.Success, sc.GetSnapshotList(out results, "Documents", -1));
                    Assert.Single(results.ResultsList);
                    Assert.Equal(1, sc.GetSnapshotCount("Documents"));

                    // a.txt is changed after the snapshot, so a successful restore shows as the
                    // file going back to "version 1".
                    File.WriteAllText(EngineHarness.SourceA + "/a.txt", "version 2");
                    XMLInclude include = sc.GetModuleList()[0].IncludeList[0];
                    string latest;
                    XMLRestoreParameters restore = new XMLRestoreParameters();
                    // The snapshot-side folder of the first include of the first module comes back
                    // as the return value, and the latest path comes back through the out
                    // parameter. The file name is appended with a backslash.
                    restore.SourcePath = sc.ConvertPathForRestore(include, "Documents", false, out latest) + "\\a.txt";
                    restore.LatestPath = latest;
                    restore.SnapshotTime = results.ResultsList[0].SnapshotTime;
                    restore.RestorePath = EngineHarness.SourceA;
                    restore.IsFile = true;
                    // OverWrite lets the restore replace the changed a.txt at its original place,
                    // SourceA.
                    restore.OverWrite = true;
                    Assert.Equal(Definitions.ReturnResult.Success, sc.RestoreModule("Documents", new List<XMLRestoreParameters> { restore }, out message));
                    PollUntil(() => seen.Contains("restored Documents"));
                    Assert.Equal("version 1", File.ReadAllText(EngineHarness.SourceA + "/a.txt"));
                }
            }
            finally
            {
                sc.StartedFirstSnapshot -= started;
                sc.StartedSnapshot -= started;
                sc.SnapshotFinished -= finished;
                sc.FinishedRestore -= restored;
            }
        }
    }
}
