/*
 * Lists given file paths in a one-column grid and colours red the entry equal to the chosen path.
 */
using Wormhole.Common;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Drawing;

namespace Wormhole.Manager.TestHarness
{
    public partial class frmFilePreview : System.Windows.Forms.Form
    {
        
        public frmFilePreview(string [] Files, string Chosen)
        {
            InitializeComponent();
            foreach (string file in Files)
            {
                ListViewItem i = listView1.Items.Add(file);
                // Plain string equality, so the chosen path must match an entry exactly, including
                // letter case, to be highlighted.
                if (file == Chosen)
                    i.ForeColor = System.Drawing.Color.Red;
            }
        }
    }
}
