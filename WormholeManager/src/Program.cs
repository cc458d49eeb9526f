/*
 * Starts the manager as a notification-area application. Main fixes the working folder and
 * USERPROFILE, installs a handler that logs and shows UI-thread errors, and runs a ManagerContext.
 * The context polls the engine, subscribes to its finished-snapshot event and builds the tray icon
 * and its menu. It then opens the setup wizard when the engine has no modules, or the quick launch
 * panel otherwise. The quick launch panel, control panel and setup wizard are each held in one
 * field and reused while open, and their FormClosed handlers clear that field. Exit sets a flag
 * that stops the wizard's close handler from opening other windows, and it gives up if the control
 * panel stays open.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Wormhole.Common;
using Wormhole.Manager.ControlPanel;
using Wormhole.Manager.Debugger;
using Wormhole.Manager.SetupWizard;
using Wormhole.Manager.TestHarness;
using Wormhole.UICommon;

namespace Wormhole.Manager
{
    /// <summary>
    /// Start of the manager.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the manager in the notification area until the user exits it.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // The data files (WhModuleTypes.xml, RegExHiddenFiles.txt, ...) are read from the
            // working folder, which is the install folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // Windows always sets USERPROFILE, which the wizard reads; some hosts do not.
            if (Environment.GetEnvironmentVariable("USERPROFILE") == null)
            {
                Environment.SetEnvironmentVariable("USERPROFILE", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            }
            Application.EnableVisualStyles();
            // Must run before the first window is created, which happens inside the ManagerContext
            // constructor below.
            Application.SetCompatibleTextRenderingDefault(false);
            // Handles exceptions from UI-thread event handlers. The full exception text, including
            // its stack trace, goes to the log; only the message is shown, and the message loop
            // keeps running.
            Application.ThreadException += delegate (object sender, System.Threading.ThreadExceptionEventArgs e)
            {
                UILogProvider.WriteToLog("Unhandled error: " + e.Exception);
                MessageBox.Show(e.Exception.Message, ProductBrandManager.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            };
            UICommonSystemController.SendErrorUsageReports = Properties.Settings.Default.SendErrorUsageReports;
            // The context has no main form, so closing a window does not end the application; the
            // loop ends only when ManagerContext.Exit calls ExitThread.
            Application.Run(new ManagerContext());
        }
    }

    /// <summary>
    /// The running manager: the tray icon, and the quick launch panel, control panel and setup
    /// wizard it opens. The setup wizard opens by itself while the engine has no modules.
    /// </summary>
    internal class ManagerContext : ApplicationContext
    {
        private NotifyIcon trayIcon;
        private Control invoker;
        private frmQuickLaunch quickLaunch = null;
        private frmControlPanel controlPanel = null;
        private frmSetupWizard setupWizard = null;
        private bool exiting = false;

        /// <summary>
        /// Connects to the engine, shows the tray icon and opens the first window.
        /// </summary>
        public ManagerContext()
        {
            // A hidden control whose handle CreateControl makes on this UI thread, so
            // engine_SnapshotFinished can pass work to that thread through BeginInvoke, whichever
            // thread raises the event.
            invoker = new Control();
            invoker.CreateControl();
            Wormhole.SystemController.SystemController engine = Wormhole.SystemController.SystemController.Instance;
            // Polls once at start-up, before GetModuleList below chooses the first window.
            engine.PollStatus();
            engine.SnapshotFinished += new Wormhole.SystemController.ModuleEventHandler(engine_SnapshotFinished);

            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Quick Launch", null, delegate { ShowQuickLaunch(); });
            menu.Items.Add("Manage...", null, delegate { ShowControlPanel(Mode.Manager); });
            menu.Items.Add("Browse and Restore...", null, delegate { ShowControlPanel(Mode.Browser); });
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Exit", null, delegate { Exit(); });
            trayIcon = new NotifyIcon();
            trayIcon.Icon = ProductBrandManager.ProductIcon;
            trayIcon.Text = ProductBrandManager.ProductName;
            trayIcon.ContextMenuStrip = menu;
            // Only a left click opens quick launch; the right click is left to the
            // ContextMenuStrip.
            trayIcon.MouseClick += delegate (object sender, MouseEventArgs e)
            {
                if (e.Button == MouseButtons.Left)
                {
                    ShowQuickLaunch();
                }
            };
            trayIcon.Visible = true;

            // Start is called on every start-up, but its result matters only when modules exist.
            // The test harness opens beside the quick launch panel and never with the wizard.
            bool debugging = DebugController.Start();
            if (engine.GetModuleList().Count == 0)
            {
                ShowSetupWizard();
            }
            else
            {
                ShowQuickLaunch();
                if (debugging && DebugController.IsDebugMode())
                {
                    new frmTestHarness().Show();
                }
            }
        }

        private void ShowQuickLaunch()
        {
            // IsDisposed also covers a panel that was closed and disposed; otherwise the existing
            // panel is shown and brought forward.
            if (quickLaunch == null || quickLaunch.IsDisposed)
            {
                quickLaunch = new frmQuickLaunch();
                quickLaunch.LaunchControlPanelEvent += delegate { ShowControlPanel(Mode.Manager); };
                quickLaunch.LaunchBrowserEvent += delegate { ShowControlPanel(Mode.Browser); };
                // Both browser events open Browser mode, and their arguments are ignored.
                quickLaunch.NavigateBrowserEvent += delegate { ShowControlPanel(Mode.Browser); };
                quickLaunch.FormClosed += delegate { quickLaunch = null; };
            }
            quickLaunch.Show();
            quickLaunch.Activate();
        }

        /// <summary>
        /// Opens the control panel in the given mode, or the setup wizard while there is no plan.
        /// </summary>
        private void ShowControlPanel(Mode PanelMode)
        {
            // An empty module list sends every request to the setup wizard, whichever mode was
            // asked for.
            if (Wormhole.SystemController.SystemController.Instance.GetModuleList().Count == 0)
            {
                ShowSetupWizard();
                return;
            }
            if (controlPanel == null || controlPanel.IsDisposed)
            {
                // Set before construction because the frmControlPanel constructor reads this mode
                // to choose its first view; an open panel is switched through ShowMode(Mode)
                // instead.
                UISystemController.ControlPanelMode = PanelMode;
                controlPanel = new frmControlPanel();
                controlPanel.FormClosed += delegate { controlPanel = null; };
                controlPanel.Show();
            }
            else
            {
                controlPanel.ShowMode(PanelMode);
            }
            controlPanel.Activate();
        }

        private void ShowSetupWizard()
        {
            if (setupWizard == null || setupWizard.IsDisposed)
            {
                setupWizard = new frmSetupWizard();
                setupWizard.FormClosed += new FormClosedEventHandler(setupWizard_FormClosed);
                setupWizard.Show();
            }
            setupWizard.Activate();
        }

        private void setupWizard_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The result is read before the field is cleared. OK leads to the control panel; any
            // other result leads back to quick launch.
            bool finished = setupWizard.DialogResult == DialogResult.OK;
            setupWizard = null;
            // During Exit no other window is opened.
            if (exiting)
            {
                return;
            }
            if (finished)
            {
                ShowControlPanel(Mode.Manager);
            }
            else
            {
                ShowQuickLaunch();
            }
        }

        /// <summary>
        /// Tells of a finished backup in the tray when the user wants that.
        /// </summary>
        private void engine_SnapshotFinished(object sender, string ModuleName)
        {
            // The setting is read on each event, so a change applies to the next finished backup.
            if (!Properties.Settings.Default.ShowBackupCompletedToolTip)
            {
                return;
            }
            try
            {
                // BeginInvoke queues the balloon on the invoker's thread and returns at once; an
                // exception from queuing is written to the console and dropped. The module named
                // Main Module, which SetupWizardBackupSourceOptions.SaveInput creates, is called
                // "your folders"; any other module is named as it is.
                invoker.BeginInvoke(new MethodInvoker(delegate
                {
                    trayIcon.ShowBalloonTip(5000, ProductBrandManager.ProductName, "The backup of " + (ModuleName == "Main Module" ? "your folders" : ModuleName) + " has finished.", ToolTipIcon.Info);
                }));
            }
            catch (Exception ex)
            {
                Console.WriteLine(">>>>>>>ManagerContext: " + ex.Message);
            }
        }

        private void Exit()
        {
            // Raised before any window closes so setupWizard_FormClosed opens nothing new.
            exiting = true;
            if (controlPanel != null)
            {
                controlPanel.Close();
                // Close runs FormClosing and FormClosed at once. If closing went through,
                // FormClosed has already set the field to null. If FormClosing was cancelled, the
                // field still holds an open form, so exiting is abandoned and the flag reset.
                if (controlPanel != null && !controlPanel.IsDisposed)
                {
                    exiting = false;
                    return;
                }
            }
            if (quickLaunch != null)
            {
                quickLaunch.Close();
            }
            if (setupWizard != null)
            {
                setupWizard.Close();
            }
            // An equal delegate for the same method and target removes the handler added in the
            // constructor.
            Wormhole.SystemController.SystemController.Instance.SnapshotFinished -= new Wormhole.SystemController.ModuleEventHandler(engine_SnapshotFinished);
            trayIcon.Visible = false;
            trayIcon.Dispose();
            // Ends the message loop that Application.Run started in Main.
            ExitThread();
        }
    }
}
