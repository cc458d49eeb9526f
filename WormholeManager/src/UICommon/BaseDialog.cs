using System;
using System.Drawing;
using System.Windows.Forms;
using Wormhole.Common;

namespace Wormhole.UICommon
{
    /// <summary>
    /// Base of the manager's small dialogs: a fixed window whose controls are stacked from the top
    /// and which ends in an OK and a Cancel button.
    /// </summary>
    public class BaseDialog : Form
    {
        protected Button btnOK;
        protected Button btnCancel;
        private int nextTop = 12;

        /// <summary>
        /// Creates an empty dialog; SetupDialog gives it its title and width.
        /// </summary>
        public BaseDialog()
        {
            btnOK = new Button();
            btnCancel = new Button();
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Font = new Font("Microsoft Sans Serif", 8.25F);
            try
            {
                Icon = ProductBrandManager.ProductIcon;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the title and the client width.
        /// </summary>
        protected void SetupDialog(string Title, int Width)
        {
            Text = Title;
            ClientSize = new Size(Width, 100);
        }

        /// <summary>
        /// Adds a wrapping label across the dialog.
        /// </summary>
        protected Label AddLabel(string Text)
        {
            Label label = new Label();
            label.Text = Text;
            label.AutoSize = false;
            int width = ClientSize.Width - 24;
            label.Size = new Size(width, label.GetPreferredSize(new Size(width, 0)).Height + 4);
            return AddControl(label, 12, label.Height);
        }

        /// <summary>
        /// Adds a control at the given indent below the previous one.
        /// </summary>
        protected T AddControl<T>(T Item, int Left, int Height) where T : Control
        {
            Item.Location = new Point(Left, nextTop);
            Item.Size = new Size(ClientSize.Width - 12 - Left, Height);
            Controls.Add(Item);
            nextTop += Height + 6;
            return Item;
        }

        /// <summary>
        /// Adds a check box or radio button with the given text.
        /// </summary>
        protected T AddOption<T>(T Item, string Text, int Left) where T : ButtonBase
        {
            Item.Text = Text;
            return AddControl(Item, Left, 22);
        }

        /// <summary>
        /// Adds a text box, read-only or editable.
        /// </summary>
        protected TextBox AddTextBox(string Text, int Left)
        {
            TextBox box = new TextBox();
            box.Text = Text;
            return AddControl(box, Left, 20);
        }

        /// <summary>
        /// Places the buttons under the last control and sizes the dialog to fit.
        /// </summary>
        protected void FinishLayout()
        {
            nextTop += 6;
            btnCancel.Location = new Point(ClientSize.Width - 12 - btnCancel.Width, nextTop);
            btnOK.Location = new Point(btnCancel.Left - 6 - btnOK.Width, nextTop);
            ClientSize = new Size(ClientSize.Width, nextTop + btnOK.Height + 12);
        }
    }
}
