/*
 * Shows file search results as rows in a ListView and lets the user open one of them. AddResult
 * turns each ResultObject into a row with original name, relative source path, readable size, last
 * write time and snapshot time, and writes those derived values back onto the ResultObject kept in
 * the row's Tag. Double-clicking a row reads that Tag back, sets UISystemController.StartupPath
 * and ActiveSnapshot, then raises ResultSelected. Header clicks flip a "1"/"2" marker kept in each
 * column's Tag to choose an ascending or descending string or DateTime comparer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Wormhole.Common;
using Wormhole.Common.Properties;
using Wormhole.Interface;
using Wormhole.SystemController;
using Wormhole.UICommon;

namespace Wormhole.Manager.ControlPanel
{
    public partial class frmSearchResultsPanel : Form
    {
        #region // Events
        /// <summary>
        /// Path receives the OriginalPath worked out in AddResult, with the backup root removed and
        /// the drive colon restored, not the path of the backup copy.
        /// </summary>
        public delegate void OnResultSelected(XMLModule XModule, XMLInclude XInclude, string Path);
        public event OnResultSelected ResultSelected;
        public event EventHandler PanelClosing;
        public event EventHandler SearchStopped;
        #endregion

        #region // Public Properties
        /// <summary>
        /// Read from the list itself, so ClearResults brings it back to zero.
        /// </summary>
        public int ResultsCount
        {
            get { return lstResults.Items.Count; }
        }
        #endregion

        #region // Constructor
        public frmSearchResultsPanel()
        {
            InitializeComponent();
            // Set after InitializeComponent, so it replaces the icon loaded from the form's
            // resources.
            Icon = ProductBrandManager.ProductIcon;
            // On an empty list this takes the null-Tag branch: an ascending name comparer is set
            // and column 0 gets Tag "1". Rows added later are kept in name order, and the first
            // click on the Name header switches to descending.
            SortColumn(lstResults, 0);
        }
        #endregion

        #region // Public Methods
        public void ClearResults()
        {
            lstResults.Items.Clear();
        }

        /// <summary>
        /// resObject.FInfo must not be null; it is read before any try block.
        /// </summary>
        public void AddResult(ResultObject resObject)
        {
            FileInfo file = resObject.FInfo;

            bool bHistory = false;            
            string sFName = "";
            string sFPath = "";
            string sSnapshot = "";
            string sFSize = "";

            DateTime? dSnapshot = null;

            // A history file name ends with one separator, a 19-character timestamp and a
            // 4-character extension. So the last 24 characters are stripped to get the name, and
            // the 19 characters that start 23 from the end are the timestamp.
            if ((file.Name.EndsWith(".alt", StringComparison.CurrentCultureIgnoreCase) == true) || (file.Name.EndsWith(".dlt", StringComparison.CurrentCultureIgnoreCase) == true))
            {
                sFName = file.Name.Substring(0, file.Name.Length - 24);
                sFPath = file.FullName.Substring(0, file.FullName.Length - 24);

                // The year comes from characters 0-3, the month from 5-6, the day from 8-9, the
                // hour from 11-12, the minute from 14-15 and the second from 17-18, so one
                // separator at 4, 7, 10, 13 and 16 is skipped. A shorter name or non-digits there
                // makes Substring or int.Parse throw out of AddResult, since this part is outside
                // the try.
                string sSnap = file.Name.Substring(file.Name.Length - 23, 19);
                dSnapshot = new DateTime(int.Parse(sSnap.Substring(0, 4)), int.Parse(sSnap.Substring(5, 2)), int.Parse(sSnap.Substring(8, 2)), int.Parse(sSnap.Substring(11, 2)), int.Parse(sSnap.Substring(14, 2)), int.Parse(sSnap.Substring(17, 2)));
                // Formatted in the current culture; the DateTime comparers parse it back with
                // TryParse in the same culture.
                sSnapshot = dSnapshot.ToString();

                bHistory = true;
            }
            else
            {
                sFName = file.Name;
                sFPath = file.FullName;

                // This text does not parse as a date, so the DateTime comparers treat it as
                // DateTime.MaxValue and put these rows after every dated row when ascending.
                sSnapshot = "Latest Backup";

                bHistory = false;
            }

            // The tests are strictly greater than, so exactly 1024 bytes shows "1024 Bytes". For
            // example, 1,572,864 bytes is above 1024^2 and shows "1.5 MB".
            if (file.Length > Math.Pow(1024, 3))
            {
                double fSize = (double)file.Length / 1024 / 1024 / 1024;
                fSize = Math.Round(fSize, 2);
                sFSize = fSize.ToString() + " GB";
            }
            else if (file.Length > Math.Pow(1024, 2))
            {
                double fSize = (double)file.Length / 1024 / 1024;
                fSize = Math.Round(fSize, 2);
                sFSize = fSize.ToString() + " MB";
            }
            else if (file.Length > Math.Pow(1024, 1))
            {
                double fSize = (double)file.Length / 1024;
                fSize = Math.Round(fSize, 2);
                sFSize = fSize.ToString() + " KB";
            }
            else
                sFSize = file.Length.ToString() + " Bytes";

            string sRealBackupPath = "";
            string sRealHistoryPath = "";

            // If any step throws, sFPath keeps the full path of the backup file and the row is
            // still added.
            try
            {
                sRealBackupPath = SystemController.SystemController.Instance.GetGlobalDestinationPath(SystemController.SystemController.Instance.GetUNCPath(), SystemController.SystemController.Instance.GetProcessID(), SystemController.SystemController.Instance.GetProcessName(), SystemController.SystemController.Instance.GetDestinationFolder());
                sRealBackupPath = sRealBackupPath + @"\" + resObject.XModule.ModuleName + @"\" + FileNames.Default.LATEST_DIR;

                sRealHistoryPath = SystemController.SystemController.Instance.GetGlobalDestinationPath(SystemController.SystemController.Instance.GetUNCPath(), SystemController.SystemController.Instance.GetProcessID(), SystemController.SystemController.Instance.GetProcessName(), SystemController.SystemController.Instance.GetDestinationFolder());
                sRealHistoryPath = sRealHistoryPath + @"\" + resObject.XModule.ModuleName + @"\" + FileNames.Default.HISTORY_DIR;

                // Both the latest and history roots are removed, because a result can lie under
                // either. GetFullPath normalises the roots so they match the form used in
                // FileInfo.FullName.
                sFPath = sFPath.Replace(Path.GetFullPath(sRealBackupPath), "");
                sFPath = sFPath.Replace(Path.GetFullPath(sRealHistoryPath), "");

                // Once the root is removed, a path such as "\C\Docs\a.txt" becomes "C\Docs\a.txt".
                // The step below then gives "C:\Docs\a.txt".
                if (sFPath.StartsWith(@"\"))
                    sFPath = sFPath.Substring(1, sFPath.Length - 1);

                // A really hacky way to put back the ":". But it works if the source started with Drive: // 
                if (sFPath.IndexOf(@"\") == 1)
                    sFPath = sFPath.Insert(1, ":");
            }
            catch
            {
            }

            // Stored on the object, so the double-click handler takes these values from the Tag
            // rather than from the row's text.
            resObject.History = bHistory;
            resObject.SnapshotTime = dSnapshot;
            resObject.OriginalName = sFName;
            resObject.OriginalPath = sFPath;

            // Image 0 is the file icon. Subitems follow the designer's column order (name, path,
            // size, last modified, backup time), and SortColumn relies on that order for indices 3
            // and 4.
            ListViewItem item = lstResults.Items.Add(sFName, 0);
            item.Tag = resObject;
            item.SubItems.Add(sFPath);
            item.SubItems.Add(sFSize);
            item.SubItems.Add(file.LastWriteTime.ToString());
            item.SubItems.Add(sSnapshot);

            if (bHistory == false)
                item.ForeColor = Color.Black;
            else
                item.ForeColor = Color.DimGray;
        }
        #endregion

        #region // Private Class

        /// <summary>
        /// Ascending string comparer for one column. If x has no subitem at that column it returns
        /// 1 without looking at y, and any exception also gives 1.
        /// </summary>
        class ListViewItemComparer : System.Collections.IComparer
        {
            private int col;
            public ListViewItemComparer()
            {
                col = 0;
            }
            public ListViewItemComparer(int column)
            {
                col = column;
            }
            public int Compare(object x, object y)
            {
                try
                {
                    if ((((ListViewItem)x).SubItems.Count <= col))
                    {
                        return 1;
                    }

                    return string.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text);
                }
                catch
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// The parameters are declared as (y, x), so the same body as the ascending comparer
        /// returns the reverse order. The subitem count check therefore runs on the second
        /// argument.
        /// </summary>
        class ListViewItemComparerDesc : System.Collections.IComparer
        {
            private int col;
            public ListViewItemComparerDesc()
            {
                col = 0;
            }
            public ListViewItemComparerDesc(int column)
            {
                col = column;
            }
            public int Compare(object y, object x)
            {
                try
                {
                    if ((((ListViewItem)x).SubItems.Count <= col))
                    {
                        return 1;
                    }

                    return string.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text);
                }
                catch
                {
                    return 1;
                }
            }
        }
        
        /// <summary>
        /// Parses both cells as dates. Text that does not parse becomes DateTime.MaxValue, so
        /// "Latest Backup" rows sort last ascending.
        /// </summary>
        class ListViewItemComparerDateTime : System.Collections.IComparer
        {
            private int col;
            public ListViewItemComparerDateTime()
            {
                col = 0;
            }
            public ListViewItemComparerDateTime(int column)
            {
                col = column;
            }
            public int Compare(object x, object y)
            {
                try
                {
                    if ((((ListViewItem)x).SubItems.Count <= col))
                    {
                        return 1;
                    }

                    DateTime x_DateTime;
                    DateTime y_DateTime;

                    if (DateTime.TryParse(((ListViewItem)x).SubItems[col].Text, out x_DateTime) == false)
                        x_DateTime = DateTime.MaxValue;
                    if (DateTime.TryParse(((ListViewItem)y).SubItems[col].Text, out y_DateTime) == false)
                        y_DateTime = DateTime.MaxValue;

                    return DateTime.Compare(x_DateTime, y_DateTime);
                }
                catch
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// Swaps x and y in the signature like the string version, so undated rows come first.
        /// </summary>
        class ListViewItemComparerDateTimeDesc : System.Collections.IComparer
        {
            private int col;
            public ListViewItemComparerDateTimeDesc()
            {
                col = 0;
            }
            public ListViewItemComparerDateTimeDesc(int column)
            {
                col = column;
            }
            public int Compare(object y, object x)
            {
                try
                {
                    if ((((ListViewItem)x).SubItems.Count <= col))
                    {
                        return 1;
                    }

                    DateTime x_DateTime;
                    DateTime y_DateTime;

                    if (DateTime.TryParse(((ListViewItem)x).SubItems[col].Text, out x_DateTime) == false)
                        x_DateTime = DateTime.MaxValue;
                    if (DateTime.TryParse(((ListViewItem)y).SubItems[col].Text, out y_DateTime) == false)
                        y_DateTime = DateTime.MaxValue;

                    return DateTime.Compare(x_DateTime, y_DateTime);
                }
                catch
                {
                    return 1;
                }
            }
        }
        #endregion

        #region // Private Methods

        /// <summary>
        /// SearchStopped is raised before PanelClosing. The form is then made transparent and
        /// hidden; the Activated and Deactivate handlers only restore opacity while it is visible.
        /// </summary>
        private void btnCloseSearch_Click(object sender, EventArgs e)
        {
            if (SearchStopped != null)
                SearchStopped(this, new EventArgs());

            if (PanelClosing != null)
                PanelClosing(this, new EventArgs());

            Opacity = 0.0;
            Hide();
        }

        // When an item is double clicked we notify the parent so it can open the next Explorer View  
        private void lstResults_DoubleClick(object sender, EventArgs e)
        {
            // MultiSelect is off, so this only rules out an empty selection.
            if (lstResults.SelectedItems.Count == 1)
            {
                ResultObject result = (ResultObject)lstResults.SelectedItems[0].Tag;
                string originalPath = result.OriginalPath;
                // OriginalPath must contain a separator, or LastIndexOfAny returns -1 and
                // Substring throws. For example, "C:\Docs\a.txt" gives "C:\Docs".
                string futurepath = originalPath.Substring(0, originalPath.LastIndexOfAny(new char[] { '\\', '/' }));

                // Set before ResultSelected is raised, so handlers see the new folder.
                UISystemController.StartupPath = futurepath;

                XMLResultsCollection resultsCol = new XMLResultsCollection();
                SystemController.SystemController.Instance.GetSnapshotList(out resultsCol, result.XModule.ModuleName, -1);
                // Reversed before either branch runs, so the fallback below takes what was the
                // last entry as returned.
                resultsCol.ResultsList.Reverse();

                // IF we are looking for a history item we need to select the right snapshot for branchdisplayview
                if (result.History == true && result.SnapshotTime != null)
                {
                    // go through snapshots till the correct is found
                    foreach (XMLResults res in resultsCol.ResultsList)
                    {
                        // Snapshot times are cut to whole seconds because the time parsed from the
                        // file name has only second precision. If no snapshot matches,
                        // ActiveSnapshot keeps its previous value.
                        if (new DateTime(res.SnapshotTime.Year, res.SnapshotTime.Month, res.SnapshotTime.Day, res.SnapshotTime.Hour, res.SnapshotTime.Minute, res.SnapshotTime.Second) == result.SnapshotTime.Value)
                        {
                            UISystemController.ActiveSnapshot = res;
                            break;
                        }
                    }
                }
                else
                {
                    // Select the latest - it's the first item in the list
                    if (resultsCol.ResultsList.Count > 0)
                        UISystemController.ActiveSnapshot = resultsCol.ResultsList[0];
                }

                if (ResultSelected != null)
                {
                    // Passes the file's own path, not the folder stored in StartupPath.
                    ResultSelected(result.XModule, result.XModuleInclude, originalPath);
                }
            }
        }

        #region // Mouse and Focus Events

        private void pnlSep_MouseEnter(object sender, EventArgs e)
        {
        }

        private void pnlSep_MouseLeave(object sender, EventArgs e)
        {
        }

        private void pnlSep_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// The designer starts the form at opacity 0. Any activation or deactivation while shown
        /// makes it opaque; a hidden form stays transparent.
        /// </summary>
        private void frmSearchResultsPanel_Activated(object sender, EventArgs e)
        {
           if(this.Visible)
            Opacity = 1.0;
        }

        private void frmSearchResultsPanel_Deactivate(object sender, EventArgs e)
        {
            if (this.Visible)
                Opacity = 1.0;
        }
        #endregion

        /// <summary>
        /// Grows the panel. btnUp starts hidden in the designer, so the two buttons take turns
        /// being shown.
        /// </summary>
        private void btnDown_Click(object sender, EventArgs e)
        {
            Height = 300;

            btnDown.Visible = false;
            btnUp.Visible = true;
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
            // 106 matches the designer's ClientSize, and with no border Height equals client
            // height.
            Height = 106;

            btnDown.Visible = true;
            btnUp.Visible = false;
        }

        private void lstResults_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            ListView myListView = (ListView)sender;
            SortColumn(myListView, e.Column);
        }
        
        /// <summary>
        /// A Tag of "" or "1" switches to descending and sets "2"; any other non-null Tag goes
        /// ascending with "1". A null Tag goes ascending. Index 2 (Size) matches no branch, so the
        /// current sorter stays. Setting ListViewItemSorter makes the list sort again.
        /// </summary>
        private void SortColumn(ListView listView, int ColumnIndex)
        {
            try
            {
                // Name or Path Column
                if (ColumnIndex == 0 || ColumnIndex == 1)
                {

                    if (listView.Columns[ColumnIndex].Tag != null)
                    {
                        if (listView.Columns[ColumnIndex].Tag.ToString() == "" ||
                        listView.Columns[ColumnIndex].Tag.ToString() == "1")
                        {
                            listView.ListViewItemSorter = new ListViewItemComparerDesc(ColumnIndex);
                            listView.Columns[ColumnIndex].Tag = "2";
                        }
                        else
                        {
                            listView.ListViewItemSorter = new ListViewItemComparer(ColumnIndex);
                            listView.Columns[ColumnIndex].Tag = "1";
                        }
                    }
                    else // tag was empty, 
                    {
                        listView.ListViewItemSorter = new ListViewItemComparer(ColumnIndex);
                        listView.Columns[ColumnIndex].Tag = "1";
                    }
                }
                else if (ColumnIndex == 3 || ColumnIndex == 4) // Last Modified or Backup Time Columns
                {

                    if (listView.Columns[ColumnIndex].Tag != null)
                    {
                        if (listView.Columns[ColumnIndex].Tag.ToString() == "" ||
                        listView.Columns[ColumnIndex].Tag.ToString() == "1")
                        {
                            listView.ListViewItemSorter = new ListViewItemComparerDateTimeDesc(ColumnIndex);
                            listView.Columns[ColumnIndex].Tag = "2";
                        }
                        else
                        {
                            listView.ListViewItemSorter = new ListViewItemComparerDateTime(ColumnIndex);
                            listView.Columns[ColumnIndex].Tag = "1";
                        }
                    }
                    else // tag was empty, 
                    {
                        listView.ListViewItemSorter = new ListViewItemComparerDateTime(ColumnIndex);
                        listView.Columns[ColumnIndex].Tag = "1";
                    }
                }
            }
            catch(Exception ex)
            {
                // Sort failures are logged and swallowed, so a header click never throws to the
                // caller.
                UICommon.UILogProvider.WriteToLog("frmSearchResultsPanel - SortColumn - Cannot Sort Column.");
                UICommon.UILogProvider.WriteToLog(ex.Message);
            }
        }
        #endregion
    }
}
