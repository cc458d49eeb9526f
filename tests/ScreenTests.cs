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
        private static FieldInfo FieldOf(Type Type, string Name)
        {
            FieldInfo field = null;
            for (; field == null && Type != null; Type = Type.BaseType)
            {
                field = Type.GetField(Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            }
            return field;
        }

        private static T Field<T>(object Owner, string Name)
        {
            return (T)FieldOf(Owner.GetType(), Name).GetValue(Owner);
        }

        private static void Call(object Owner, string Name, params object[] Args)
        {
            Type type = Owner.GetType();
            MethodInfo method = null;
            for (; method == null; type = type.BaseType)
            {
                method = type.GetMethod(Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            }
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
            form.Show();
            return form;
        }

        /// <summary>
        /// Runs the message loop until Done (60 s at most).
        /// </summary>
        private static bool Pump(Func<bool> Done)
        {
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
        private static void Answering(Action<Form> Prepare, Action Action)
        {
            HashSet<Form> answered = new HashSet<Form>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !answered.Contains(f)).ToList())
                {
                    answered.Add(open);
                    if (Prepare != null)
                    {
                        Prepare(open);
                    }
                    if (open.AcceptButton != null)
                    {
                        open.AcceptButton.PerformClick();
                    }
                    else
                    {
                        open.DialogResult = DialogResult.OK;
                    }
                }
            };
            timer.Start();
            try
            {
                Action();
            }
            finally
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// A first backup, then a.txt changed and a new file in a second backup.
        /// </summary>
        private static void TwoBackups(EngineHarness h)
        {
            h.Backup();
            File.WriteAllText(EngineHarness.SourceA + "/a.txt", "version 2");
            File.WriteAllText(EngineHarness.SourceB + "/d.txt", "dee");
            Thread.Sleep(1500);
            h.Backup();
        }

        [Fact]
        public void FolderPanelExcludesAClickedSubfolderAndSaveChangesWhatTheEngineBacksUp()
        {
            using (EngineHarness h = new EngineHarness(ModuleName: "Main Module"))
            {
                h.Backup();
                AddRemoveFolderPanelContainer container = new AddRemoveFolderPanelContainer();
                Form form = Show(container);
                FileSystemBrowser browser = Field<FileSystemBrowser>(Field<Control>(container, "addRemoveFolderPanel1"), "fileSystemBrowser1");
                TreeNode sub = Open(Field<TreeNode>(browser, "myComputerNode").Nodes, EngineHarness.SourceA + "/sub/");
                Assert.True(sub.Checked);
                // What a click on the check box does under Mono.
                typeof(TreeNode).GetField("check_reason", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sub, TreeViewAction.ByMouse);
                sub.Checked = false;
                Assert.False(sub.Checked);
                Assert.True(container.UnsavedChanges);
                Answering(null, () => Call(Field<Control>(container, "addRemoveFolderPanel1"), "btnSave_Click", null, EventArgs.Empty));
                Assert.False(container.UnsavedChanges);

                File.WriteAllText(EngineHarness.SourceA + "/sub/c.txt", "cee");
                File.WriteAllText(EngineHarness.SourceA + "/d.txt", "dee");
                Thread.Sleep(1500);
                h.Backup();
                Assert.True(File.Exists(h.Latest + "/d.txt"));
                Assert.False(File.Exists(h.Latest + "/sub/c.txt"));
                form.Close();
            }
        }

        /// <summary>
        /// Expands the tree down to the node of Path, as a user opens the folders.
        /// </summary>
        private static TreeNode Open(TreeNodeCollection Nodes, string Path)
        {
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

        [Fact]
        public void MailSettingsAreSavedForTheMailLibraryAndSendATestMail()
        {
            using (EngineHarness h = new EngineHarness())
            using (SmtpServer smtp = new SmtpServer())
            {
                MailNotificationSettingsControl mail = new MailNotificationSettingsControl();
                Form form = Show(mail);
                mail.LoadSettings();
                Field<CheckBox>(mail, "chkFailure").Checked = true;
                Field<TextBox>(mail, "txtServer").Text = "127.0.0.1";
                Field<TextBox>(mail, "txtPort").Text = SmtpServer.Port.ToString();
                Field<TextBox>(mail, "txtFrom").Text = "backup@example.com";
                Field<TextBox>(mail, "txtRecipients").Text = "me@example.com";
                Field<TextBox>(mail, "txtPassword").Text = "secret";
                Assert.True(mail.UnsavedChanges);
                Answering(null, () => Field<Button>(mail, "btnSave").PerformClick());
                XMLNotificationSettings saved = XMLNotificationSettings.Deserialize(Path.Combine(XMLMasterFile.GetMasterPath(), "MailNotification", "XMLMailNotificationSettings.dat"));
                Assert.True(saved.NotifyFailure && !saved.NotifySuccess);
                Assert.Equal(SmtpServer.Port, saved.SmtpPort);
                Assert.Equal("secret", XMLNotificationSettings.DecryptPassword(saved.SmtpPasswordEncrypted));

                Answering(null, () =>
                {
                    Field<Button>(mail, "btnTest").PerformClick();
                    Assert.True(Pump(() => Field<Button>(mail, "btnTest").Enabled));
                });
                Assert.True(smtp.WaitFor("test email from", 10));
                form.Close();
            }
        }

    }
}
