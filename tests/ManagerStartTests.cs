/*
 * Drives the manager's Windows Forms screens against the engine harness. Covered: whether start-up
 * opens the quick launch or the setup wizard, finishing the wizard, picking a destination folder,
 * reusing an existing plan, and the tool strip Backup Now and Abort buttons. Private members are
 * reached through ScreenTests' reflection helpers. Waits go through LinkTests.PollUntil. The
 * wizard reads the static BackupPlan fields, so tests set them before calling Next and must not
 * rely on values left by other tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Wormhole.Common;
using Wormhole.Manager;
using Wormhole.Manager.BackupModel;
using Wormhole.Manager.ControlPanel;
using Wormhole.Manager.SetupWizard;
using Xunit;

namespace Wormhole.Tests
{
    [Collection("master folder")]
    public class ManagerStartTests
    {
        private static SystemController.SystemController Engine
        {
            get { return SystemController.SystemController.Instance; }
        }

        /// <summary>
        /// Returns the first open form of type T, or null when none is open, so callers can assert
        /// presence as well as absence.
        /// </summary>
        private static T OpenForm<T>() where T : Form
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form is T)
                {
                    return (T)form;
                }
            }
            return null;
        }

        /// <summary>
        /// Starts the manager as Program.Main does, without its message loop; returns its exit.
        /// </summary>
        private static Action StartManager()
        {
            // ManagerContext is not public, so it is created through Activator with nonPublic
            // true. DoEvents lets the forms it shows handle pending messages before the test
            // inspects them. The returned delegate calls the context's Exit so the caller can shut
            // it down between starts.
            object context = Activator.CreateInstance(typeof(frmControlPanel).Assembly.GetType("Wormhole.Manager.ManagerContext"), true);
            Application.DoEvents();
            return () => ScreenTests.Call(context, "Exit");
        }

        /// <summary>
        /// A left click on a painted tool strip button.
        /// </summary>
        private static void Click(Control Button)
        {
            // The point (1,1) lies inside the button. Down and up are raised in that order, as in
            // a real click, through the protected mouse handlers.
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0);
            foreach (string name in new[] { "OnMouseDown", "OnMouseUp" })
            {
                ScreenTests.Call(Button, name, e);
            }
        }

        [Fact]
        public void StartShowsTheQuickLaunchWithTheEvaluationStateAndTheWizardWhenThereIsNoPlan()
        {
            using (EngineHarness h = new EngineHarness())
            {
                Action exit = StartManager();
                frmQuickLaunch quickLaunch = OpenForm<frmQuickLaunch>();
                Assert.NotNull(quickLaunch);
                Assert.Null(OpenForm<frmSetupWizard>());
                Assert.Equal("This evaluation version has expired", quickLaunch.Controls.Find("lblEvaluation", true)[0].Text);
                exit();

                SystemController.MessageEventArgs message;
                // Removing the only module leaves no plan, so the second start is expected to open
                // the wizard and not the quick launch.
                Engine.RemoveModule("Documents", true, out message);
                exit = StartManager();
                Assert.NotNull(OpenForm<frmSetupWizard>());
                Assert.Null(OpenForm<frmQuickLaunch>());
                exit();
            }
        }

        [Fact]
        public void WizardFinishSetsTheDestinationAddsThePlanAndRunsItsFirstBackup()
        {
            using (EngineHarness h = new EngineHarness())
            {
                // The BackupPlan fields are set as the earlier wizard screens would set them: one
                // module "Main Module" over SourceB, a UNC destination folder that already exists,
                // no device and an empty custom root.
                string destination = EngineHarness.Root + "/wizard-dest";
                Directory.CreateDirectory(destination);
                XMLModule module = new XMLModule();
                module.ModuleName = "Main Module";
                module.IncludeList.Add(new XMLInclude { Path = EngineHarness.SourceB });
                BackupPlan.Modules.Clear();
                BackupPlan.Modules.Add(module);
                BackupPlan.IncludeList.Clear();
                BackupPlan.IncludeList.Add(EngineHarness.SourceB);
                BackupPlan.ExcludeList.Clear();
                BackupPlan.Device = null;
                BackupPlan.UncPath = destination;
                BackupPlan.CustomRootPath = "";

                frmSetupWizard wizard = new frmSetupWizard();
                wizard.Show();
                // ShowScreen is private. It jumps straight to the summary screen, where Next
                // finishes the wizard.
                ScreenTests.Call(wizard, "ShowScreen", wizard.SetupWizardBackupSummaryControl);
                wizard.Next();

                Assert.Equal(DialogResult.OK, wizard.DialogResult);
                Assert.Equal(destination, Engine.GetUNCPath());
                Assert.Contains(Engine.GetModuleList(), m => m.ModuleName == "Main Module");
                // The first backup runs after the wizard closes, so the test waits until one
                // snapshot is counted.
                LinkTests.PollUntil(() => Engine.GetSnapshotCount("Main Module") == 1);
                // The file is searched for under the whole destination, and its path must contain
                // the module name.
                Assert.Contains(Directory.GetFiles(destination, "c.txt", SearchOption.AllDirectories), f => f.Contains("Main Module"));
            }
        }

        [Fact]
        public void WizardDestinationFolderChosenOnTheRootDriveIsThePlansFolder()
        {
            using (EngineHarness h = new EngineHarness())
            {
                frmSetupWizard wizard = new frmSetupWizard();
                wizard.Show();
                SetupWizardBackupDestinationOptions step = wizard.SetupWizardBackupDestinationOptionsControl;
                ScreenTests.Call(wizard, "ShowScreen", step);
                ListView devices = (ListView)step.Controls.Find("lstDevices", true)[0];
                ScreenTests.Pump(() => devices.Items.Count > 0);
                // The drive whose DeviceID resolves to "/" is taken as the root drive.
                devices.Items.Cast<ListViewItem>().First(i => i.Tag is LogicalDrive && Path.GetFullPath(((LogicalDrive)i.Tag).DeviceID) == "/").Checked = true;

                // The user opens usr, then share under it, and takes that.
                ScreenTests.Answering(chooser =>
                {
                    TreeNode node = chooser.Controls.OfType<TreeView>().Single().Nodes[0];
                    foreach (string name in new[] { "usr", "share" })
                    {
                        node.Expand();
                        // When a child name is missing, the current node is kept, so the selection
                        // stops at the deepest folder found instead of throwing.
                        node = node.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == name) ?? node;
                    }
                    node.TreeView.SelectedNode = node;
                }, () => ScreenTests.Call(step.Controls.Find("btnChooseFolder", true)[0], "OnClick", EventArgs.Empty));
                step.SaveInput();

                // The chosen folder is stored relative to the drive root, with a backslash
                // separator.
                Assert.Equal("usr\\share", BackupPlan.CustomRootPath);
                wizard.Close();
            }
        }

        [Fact]
        public void WizardKeepingThePlanAtTheDestinationContinuesItsBackups()
        {
            using (EngineHarness h = new EngineHarness())
            {
                // TwoBackups leaves two snapshots of Documents. Restart then replaces the master
                // folder with an empty master document, as on a new install.
                h.TwoBackups(EngineHarness.SourceA + "/new.txt");
                // A new installation: the master folder starts empty.
                h.Restart(() =>
                {
                    Directory.Delete(XMLMasterFile.GetMasterPath(), true);
                    XMLMaster fresh = new XMLMaster { ProcessName = "tester", ProcessID = "1" };
                    XMLMasterFile.SetDocument(ref fresh);
                });
                BackupPlan.Device = null;
                BackupPlan.UncPath = EngineHarness.Dest;
                BackupPlan.CustomRootPath = "";
                frmSetupWizard wizard = new frmSetupWizard();
                wizard.Show();
                ScreenTests.Call(wizard, "ShowScreen", wizard.SetupWizardBackupSummaryControl);
                // The reuse answer is given in the dialog that Next opens, which keeps the plan
                // found at the destination.
                ScreenTests.Answering(keep => ((Button)keep.Controls.Find("btnReuse", true)[0]).PerformClick(), wizard.Next);

                // A count of 3 means the two earlier snapshots are counted together with the new
                // one, not replaced by it.
                LinkTests.PollUntil(() => Engine.GetSnapshotCount("Documents") == 3);
                Assert.Equal(3, h.Results().Count);
                Assert.Equal("version 2", File.ReadAllText(h.Latest + "/a.txt"));
                // The History folder is found by replacing "Latest" in the latest path, and it
                // must hold older copies of a.txt.
                Assert.NotEmpty(Directory.GetFiles(h.Latest.Replace("Latest", "History"), "a.txt-*", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void ToolStripBackupNowAndAbortReachTheEngine()
        {
            using (EngineHarness h = new EngineHarness())
            {
                // The mode is set before the panel is built.
                UISystemController.ControlPanelMode = Mode.Manager;
                frmControlPanel panel = new frmControlPanel();
                panel.Show();
                Click(panel.Controls.Find("btnBackupNow", true)[0]);
                LinkTests.PollUntil(() => Engine.GetSnapshotCount("Documents") == 1);
                Assert.Single(h.Results());

                // 5000 new files make the second backup long enough that it can still be aborted
                // while it runs.
                for (int i = 0; i < 5000; i++)
                {
                    File.WriteAllText(EngineHarness.SourceA + "/sub/f" + i + ".txt", "new");
                }
                Control abort = panel.Controls.Find("btnAbort", true)[0];
                Click(panel.Controls.Find("btnBackupNow", true)[0]);
                // the tool strip offers Abort once the backup runs
                LinkTests.PollUntil(() =>
                {
                    Application.DoEvents();
                    Definitions.Status state = Engine.GetModuleStatus("Documents");
                    // DoEvents lets the tool strip refresh abort.Enabled. The range check relies
                    // on Status values being ordered as stages, inclusive at both ends.
                    return abort.Enabled && state >= Definitions.Status.indexingSource && state <= Definitions.Status.copyingSystemState;
                });
                Click(abort);
                LinkTests.PollUntil(() => h.Results().Count == 2);
                // The second result must exist and must not be Successful, which shows the abort
                // reached the engine.
                Assert.NotEqual(Definitions.OperationResults.Successful, h.Results()[1].SnapshotResult);
                panel.Close();
            }
        }
    }
}
