/*
 * Drives the control panel's screens as a user would, against an engine that EngineHarness starts
 * in this process, then checks what the engine and its stored files hold afterwards. FieldOf,
 * Field and Call reach private fields and handlers by walking up base types. Show docks a screen
 * in a modeless form. Pump runs the WinForms message loop until a condition holds. Answering
 * accepts each modal dialog that an action opens. Every test builds a fresh harness, which deletes
 * the test root and the master folder, so the tests rely on the shared "master folder" collection
 * to run one at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lannoto.MailNotification;
using Wormhole.Common;
using Wormhole.Manager.Common.Controls;
using Wormhole.Manager.ControlPanel;
using Wormhole.Manager.ControlPanel.Dashboard;
using Wormhole.Manager.ControlPanel.HistoryControl;
using Wormhole.Manager.ControlPanel.SettingsControl;
using Xunit;

namespace Wormhole.Tests
{
    /// <summary>
    /// The control panel's screens, driven as a user drives them, against an engine in this process.
    /// </summary>
    [Collection("master folder")]
    public class ScreenTests
    {
        /// <summary>
        /// Walks from Type up through its base types until one declares an instance field of that
        /// name, because GetField with NonPublic does not return private fields declared on a base
        /// class. It returns null when no type in the chain has the field.
        /// </summary>
        private static FieldInfo FieldOf(Type Type, string Name)
        {
            FieldInfo field = null;
            for (; field == null && Type != null; Type = Type.BaseType)
            {
                field = Type.GetField(Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            }
            return field;
        }

        /// <summary>
        /// A name that no type declares leaves FieldOf returning null, so GetValue throws a
        /// NullReferenceException and the test fails at this point.
        /// </summary>
        private static T Field<T>(object Owner, string Name)
        {
            return (T)FieldOf(Owner.GetType(), Name).GetValue(Owner);
        }

        /// <summary>
        /// Uses the same base-type walk for methods, but the loop stops only when a method is
        /// found, so a name that no type declares ends in a NullReferenceException once the walk
        /// passes object. Handlers are called with a null sender and the given EventArgs.
        /// </summary>
        internal static void Call(object Owner, string Name, params object[] Args)
        {
            Type type = Owner.GetType();
            MethodInfo method = null;
            for (; method == null; type = type.BaseType)
            {
                method = type.GetMethod(Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            }
            // Invoke wraps any exception the handler throws in a TargetInvocationException, so a
            // failing handler surfaces as that exception.
            method.Invoke(Owner, Args);
        }

        /// <summary>
        /// Shows the screen in a window, as the control panel does.
        /// </summary>
        private static Form Show(Control Screen)
        {
            Form form = new Form();
            form.Width = 900;
            form.Height = 700;
            Screen.Dock = DockStyle.Fill;
            form.Controls.Add(Screen);
            // Show is modeless, so the test keeps running on this thread and must pump messages
            // itself, through Pump or a modal dialog's loop, for anything the screen queues.
            form.Show();
            return form;
        }

        /// <summary>
        /// Runs the message loop until Done (60 s at most).
        /// </summary>
        internal static bool Pump(Func<bool> Done)
        {
            // There are at most 600 rounds of DoEvents plus a 100 ms sleep, so about 60 s. Done is
            // checked before each round and once more on return, so the result reflects the final
            // state even when the limit is reached.
            for (int i = 0; i < 600 && !Done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            return Done();
        }

        /// <summary>
        /// Runs Action while every dialog it opens is answered with OK, after Prepare has filled it in.
        /// </summary>
        internal static void Answering(Action<Form> Prepare, Action Action)
        {
            // Each dialog is answered once, even if it is still open on later ticks while its OK
            // handler opens another dialog.
            HashSet<Form> answered = new HashSet<Form>();
            // A WinForms timer ticks on the UI thread through the message loop, so it fires only
            // while Action is inside a modal ShowDialog loop or is pumping messages.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                // The open forms are copied with ToList because answering a dialog can change
                // Application.OpenForms during the loop.
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !answered.Contains(f)).ToList())
                {
                    answered.Add(open);
                    // Answered after the tick, so that a dialog it opens gets its own ticks.
                    open.BeginInvoke((Action)delegate
                    {
                        // Prepare receives every modal dialog, so it has to check which kind it
                        // was given, as the drive and harness tests do.
                        if (Prepare != null)
                        {
                            Prepare(open);
                        }
                        // Clicking the AcceptButton runs the dialog's own OK handler. A dialog
                        // without one is closed by setting DialogResult, which ends its
                        // ShowDialog.
                        if (open.AcceptButton != null)
                        {
                            open.AcceptButton.PerformClick();
                        }
                        else
                        {
                            open.DialogResult = DialogResult.OK;
                        }
                    });
                }
            };
            timer.Start();
            try
            {
                Action();
            }
            finally
            {
                // The timer is stopped in finally, so a failing Action does not leave it answering
                // dialogs in later tests.
                timer.Stop();
            }
        }

        /// <summary>
        /// The second backup sees a changed a.txt and a dangling symlink in SourceB that cannot be
        /// copied, which is the single error. new.txt is written after both backups, so it can
        /// appear only under Changes.
        /// </summary>
        [Fact]
        public void DashboardShowsBackupsTrendErrorsAndChangesAndExcludesAChangedFile()
        {
            using (EngineHarness h = new EngineHarness(ModuleName: "Main Module"))
            {
                h.Backup();
                File.WriteAllText(EngineHarness.SourceA + "/a.txt", "version 2");
                // ln -s to a missing target makes lost.txt a link with nothing behind it. The
                // engine reports it as "Cannot copy the file".
                Process.Start("ln", "-s /nowhere " + EngineHarness.SourceB + "/lost.txt").WaitForExit();
                // The pause puts the second backup at a later time than the first.
                Thread.Sleep(1500);
                h.Backup();
                File.WriteAllText(EngineHarness.SourceA + "/new.txt", "new");
                DashboardControl dashboard = new DashboardControl();
                Form form = Show(dashboard);
                dashboard.LoadDashboard(true, true, true, true, true, false);
                // Each dashboard sub-control keeps its rows in a ListView field named lstSummary.
                // This helper fetches that list by the sub-control's field name.
                Func<string, ListView> list = name => Field<ListView>(Field<Control>(dashboard, name), "lstSummary");
                Assert.StartsWith("All other folders: backed up", list("dashboardHistoryControl1").Items[0].Text);
                Assert.EndsWith(", 1 errors.", list("dashboardHistoryControl1").Items[0].Text);
                Assert.StartsWith("Failed to backup 1 file ", Field<Label>(dashboard, "lblWarnings").Text);
                Assert.Equal(EngineHarness.SourceB + "/lost.txt: Cannot copy the file", list("dashboardErrorsControl1").Items[0].Text);
                dotnetCHARTING.WinForms.Chart chart = Field<dotnetCHARTING.WinForms.Chart>(Field<Control>(dashboard, "trendKPI1"), "chart1");
                // The chart is checked only after pumping messages until exactly one series has
                // elements. Its first element is named by today's day and month, because both
                // backups ran today.
                Assert.True(Pump(() => chart.SeriesCollection.Count == 1 && chart.SeriesCollection[0].Elements.Count > 0));
                Assert.Equal(DateTime.Today.ToString("dd MMM"), chart.SeriesCollection[0].Elements[0].Name);

                // The Changes tab is selected before its list is read and reloaded.
                Field<TabControl>(dashboard, "tabMain").SelectedTab = Field<TabPage>(dashboard, "tbpChanges");
                ListView changes = list("dashboardChangesControl1");
                Func<ListViewItem> created = () => changes.Items.Cast<ListViewItem>().FirstOrDefault(i => (i.Tag as string) == EngineHarness.SourceA + "/new.txt");
                // Reloads until the new file is listed, and no more, so that the selection stays.
                Assert.True(Pump(() =>
                {
                    if (created() == null)
                    {
                        dashboard.LoadDashboard(false, false, true, false, false, false);
                    }
                    return created() != null;
                }));
                created().Selected = true;
                // The exclude handler is called with the new file selected. Answering accepts the
                // dialogs it opens.
                Answering(null, () => Call(Field<Control>(dashboard, "dashboardChangesControl1"), "btnExcludeFile_Click", null, EventArgs.Empty));
                // The exclusion is stored as a file-name filter plus the folder path with a
                // trailing slash, not as one full path.
                Assert.Contains(h.Module.InternalModule.ExcludeList, x => x.FileFilter == "new.txt" && x.Path == EngineHarness.SourceA + "/");
                form.Close();
            }
        }

        /// <summary>
        /// After the module's folders are edited and saved in the folder browser, the next backup
        /// is expected to follow the new include and exclude choices.
        /// </summary>
        [Fact]
        public void FolderPanelExcludesAClickedSubfolderAndSaveChangesWhatTheEngineBacksUp()
        {
            using (EngineHarness h = new EngineHarness(ModuleName: "Main Module"))
            {
                h.Backup();
                SystemController.MessageEventArgs message;
                // Waits until the system controller reports the chosen drive as connected before
                // the panel is built.
                LinkTests.PollUntil(() => SystemController.SystemController.Instance.IsChosenDriveConnected(out message));
                Directory.CreateDirectory(EngineHarness.Root + "/src/projects");
                File.WriteAllText(EngineHarness.Root + "/src/projects/plan.txt", "plan");
                AddRemoveFolderPanelContainer container = new AddRemoveFolderPanelContainer();
                Form form = Show(container);
                FileSystemBrowser browser = Field<FileSystemBrowser>(Field<Control>(container, "addRemoveFolderPanel1"), "fileSystemBrowser1");
                // Open matches node tags by exact text and by prefix, so folder paths are given
                // with a trailing slash.
                TreeNode sub = Open(Field<TreeNode>(browser, "myComputerNode").Nodes, EngineHarness.SourceA + "/sub/");
                TreeNode projects = Open(Field<TreeNode>(browser, "myComputerNode").Nodes, EngineHarness.Root + "/src/projects/");
                // sub starts ticked because its parent SourceA is an included folder. Unticking it
                // excludes the subfolder.
                Assert.True(sub.Checked);
                ClickCheck(sub, false);
                Assert.False(sub.Checked);
                ClickCheck(projects, true);
                // The destination, a folder above it and one inside it cannot be ticked.
                foreach (string path in new[] { EngineHarness.Root + "/", EngineHarness.Dest + "/", EngineHarness.Dest + "/WormholeBackups/" })
                {
                    TreeNode node = Open(Field<TreeNode>(browser, "myComputerNode").Nodes, path);
                    string shown = null;
                    // Prepare records the dialog's title text, which is the refusal message
                    // asserted next, while Answering closes the dialog.
                    Answering(f => shown = f.Text, () => ClickCheck(node, true));
                    Assert.Equal("You cannot select your Backup Destination.", shown);
                    Assert.False(node.Checked);
                }
                Assert.True(container.UnsavedChanges);
                Answering(null, () => Call(Field<Control>(container, "addRemoveFolderPanel1"), "btnSave_Click", null, EventArgs.Empty));
                Assert.False(container.UnsavedChanges);

                // After saving, c.txt is written in the excluded sub and d.txt directly in
                // SourceA, so the next backup should copy only d.txt.
                File.WriteAllText(EngineHarness.SourceA + "/sub/c.txt", "cee");
                File.WriteAllText(EngineHarness.SourceA + "/d.txt", "dee");
                Thread.Sleep(1500);
                h.Backup();
                Assert.Equal(0, h.Results().Last().TotalErrors);
                Assert.True(File.Exists(h.Latest + "/d.txt"));
                Assert.False(File.Exists(h.Latest + "/sub/c.txt"));
                // b.txt, copied by the first backup, is gone from Latest as well, so Latest holds
                // only what the newest backup included.
                Assert.False(File.Exists(h.Latest + "/sub/b.txt"));
                // The new folder's copy is found under the first include's LatestDestPath followed
                // by the folder's full source path, the same layout the Latest property uses for
                // SourceA.
                Assert.True(File.Exists(h.Module.InternalModule.IncludeList[0].LatestDestPath + EngineHarness.Root + "/src/projects/plan.txt"));
                form.Close();
            }
        }

        /// <summary>
        /// What a click on the node's check box does under Mono.
        /// </summary>
        private static void ClickCheck(TreeNode Node, bool Checked)
        {
            // Sets TreeNode's private check_reason field to ByMouse, so the check events raised by
            // the Checked setter report a mouse action, as they would for a real click.
            typeof(TreeNode).GetField("check_reason", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Node, TreeViewAction.ByMouse);
            Node.Checked = Checked;
        }

        /// <summary>
        /// Expands the tree down to the node of Path, as a user opens the folders.
        /// </summary>
        private static TreeNode Open(TreeNodeCollection Nodes, string Path)
        {
            // Searches depth first. A node whose tag equals Path is returned. The first node whose
            // tag is a prefix of Path is expanded, and the search continues among its children.
            // Untagged nodes are skipped, because an empty tag would be a prefix of every path. If
            // no node at some level matches, the result is null.
            foreach (TreeNode node in Nodes)
            {
                string tag = node.Tag as string ?? "";
                if (tag == Path)
                {
                    return node;
                }
                if (tag != "" && Path.StartsWith(tag))
                {
                    node.Expand();
                    return Open(node.Nodes, Path);
                }
            }
            return null;
        }

        /// <summary>
        /// Backs up one folder on its own, pauses it, and checks the resume menu item.
        /// </summary>
        [Fact]
        public void FolderReviewPanelBacksUpAndPausesAFolderAndTheExpiredEvaluationBlocksResume()
        {
            using (EngineHarness h = new EngineHarness(ModuleName: "Main Module"))
            {
                BackupFoldersReviewPanel panel = new BackupFoldersReviewPanel();
                Form form = Show(panel);
                panel.LoadModules();
                ListView folders = Field<ListView>(panel, "lstFolders");
                // Folders are listed by their last path segment, in include order.
                Assert.Equal(new[] { "docs", "notes" }, folders.Items.Cast<ListViewItem>().Select(i => i.Text));
                folders.Items[0].Selected = true;
                Call(panel, "backupSpecialFolderNowToolStripMenuItem_Click", null, EventArgs.Empty);
                // Pumps until one result is stored and the module's DoBackupNow flag is cleared,
                // meaning the single-folder backup has finished.
                Assert.True(Pump(() => h.Results().Count == 1 && !h.Module.DoBackupNow));

                Call(panel, "pauseBackupsForThisFolderToolStripMenuItem_Click", null, EventArgs.Empty);
                // Pausing a folder clears AllowAuto for the whole module in the schedule
                // permissions.
                Assert.False(SystemController.SystemController.Instance.GetSchedulePermissions().Single(s => s.ModuleName == "Main Module").AllowAuto);
                Assert.Equal("docs (Paused)", folders.Items[0].Text);
                // The item is selected again before the menu's Opening handler runs, which decides
                // what the menu shows from the current selection.
                folders.Items[0].Selected = true;
                Call(panel, "ctxMain_Opening", null, new CancelEventArgs());
                // Available and Enabled are checked separately: resume is offered for the paused
                // folder, but it cannot be clicked here.
                Assert.True(Field<ToolStripMenuItem>(panel, "resumeBackupsForThisFolderToolStripMenuItem").Available);
                Assert.False(Field<ToolStripMenuItem>(panel, "resumeBackupsForThisFolderToolStripMenuItem").Enabled);
                form.Close();
            }
        }

        /// <summary>
        /// TwoBackups changes a.txt and adds d.txt in SourceB before the second backup.
        /// </summary>
        [Fact]
        public void HistoryReportListsEachBackupAndOpensTheFilesItChanged()
        {
            using (EngineHarness h = new EngineHarness(ModuleName: "Main Module"))
            {
                h.TwoBackups(EngineHarness.SourceB + "/d.txt");
                HistoryControl history = new HistoryControl();
                Form form = Show(history);
                history.Reload();
                ListView rows = Field<ListView>(history, "lstReport");
                Assert.Equal(2, rows.Items.Count);
                Assert.Equal("All other folders", rows.Items[0].SubItems[1].Text);
                // Row 0 must be the second backup, because only that backup changed a.txt. So the
                // report lists the newest backup first.
                rows.Items[0].Selected = true;
                Call(history, "lstReport_DoubleClick", rows, EventArgs.Empty);
                // The double-click opens the changed-files window modelessly. Single requires
                // exactly one such window to be open.
                frmChangedFilesForBackup changed = Application.OpenForms.OfType<frmChangedFilesForBackup>().Single();
                string[] lines = Field<ListView>(changed, "lstChanges").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray();
                Assert.Contains(lines, l => l.Contains("changed the file '" + EngineHarness.SourceA + "/a.txt'"));
                Assert.Contains(lines, l => l.Contains("the file '" + EngineHarness.SourceB + "/d.txt'"));
                changed.Close();
                form.Close();
            }
        }

        /// <summary>
        /// Changes the history limit in the module's settings and checks it in both the running
        /// engine and the saved master file.
        /// </summary>
        [Fact]
        public void AdvancedSettingsSaveTheChangedHistoryLimitInTheEngine()
        {
            using (EngineHarness h = new EngineHarness(ModuleName: "Main Module"))
            {
                MainSettingsControl settings = new MainSettingsControl();
                Form form = Show(settings);
                settings.Reload();
                ModuleSettingsControl module = Field<Dictionary<string, ModuleSettingsControl>>(settings, "moduleControlList")["Main Module"];
                Field<NumericUpDown>(module, "numDays").Value = 30;
                Assert.True(settings.UnsavedChanges);
                Answering(null, () => Call(settings, "btnSave_Click", null, EventArgs.Empty));
                Assert.False(settings.UnsavedChanges);
                // Both the engine's in-memory module and the master document read back from disk
                // hold 30, so saving reaches the running engine and persists.
                Assert.Equal(30, h.Module.InternalModule.Details.TrimSnapshotsTime);
                XMLMaster master;
                XMLMasterFile.GetDocument(out master);
                Assert.Equal(30, master.ModuleList[0].Details.TrimSnapshotsTime);
                form.Close();
            }
        }

        /// <summary>
        /// Only the success box is ticked, so the saved settings should notify on success and not
        /// on failure.
        /// </summary>
        [Fact]
        public void MailSettingsAreSavedForTheMailLibraryAndSendATestMail()
        {
            using (EngineHarness h = new EngineHarness())
            using (SmtpServer smtp = new SmtpServer())
            {
                MailNotificationSettingsControl mail = new MailNotificationSettingsControl();
                Form form = Show(mail);
                mail.LoadSettings();
                Field<CheckBox>(mail, "chkSuccess").Checked = true;
                Field<TextBox>(mail, "txtServer").Text = "127.0.0.1";
                Field<TextBox>(mail, "txtPort").Text = SmtpServer.Port.ToString();
                Field<TextBox>(mail, "txtFrom").Text = "backup@example.com";
                Field<TextBox>(mail, "txtRecipients").Text = "me@example.com";
                Field<TextBox>(mail, "txtPassword").Text = "secret";
                Assert.True(mail.UnsavedChanges);
                Answering(null, () => Field<Button>(mail, "btnSave").PerformClick());
                // The settings are read back from the file in the master folder's MailNotification
                // subfolder, as the mail library reads them.
                XMLNotificationSettings saved = XMLNotificationSettings.Deserialize(Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification", "XMLMailNotificationSettings.dat"));
                Assert.True(saved.NotifySuccess && !saved.NotifyFailure);
                Assert.Equal(SmtpServer.Port, saved.SmtpPort);
                // The password is stored encrypted, and DecryptPassword recovers the text typed
                // in.
                Assert.Equal("secret", XMLNotificationSettings.DecryptPassword(saved.SmtpPasswordEncrypted));

                Answering(null, () =>
                {
                    Field<Button>(mail, "btnTest").PerformClick();
                    // btnTest stays disabled while the test mail is being sent. Pumping inside
                    // Answering lets the result dialog be accepted when it appears.
                    Assert.True(Pump(() => Field<Button>(mail, "btnTest").Enabled));
                });
                Assert.True(smtp.WaitFor("test email from", 10));
                // The running engine mails its next result with the new settings.
                MailNotificationTests.EndWaitBetweenMails();
                h.Backup();
                Assert.True(smtp.WaitFor("First Backup", 40));
                form.Close();
            }
        }

        /// <summary>
        /// Both drives are set through dialogs, a sync is run, and the daily sync time is checked
        /// after the window closes.
        /// </summary>
        [Fact]
        public void DriveManagerChoosesBothDrivesSyncsNowAndKeepsTheDailyTime()
        {
            using (EngineHarness h = new EngineHarness(ModuleName: "Main Module"))
            {
                h.Backup();
                string mirror = EngineHarness.Root + "/mirror";
                Directory.CreateDirectory(mirror);
                frmDriveManager manager = new frmDriveManager();
                manager.Show();
                // Each drive is given as a path through the network path dialog of the drive chooser.
                Func<string, Action<Form>> choose = path => f =>
                {
                    // The drive selector's network-path button opens frmAddNetworkPath. Answering
                    // meets that dialog on a later tick, where its path box is filled in and
                    // accepted.
                    if (f is frmAddNetworkPath)
                    {
                        Field<TextBox>(f, "txtPath").Text = path;
                    }
                    else if (f is DriveSelectorBase)
                    {
                        f.Controls.OfType<Button>().Single(b => b.Text.StartsWith("Back up to a network path")).PerformClick();
                    }
                };
                Answering(choose(EngineHarness.Dest), () => Field<Button>(manager, "btnSelectDrive").PerformClick());
                Answering(choose(mirror), () => Field<Button>(manager, "btnSelectSecondDrive").PerformClick());
                // The engine's live master object is read, so the choices are seen as the engine
                // holds them, not only as the manager wrote them.
                XMLMaster master = Field<XMLMaster>(h.Engine, "xMaster");
                Assert.Equal(EngineHarness.Dest, master.UNCBackupPath);
                Assert.Equal(mirror, master.rDeviceName);

                Answering(null, () => Field<Button>(manager, "btnSyncNow").PerformClick());
                // Pumps until exactly one a.txt exists anywhere under the mirror folder, which
                // means the sync copied the backup.
                Assert.True(Pump(() => Directory.GetFiles(mirror, "a.txt", SearchOption.AllDirectories).Length == 1));
                Field<DateTimePicker>(manager, "dtSyncTime").Value = new DateTime(2000, 1, 1, 21, 30, 0);
                manager.Close();
                // Hour and minute are checked only after Close, so the picked time is stored when
                // the window closes. The picker's date part is not checked.
                Assert.Equal(21, master.rFrequencyHour);
                Assert.Equal(30, master.rFrequencyMinute);
            }
        }

        /// <summary>
        /// Debug mode is switched on by creating the DEBUGINSTRUCTIONS and TESTHARNESS folders in
        /// the master path before the harness window opens.
        /// </summary>
        [Fact]
        public void TestHarnessBrowsesAnOlderSnapshotDownToAFileAndPreviewsItsVersions()
        {
            using (EngineHarness h = new EngineHarness())
            {
                // A script, so that this host can open the stored version as the harness asks, in a
                // folder whose name has a dot; and a folder that only history keeps.
                string tool = EngineHarness.SourceA + "/v1.2/tool.sh";
                Directory.CreateDirectory(EngineHarness.SourceA + "/v1.2");
                File.WriteAllText(tool, "#!/bin/sh\n");
                Process.Start("chmod", "+x " + tool).WaitForExit();
                Directory.CreateDirectory(EngineHarness.SourceA + "/gone");
                File.WriteAllText(EngineHarness.SourceA + "/gone/g.txt", "g");
                h.Backup();
                File.AppendAllText(tool, "true\n");
                Directory.Delete(EngineHarness.SourceA + "/gone", true);
                Thread.Sleep(1500);
                h.Backup();
                Directory.CreateDirectory(XMLMasterFile.GetMasterPath() + "/DEBUGINSTRUCTIONS");
                Directory.CreateDirectory(XMLMasterFile.GetMasterPath() + "/TESTHARNESS");
                Assert.True(Wormhole.Manager.Debugger.DebugController.IsDebugMode());

                Wormhole.Manager.TestHarness.frmTestHarness harness = new Wormhole.Manager.TestHarness.frmTestHarness();
                harness.Show();
                ListView history = Field<ListView>(harness, "lstHistory");
                ListView files = Field<ListView>(harness, "lstFiles");
                // The two history rows are the two backups.
                Assert.Equal(2, history.Items.Count);
                // The live file is opened in NOW mode, then the older snapshot is chosen.
                string opened = "";
                // In NOW mode each list item is named by its full path. For example, the first
                // step selects "/tmp", then "/tmp/wh-test", and so on until the last double-click
                // opens tool.sh itself.
                foreach (string name in tool.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    opened += "/" + name;
                    files.Items.Cast<ListViewItem>().Single(i => i.Text == opened).Selected = true;
                    Call(harness, "lstFiles_DoubleClick", null, EventArgs.Empty);
                }
                history.Items[1].Selected = true;
                string[] shown = null;
                // Prepare captures the item texts only from the file preview dialog and keeps the
                // earlier value for any other dialog.
                Answering(f => shown = f is Wormhole.Manager.TestHarness.frmFilePreview ? Field<ListView>(f, "listView1").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray() : shown, () => Call(harness, "lstHistory_DoubleClick", null, EventArgs.Empty));
                Assert.StartsWith("HISTORY (", Field<TextBox>(harness, "txtSnapshot").Text);
                Assert.Single(shown);
                Assert.Contains("tool.sh-", shown[0]);
                // Back climbs one folder at a time up to the root, each listing the folder it left.
                for (string path = tool; path != ""; )
                {
                    string name = path.Substring(path.LastIndexOf('/') + 1);
                    path = path.Substring(0, path.LastIndexOf('/'));
                    Call(harness, "btnBack_Click", null, EventArgs.Empty);
                    Assert.Equal(path == "" ? "\\" : path, Field<TextBox>(harness, "txtLocation").Text);
                    Assert.Contains(files.Items.Cast<ListViewItem>(), i => i.Text == name);
                }
                // The latest copy browses down to the folder that only history keeps.
                history.Items[1].Selected = false;
                history.Items[0].Selected = true;
                Call(harness, "lstHistory_DoubleClick", null, EventArgs.Empty);
                // In snapshot mode items carry only the folder name, not the full path. The gone
                // folder was deleted before the second backup, yet it is still reachable and lists
                // its g.txt.
                foreach (string name in (EngineHarness.SourceA + "/gone").Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    files.SelectedItems.Clear();
                    files.Items.Cast<ListViewItem>().Single(i => i.Text == name).Selected = true;
                    Call(harness, "lstFiles_DoubleClick", null, EventArgs.Empty);
                }
                Assert.Equal("g.txt", files.Items.Cast<ListViewItem>().Single().Text);
                harness.Close();
            }
        }
    }
}

