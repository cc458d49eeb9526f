/*
 * Tests the quick launch search panel, the snapshot browser and the debug script reader against
 * two backups made by the harness. Field and Call reach private instance members by reflection.
 * Pump pumps the message loop and polls the engine so that both UI-thread work and engine events
 * advance. Modal dialogs are answered by a Windows Forms timer that ticks inside the dialog's own
 * message loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Wormhole.Common;
using Wormhole.Manager;
using Wormhole.Manager.Common.Views;
using Wormhole.Manager.ControlPanel;
using Wormhole.Manager.Debugger;
using Xunit;

namespace Wormhole.Tests
{
    [Collection("master folder")]
    public class QuickLaunchTests
    {
        /// <summary>
        /// Only non-public instance fields are found. A missing name makes GetField return null and
        /// the call throw.
        /// </summary>
        private static T Field<T>(object Owner, string Name)
        {
            return (T)Owner.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Owner);
        }

        private static void Call(object Owner, string Name, params object[] Args)
        {
            Owner.GetType().GetMethod(Name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Owner, Args);
        }

        /// <summary>
        /// Runs the manager's message loop and polls the engine until Done (30 s at most).
        /// </summary>
        private static bool Pump(Func<bool> Done)
        {
            // Unlike LinkTests.PollUntil, each round also runs DoEvents, every 100 ms for up to
            // 300 rounds (30 s). The final Done() is returned so callers can assert on it.
            for (int i = 0; i < 300 && !Done(); i++)
            {
                Application.DoEvents();
                SystemController.SystemController.Instance.PollStatus();
                Thread.Sleep(100);
            }
            return Done();
        }

        [Fact]
        public void SearchSortsEachColumnAndTheResultOpensTheBrowserAtItsSnapshot()
        {
            using (EngineHarness h = new EngineHarness())
            {
                // TwoBackups returns the time of the first snapshot, which is compared later
                // against the snapshot the browser opens.
                DateTime first = h.TwoBackups(EngineHarness.SourceA + "/new.txt");
                frmQuickLaunch quickLaunch = new frmQuickLaunch();
                quickLaunch.Show();
                string navigated = null;
                // Only the last path argument is kept.
                quickLaunch.NavigateBrowserEvent += delegate (object s, bool b, XMLModule m, XMLInclude i, bool k, bool p, string Path) { navigated = Path; };
                frmSearchResultsPanel panel = Field<frmSearchResultsPanel>(quickLaunch, "frmSearchPanel");
                quickLaunch.SearchBox.Text = ".txt";
                Call(quickLaunch, "Search");
                // The search box being enabled again marks the search as finished.
                Assert.True(Pump(() => quickLaunch.SearchBox.Enabled));
                ListView list = (ListView)panel.Controls.Find("lstResults", true)[0];
                Assert.Equal(5, panel.ResultsCount);
                Assert.Contains(list.Items.Cast<ListViewItem>(), r => r.SubItems[1].Text == EngineHarness.SourceA + "/sub/b.txt");

                foreach (int column in new[] { 0, 1, 3, 4 })
                {
                    // The panel opens sorted by name, so the first click on it sorts descending.
                    foreach (int direction in column == 0 ? new[] { -1, 1 } : new[] { 1, -1 })
                    {
                        Call(panel, "lstResults_ColumnClick", list, new ColumnClickEventArgs(column));
                        List<string> cells = list.Items.Cast<ListViewItem>().Select(r => r.SubItems[column].Text).ToList();
                        for (int i = 1; i < cells.Count; i++)
                        {
                            DateTime a, b;
                            // Columns 0 to 2 compare as strings. Columns 3 and 4 parse as dates,
                            // and a cell that does not parse, such as "Latest Backup", counts as
                            // DateTime.MaxValue and sorts after every date. For example, "a.txt"
                            // before "b.txt" gives -1, and with direction 1 that is -1 ≤ 0, which
                            // passes.
                            int order = column < 3 ? string.Compare(cells[i - 1], cells[i])
                                : (DateTime.TryParse(cells[i - 1], out a) ? a : DateTime.MaxValue).CompareTo(DateTime.TryParse(cells[i], out b) ? b : DateTime.MaxValue);
                            Assert.True(order * direction <= 0, "column " + column + ": " + string.Join(", ", cells));
                        }
                    }
                }

                // Exactly one row is not from the latest backup: a.txt from the older snapshot.
                ListViewItem older = list.Items.Cast<ListViewItem>().Single(r => r.SubItems[4].Text != "Latest Backup");
                older.Selected = true;
                Call(panel, "lstResults_DoubleClick", list, EventArgs.Empty);
                Assert.Equal(EngineHarness.SourceA + "/a.txt", navigated);
                // A double-click is expected to set the startup folder and the active snapshot as
                // well as raise the navigate event.
                Assert.Equal(EngineHarness.SourceA, UISystemController.StartupPath);
                Assert.Equal(first, UISystemController.ActiveSnapshot.SnapshotTime);
                quickLaunch.Close();
                panel.Dispose();
            }
        }

        [Fact]
        public void BrowserListsAnOlderSnapshotAndRestoresItsFileThroughTheEngine()
        {
            using (EngineHarness h = new EngineHarness())
            {
                DateTime first = h.TwoBackups(EngineHarness.SourceA + "/new.txt");
                Form form = new Form();
                BrowserView browser = new BrowserView();
                form.Controls.Add(browser);
                form.Show();
                // With a null active snapshot, LoadSnapshot lists the latest snapshot. new.txt
                // appears there but not in the first snapshot.
                UISystemController.StartupPath = EngineHarness.SourceA;
                UISystemController.ActiveSnapshot = null;
                browser.LoadSnapshot();
                ListView items = Field<ListView>(browser, "lstItems");
                Func<string[]> names = () => items.Items.Cast<ListViewItem>().Select(r => r.Text).ToArray();
                Assert.Equal(new[] { "sub", "a.txt", "new.txt" }, names());

                // Index 1 selects the older snapshot.
                Field<ComboBox>(browser, "cboSnapshots").SelectedIndex = 1;
                Assert.Equal(first, UISystemController.ActiveSnapshot.SnapshotTime);
                Assert.Equal(new[] { "sub", "a.txt" }, names());
                items.Items[1].Selected = true;
                // PerformClick blocks while the restore dialog is modal. The timer ticks inside
                // that dialog's loop, stops itself and then sets OK, which closes the dialog.
                System.Windows.Forms.Timer accept = new System.Windows.Forms.Timer();
                accept.Interval = 100;
                accept.Tick += delegate
                {
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f is frmWhRestoreDialogBox).ToList())
                    {
                        accept.Stop();
                        open.DialogResult = DialogResult.OK;
                    }
                };
                accept.Start();
                Field<Button>(browser, "btnRestore").PerformClick();
                Assert.True(Pump(() => File.ReadAllText(EngineHarness.SourceA + "/a.txt") == "version 1"));
                form.Close();
            }
        }

        [Fact]
        public void DebugScriptStartsABackupAndARestoreAndWritesTheirResponses()
        {
            using (EngineHarness h = new EngineHarness())
            {
                DateTime first = h.TwoBackups(EngineHarness.SourceA + "/new.txt");
                string folder = XMLMasterFile.GetMasterPath() + "/DEBUGINSTRUCTIONS/";
                Directory.CreateDirectory(folder);
                Assert.True(DebugController.Start());
                MethodInfo tick = typeof(DebugController).GetMethod("pollTimer_Tick", BindingFlags.NonPublic | BindingFlags.Static);
                // True once the response file has a line containing the given prefix.
                Func<string, bool> answered = line => File.Exists(folder + "DEBUGSCRIPT_RESPONSE.dat") && File.ReadAllText(folder + "DEBUGSCRIPT_RESPONSE.dat").Contains(line);

                File.WriteAllText(EngineHarness.SourceA + "/a.txt", "version 3");
                Thread.Sleep(1500);
                File.WriteAllText(folder + "DEBUGSCRIPT.dat", "STARTBAK|Documents|none\r\n");
                // Calling the timer handler directly runs one scan of the script folder without
                // waiting for the timer.
                tick.Invoke(null, new object[] { null, EventArgs.Empty });
                Assert.True(Pump(() => answered("FINISHEDBAK|Documents|")));
                // The test expects the last response line to end in "|0".
                Assert.EndsWith("|0", File.ReadAllLines(folder + "DEBUGSCRIPT_RESPONSE.dat").Last());
                Assert.True(Pump(() => h.Results().Count == 3));

                // The restore line gives the module, the snapshot time as yyyy-MM-dd HH-mm-ss, the
                // file, and a target folder ending in a backslash. The file is expected at
                // Root/out/a.txt.
                File.WriteAllText(folder + "DEBUGSCRIPT.dat", "STARTRESTORE|Documents|" + first.ToString("yyyy-MM-dd HH-mm-ss") + "|" + EngineHarness.SourceA + "/a.txt|" + EngineHarness.Root + "/out\\\r\n");
                tick.Invoke(null, new object[] { null, EventArgs.Empty });
                Assert.True(Pump(() => answered("FINISHEDRESTORE|Documents|")));
                Assert.EndsWith("|0", File.ReadAllLines(folder + "DEBUGSCRIPT_RESPONSE.dat").Last());
                Assert.Equal("version 1", File.ReadAllText(EngineHarness.Root + "/out/a.txt"));
                // The test expects no "_PROCESSED" copy of the script to be left in the folder.
                Assert.False(File.Exists(folder + "DEBUGSCRIPT.dat_PROCESSED"));
            }
        }
    }
}
