using System.Drawing;
using System.Windows.Forms;
using Wormhole.Common;
using Wormhole.SystemController;

namespace Wormhole.UICommon
{
    /// <summary>
    /// Shows a message the engine link returned: its title as the caption and its text.
    /// </summary>
    public class frmWhDialogBox : BaseDialog
    {
        /// <summary>
        /// Builds the box for the given message; a null message shows a general failure text.
        /// </summary>
        public frmWhDialogBox(MessageEventArgs Message)
        {
            string title = ProductBrandManager.ProductName;
            string text = "The operation could not be completed.";
            if (Message != null)
            {
                if (!string.IsNullOrEmpty(Message.Title))
                {
                    title = Message.Title;
                }
                if (!string.IsNullOrEmpty(Message.Message))
                {
                    text = Message.Message;
                }
            }
            SetupDialog(title, 380);
            PictureBox icon = new PictureBox();
            icon.Image = SystemIcons.Information.ToBitmap();
            icon.SizeMode = PictureBoxSizeMode.CenterImage;
            AddControl(icon, 12, 36).Width = 36;
            AddLabel(text);
            btnCancel.Visible = false;
            CancelButton = btnOK;
            FinishLayout();
            btnOK.Left = btnCancel.Left;
        }
    }
}
