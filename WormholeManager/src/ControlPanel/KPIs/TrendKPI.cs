/*
 * Draws a 31-day trend chart of backup activity for one backup folder or for several.
 * Snapshot-finished events, folder and report menu clicks, and first load all call
 * LoadChart(true), which runs a BackgroundWorker to fetch snapshots, group them per module per day
 * and merge them into finalGroupedResults. When the worker completes, the handler builds one chart
 * series from that dictionary for the report chosen in cmbReports. Resizing redraws from the
 * cached dictionary without fetching again, because LoadChart(false) calls the completion handler
 * directly with a successful result. moduleList and finalGroupedResults are shared between the UI
 * thread and the worker.
 */
using System;
using System.Windows.Forms;
using Wormhole.UICommon;
using Wormhole.Common;
using System.Collections.Generic;
using System.Drawing;

namespace Wormhole.Manager.ControlPanel.KPIs
{
    public partial class TrendKPI : UserControl
    {
        /// <summary>
        /// Per-day totals keyed by date at midnight, merged across every module that was processed.
        /// DoWork fills it and the completion handler reads it, so a redraw always shows the last
        /// finished fetch.
        /// </summary>
        Dictionary<DateTime, XMLResults> finalGroupedResults = new Dictionary<DateTime, XMLResults>();
        /// <summary>
        /// Module list cached by the last LoadModuleList call. DoWork uses its Count to decide
        /// whether "All Folders" means one module or several.
        /// </summary>
        private List<XMLModule> moduleList = new List<XMLModule>();

        Font regFont = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular);

        /// <summary>
        /// Subscribes to snapshot events and fills the folder menu before the control is shown. The
        /// first chart fetch waits for the Load event.
        /// </summary>
        public TrendKPI()
        {
            InitializeComponent();

            this.RegisterSystemControllerEventHandlers();
            this.chart1.Application = "YOUR_DOTNETCHARTING_LICENSE_KEY";
            this.LoadModuleList();
        }

        /// <summary>
        /// Every finished snapshot, whether or not it had errors, triggers a full refresh of the
        /// chart.
        /// </summary>
        public void RegisterSystemControllerEventHandlers()
        {
            Wormhole.SystemController.SystemController.Instance.SnapshotFinished += new Wormhole.SystemController.ModuleEventHandler(this.Instance_SnapshotFinished);
            Wormhole.SystemController.SystemController.Instance.SnapshotFinishedWithErrors += new Wormhole.SystemController.ModuleEventHandler(this.Instance_SnapshotFinishedWithErrors);
        }

        /// <summary>
        /// Until this is called, the SystemController singleton's events hold a reference to this
        /// control. Removing a newly created delegate works because delegates compare equal when
        /// they have the same target and method.
        /// </summary>
        public void UnregisterSystemControllerEventHandlers()
        {
            Wormhole.SystemController.SystemController.Instance.SnapshotFinished -= new Wormhole.SystemController.ModuleEventHandler(this.Instance_SnapshotFinished);
            Wormhole.SystemController.SystemController.Instance.SnapshotFinishedWithErrors -= new Wormhole.SystemController.ModuleEventHandler(this.Instance_SnapshotFinishedWithErrors);
        }
		
        #region Public Members
        /// <summary>
        /// Rebuilds the folder menu from the current module list and keeps the user's folder
        /// choice. "Main Module" is never listed by name. It is charted only through "All Folders"
        /// or "All Other Folders".
        /// </summary>
        public List<XMLModule> LoadModuleList()
        {
            // Read before the menu is cleared, so that the selection can be put back after the
            // rebuild.
            string backupFolder = this.cmbFolders.Text;

            this.cmbFolders.DropDownItems.Clear();
            this.moduleList = Wormhole.SystemController.SystemController.Instance.GetModuleList();
            this.cmbFolders.Text = "All Folders";
            this.cmbFolders.DropDownItems.Add("All Folders");
            // The divider and the "All Other Folders" entry appear only when more than one module
            // exists.
            if (this.moduleList.Count > 1)
                this.cmbFolders.DropDownItems.Add("-");

            foreach (XMLModule module in this.moduleList)
            {
                if (module.ModuleName != "Main Module")
                    this.cmbFolders.DropDownItems.Add(module.ModuleName);
            }
            if (this.moduleList.Count > 1)
                this.cmbFolders.DropDownItems.Add("All Other Folders");
            // The blank default and the "Choose Folder" placeholder are not real selections, so
            // "All Folders" stays in those cases.
            if (backupFolder != "" && backupFolder != "Choose Folder")
                this.cmbFolders.Text = backupFolder;

            return this.moduleList;
        }
        #endregion

        #region Event handling
        /// <summary>
        /// Snapshot events may be raised on a thread other than the UI thread, so both handlers go
        /// through Update_ThreadSafe.
        /// </summary>
        private void Instance_SnapshotFinished(object sender, string ModuleName)
        {
            this.Update_ThreadSafe();
        }

        private void Instance_SnapshotFinishedWithErrors(object sender, string ModuleName)
        {
            this.Update_ThreadSafe();
        }
	
        private delegate void UpdateDelegate();
        /// <summary>
        /// BeginInvoke queues UpdateChart on the control's UI thread and returns at once. If it
        /// throws, for example before the window handle exists, only the message is written to the
        /// console and no refresh happens.
        /// </summary>
        public void Update_ThreadSafe()
        {
            try
            {
                this.BeginInvoke(new UpdateDelegate(this.UpdateChart));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        void UpdateChart()
        {
            this.LoadChart(true);
        }

        /// <summary>
        /// With RefreshData true, data is fetched again on the worker thread. With false, the chart
        /// is redrawn from finalGroupedResults as it stands. The module menu is rebuilt in both
        /// cases.
        /// </summary>
        public void LoadChart(bool RefreshData)
        {
            try
            {
                LoadModuleList();
                if (RefreshData)
                {
                    // A request made while a fetch is still running is dropped, not queued. The
                    // folder name is captured here on the UI thread and passed as the worker
                    // argument.
                    if (!this.backgroundWorker1.IsBusy)
                        backgroundWorker1.RunWorkerAsync(cmbFolders.Text);
                }
                else
                {
                    // Passes a fake completion with Result true, no error and not cancelled, so
                    // the drawing code runs synchronously without the worker.
                    this.backgroundWorker1_RunWorkerCompleted(this, new System.ComponentModel.RunWorkerCompletedEventArgs(true, null, false));
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("TrendKPI - LoadChart - EXCEPTION: " + ex.Message);
            }
        }

        #endregion


        /// <summary>
        /// Debounces resizing. Each Resize restarts the 500 ms timer, so a burst of resize events
        /// 100 ms apart causes a single redraw 500 ms after the last one.
        /// </summary>
        private void pbChart_Resize(object sender, EventArgs e)
        {
            this.tmrPause.Stop();
            this.tmrPause.Start();
            this.tmrPause.Enabled = true;
        }

        /// <summary>
        /// Stops the timer so that it fires only once per burst. A control 100 pixels wide or less
        /// hides the chart panel instead of drawing into it.
        /// </summary>
        private void tmrPause_Tick(object sender, EventArgs e)
        {
            this.tmrPause.Stop();
            this.tmrPause.Enabled = false;
            if (this.Width > 100)
            {
                this.pnlChart.Visible = true;
                // Resizing only changes the layout, so the cached data is drawn again without a
                // fetch.
                this.LoadChart(false);
            }
            else
            {
                this.pnlChart.Visible = false;
            }
        }

        /// <summary>
        /// The clicked item's text becomes the report selector that the completion handler branches
        /// on, so the menu texts must match the strings tested there.
        /// </summary>
        private void cmbReports_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            this.cmbReports.Text = e.ClickedItem.Text;
            LoadChart(true);
        }

        private void cmbFolders_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Separator items in the folder menu have no text, so clicking one is ignored.
            if (e.ClickedItem.Text != "")
            {
                this.cmbFolders.Text = e.ClickedItem.Text;
                this.LoadChart(true);
            }
        }
        private void TrendKPI_Load(object sender, EventArgs e)
        {
            LoadChart(true);
        }

        /// <summary>
        /// Runs on the worker thread. It returns true in e.Result unless an exception occurs, and
        /// the completion handler draws only on true. The result is left in finalGroupedResults.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            e.Result = true;
            try
            {
                List<List<XMLResults>> lstListResults = new List<List<XMLResults>>();
                this.finalGroupedResults.Clear();

                bool bProcessList = true;
                string ProcessModuleName = e.Argument.ToString();
                // Chooses the modules to process. "All Other Folders", an empty name, or "All
                // Folders" with a single module means only "Main Module". "All Folders" with
                // several modules means every module. Any other name means that module alone.
                if (ProcessModuleName == "All Other Folders" || ProcessModuleName == "" || (ProcessModuleName == "All Folders" && this.moduleList.Count == 1))
                {
                    ProcessModuleName = "Main Module";
                    bProcessList = false;
                }
                else if(ProcessModuleName == "All Folders" && this.moduleList.Count > 1)
                {
                    bProcessList = true;
                }
                else
                {
                    bProcessList = false;
                }

                // Fetches the module list again here instead of using moduleList, but the choice
                // made above still depends on moduleList.Count.
                foreach (XMLModule module in Wormhole.SystemController.SystemController.Instance.GetModuleList())
                {
                    if (module.ModuleName == ProcessModuleName || bProcessList)
                    {
                        XMLResultsCollection resultsColl = new XMLResultsCollection();
                        // Asks for snapshots from the last 30 days for this module.
                        Wormhole.SystemController.SystemController.Instance.GetSnapshotList(out resultsColl, module.ModuleName, DateTime.Today.AddDays(-30));
                        List<XMLResults> lstResults = new List<XMLResults>();

                        // The list is added before it is filled. Because it is the same reference,
                        // the results added below are part of lstListResults.
                        lstListResults.Add(lstResults);

                        foreach (XMLResults result in resultsColl.ResultsList)
                        {
                            // Each result is stamped with its module name so that results stay
                            // attributable after grouping.
                            result.ModuleName = module.ModuleName;
                            lstResults.Add(result);
                        }
                    }
                }

                List<Dictionary<DateTime, XMLResults>> lstFinalGroupedResults = new List<Dictionary<DateTime, XMLResults>>();

                foreach (List<XMLResults> resultsList in lstListResults)
                {
                    // Sorts with the default comparer of XMLResults. This sets the order in which
                    // each day's results are combined below.
                    resultsList.Sort();

                    Dictionary<DateTime, XMLResults> groupedResults = new Dictionary<DateTime, XMLResults>();
                    lstFinalGroupedResults.Add(groupedResults);
                    groupedResults.Clear();

                    // Pre-fills one entry per day from 30 days ago through today inclusive, 31
                    // keys in all. Days with no snapshots still get a zero-valued point.
                    DateTime Today = DateTime.Today.AddDays(-30);
                    DateTime firstDay = Today;
                    for (; Today <= DateTime.Today; Today = Today.AddDays(1))
                    {
                        if (!groupedResults.ContainsKey(Today))
                        {
                            XMLResults result = new XMLResults();
                            result.SnapshotTime = Today;
                            result.SnapshotDuration = new TimeSpan(0);
                            groupedResults.Add(Today, result);
                        }
                    }

                    foreach (XMLResults result in resultsList)
                    {
                        // Results are grouped by calendar day. A snapshot taken at any time of day
                        // joins that day's midnight key.
                        DateTime truncatedSnapshotDate = result.SnapshotTime.Date;

                        // Days is a whole-day difference, so results from 0 to 30 days back land
                        // in this branch, as do future-dated results, whose difference is
                        // negative.
                        if (DateTime.Today.Subtract(truncatedSnapshotDate).Days <= 30)
                        {
                            //group results by day
                            if (!groupedResults.ContainsKey(truncatedSnapshotDate))
                            {
                                XMLResults resultTemp = new XMLResults();
                                resultTemp.SnapshotTime = truncatedSnapshotDate;
                                resultTemp.SnapshotDuration = new TimeSpan(0);
                                groupedResults.Add(truncatedSnapshotDate, resultTemp);
                            }
                            XMLResults groupedResult = groupedResults[truncatedSnapshotDate];

                            //calculate xterior vars
                            if (result.FirstBackup)
                            {
                                groupedResult.ChangeInLatest += result.SizeOfLatest;
                                groupedResult.ChangeInHistory += result.SizeOfHistory;
                            }
                            else
                            {
                                //totChg cur
                                groupedResult.ChangeInLatest += result.ChangeInLatest;
                                groupedResult.ChangeInHistory += result.ChangeInHistory;
                            }

                            //calculate generic xterior vars
                            groupedResult.GenericCounter++;
                            try
                            {
                                // TimeSpan.Add throws on overflow. In that case the error is
                                // logged and this snapshot's duration is left out, although it has
                                // already been counted.
                                groupedResult.SnapshotDuration = groupedResult.SnapshotDuration.Add(result.SnapshotDuration);
                            }
                            catch (Exception ex)
                            {
                                UILogProvider.WriteToLog("EXCEPTION: " + ex.Message + ", " + ex.StackTrace);
                            }


                            //track the results with the most changes for straghtforward timeline charting
                            //highest totChgLtst+totChgHist comparison
                            if ((result.SizeOfLatest + result.SizeOfHistory) > (groupedResult.SizeOfLatest + groupedResult.SizeOfHistory))
                            {
                                groupedResult.SizeOfLatest = result.SizeOfLatest;
                                groupedResult.SizeOfHistory = result.SizeOfHistory;
                            }
                        }
                        else
                        {
                            if (!groupedResults.ContainsKey(firstDay))
                            {
                                XMLResults resultTemp = new XMLResults();
                                resultTemp.SnapshotTime = truncatedSnapshotDate;
                                resultTemp.SnapshotDuration = new TimeSpan(0);
                                groupedResults.Add(truncatedSnapshotDate, resultTemp);
                            }
                            // Results older than the window feed only the first day. Each
                            // successful one overwrites that day's sizes, so the last successful
                            // one in sort order seeds the carry-forward below.
                            XMLResults groupedResult = groupedResults[firstDay];
                            if (result.SnapshotResult == Definitions.OperationResults.SUCCESSFUL)
                            {
                                groupedResult.SizeOfLatest = result.SizeOfLatest;
                                groupedResult.SizeOfHistory = result.SizeOfHistory;
                            }

                        }


                    }

                    //calculate generic xterior sums and averages

                    foreach (XMLResults resultTmp in groupedResults.Values)
                    {
                        // Turns the summed duration into a per-day average using integer tick
                        // division. Durations of 10 and 20 minutes give 15 minutes. Days with no
                        // snapshots keep zero.
                        if (resultTmp.GenericCounter > 0)
                        {
                            long myAvg = resultTmp.SnapshotDuration.Ticks / resultTmp.GenericCounter;
                            resultTmp.SnapshotDuration = new TimeSpan(myAvg);
                        }
                    }

                    // Carry-forward of the last known sizes, walking the days in the dictionary's
                    // enumeration order. History values of 5, 0, 0, 7 become 5, 5, 5, 7, and
                    // leading zeros stay 0.
                    long tmpSum = 0;
                    long tmpSim = 0;
                    //smart fill empty days
                    foreach (XMLResults resultTmp in groupedResults.Values)
                    {
                        if (resultTmp.SizeOfHistory == 0)
                        {
                            resultTmp.SizeOfHistory = tmpSim;
                        }

                        if (resultTmp.SizeOfLatest == 0)
                        {
                            resultTmp.SizeOfLatest = tmpSum;
                        }
                        tmpSim = resultTmp.SizeOfHistory;
                        tmpSum = resultTmp.SizeOfLatest;
                    }


                }

                // Merges the per-module dictionaries by date. The first module's XMLResults
                // objects are stored by reference and then summed in place with each later
                // module's entry for the same day.
                this.finalGroupedResults.Clear();
                //calculate finalGroupedResults
                foreach (Dictionary<DateTime,XMLResults> groupedResults in lstFinalGroupedResults)
                {
                    foreach (KeyValuePair<DateTime,XMLResults> pair in groupedResults)
                    {
                        if (!finalGroupedResults.ContainsKey(pair.Key))
                            finalGroupedResults.Add(pair.Key, pair.Value);
                        else
                        {
                            XMLResults finalGroupedResult = finalGroupedResults[pair.Key];
                            XMLResults groupedResult = pair.Value;
                            finalGroupedResult.ChangeInHistory += groupedResult.ChangeInHistory;
                            finalGroupedResult.ChangeInLatest += groupedResult.ChangeInLatest;
                            finalGroupedResult.ErrNo += groupedResult.ErrNo;
                            // Counts and sizes add up across modules. Durations here are already
                            // per-module daily averages, so the merged duration is their sum.
                            finalGroupedResult.GenericCounter += groupedResult.GenericCounter;
                            finalGroupedResult.SizeOfHistory += groupedResult.SizeOfHistory;
                            finalGroupedResult.SizeOfLatest += groupedResult.SizeOfLatest;
                            finalGroupedResult.SnapshotDuration += groupedResult.SnapshotDuration;
                        }
                    }
               }

            }
            catch (Exception ex)
            {
                // A failed fetch returns false, so the completion handler leaves the previous
                // chart as it was.
                UILogProvider.WriteToLog("TrendKPI - LoadChart - EXCEPTION: " + ex.Message);
                e.Result = false;
            }
        }

        /// <summary>
        /// Runs on the UI thread, either from the worker or directly from LoadChart(false). It
        /// clears the chart and rebuilds one series from finalGroupedResults for the report named
        /// in cmbReports.Text.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {

                // Nothing is redrawn unless the result is a boxed true.
                if (e.Result != null && e.Result is bool && (bool)e.Result)
                {
                    this.chart1.Title = "";
                    chart1.SeriesCollection.Clear();

                    this.chart1.Use3D = false;
                    this.chart1.Depth = 15;

                    this.chart1.DefaultSeries.DefaultElement.SmartLabel.Text = "";


                    this.chart1.ShadingEffect = true;

                    this.chart1.TempDirectory = "temp";
                    // The chart is sized to the panel on every draw so that a resize redraw fills
                    // the new area.
                    chart1.Width = pnlChart.Width;
                    chart1.Height = pnlChart.Height;

                    this.chart1.LegendBox.Visible = false;

                    this.chart1.ChartArea.Background = new dotnetCHARTING.WinForms.Background(System.Drawing.Color.White, System.Drawing.Color.White);
                    this.chart1.ChartArea.Background.Transparency = 100;
                    this.chart1.BorderStyle = System.Windows.Forms.BorderStyle.None;

                    dotnetCHARTING.WinForms.Series mySeriesSum = null;
                    // An empty report text is treated as the default total-size report.
                    if (this.cmbReports.Text == "Total Backup Size / Day" || this.cmbReports.Text == "")
                    {
                        this.lblTitle.Text = "Total Backup Size / Day";

                        this.chart1.DateGrouping = dotnetCHARTING.WinForms.TimeInterval.Day;

                        this.chart1.YAxis.Scale = dotnetCHARTING.WinForms.Scale.Normal;
                        this.chart1.XAxis.Scale = dotnetCHARTING.WinForms.Scale.Normal;
                        this.chart1.XAxis.ClusterColumns = true;

                        this.chart1.DefaultSeries.DefaultElement.Transparency = 50;

                        this.chart1.DefaultSeries.DefaultElement.Outline.Color = System.Drawing.Color.MidnightBlue;
                        this.chart1.DefaultSeries.DefaultElement.Outline.Width = 2;
                        this.chart1.DefaultSeries.DefaultElement.Outline.Visible = true;

                        mySeriesSum = new dotnetCHARTING.WinForms.Series();
                        mySeriesSum.Name = "";
                        mySeriesSum.Type = dotnetCHARTING.WinForms.SeriesType.Bar;

                        mySeriesSum.DefaultElement.Color = System.Drawing.Color.SteelBlue;

                        bool bIsKB = false;
                        bool bIsMB = false;
                        bool bIsGB = false;
                        string strSizeFormat = "";
                        // Picks the display unit from the largest daily total, using 1024-based
                        // thresholds. The GB flag wins over the others in the chain below even if
                        // MB or KB was set first. Totals of 500, 2,000 and 3,000,000 bytes choose
                        // MB.
                        foreach (XMLResults result in this.finalGroupedResults.Values)
                        {
                            if ((result.SizeOfLatest + result.SizeOfHistory) > 1073741824)
                                bIsGB = true;
                            else if ((result.SizeOfLatest + result.SizeOfHistory) > 1048576)
                            {
                                if (!bIsGB)
                                    bIsMB = true;
                            }
                            else if ((result.SizeOfLatest + result.SizeOfHistory) > 1024)
                            {
                                if (!bIsGB && !bIsMB)
                                    bIsKB = true;
                            }
                        }

                        if (bIsGB)
                        {
                            mySeriesSum.Name += "GB";
                            strSizeFormat = "GB";
                        }
                        else if (bIsMB)
                        {
                            mySeriesSum.Name += "MB";
                            strSizeFormat = "MB";
                        }
                        else if (bIsKB)
                        {
                            mySeriesSum.Name += "KB";
                            strSizeFormat = "KB";
                        }
                        else
                        {
                            mySeriesSum.Name += "Bytes";
                            strSizeFormat = "Bytes";
                        }

                        // The unit is appended to each axis label, for example "{0}GB" shows 12.5
                        // as 12.5GB.
                        this.chart1.YAxis.FormatString = "{0}" + strSizeFormat;

                        // Leading days whose value rounds to zero are skipped until the first
                        // non-zero day. After that, every day is plotted, zeros included.
                        bool bFirst = true;

                        foreach (XMLResults finalGroupedResult in this.finalGroupedResults.Values)
                        {
                            double sumData = 0;
                            // Values are rounded to two decimals in the chosen unit. With MB,
                            // 3,000,000 bytes becomes 2.86 and 2,000 bytes becomes 0, which is
                            // then skipped while bFirst is still true.
                            if (bIsGB)
                                sumData = System.Math.Round(((double)finalGroupedResult.SizeOfLatest + (double)finalGroupedResult.SizeOfHistory) / 1073741824.00, 2);
                            else if (bIsMB)
                                sumData = System.Math.Round(((double)finalGroupedResult.SizeOfLatest + (double)finalGroupedResult.SizeOfHistory) / 1048576.00, 2);
                            else if (bIsKB)
                                sumData = System.Math.Round(((double)finalGroupedResult.SizeOfLatest + (double)finalGroupedResult.SizeOfHistory) / 1024.00, 2);
                            else
                                sumData = System.Math.Round(finalGroupedResult.SizeOfLatest + (double)finalGroupedResult.SizeOfHistory, 2);

                            if (sumData != 0 || !bFirst)
                            {
                                // The element's x value is the day's date. Its Name is then set to
                                // a short day-and-month label.
                                int eleAdded = mySeriesSum.Elements.Add(new dotnetCHARTING.WinForms.Element("", finalGroupedResult.SnapshotTime, sumData));
                                mySeriesSum.Elements[eleAdded].Name = finalGroupedResult.SnapshotTime.ToString("dd MMM");
                                bFirst = false;
                            }                            
                        }

                        this.chart1.SeriesCollection.Add(mySeriesSum);
                    }
                    else if(this.cmbReports.Text == "Data Backed Up / Day")
                    {
                        this.lblTitle.Text = "Data Backed Up / Day";

                        this.chart1.DateGrouping = dotnetCHARTING.WinForms.TimeInterval.Day;

                        this.chart1.YAxis.Scale = dotnetCHARTING.WinForms.Scale.Stacked;
                        this.chart1.XAxis.Scale = dotnetCHARTING.WinForms.Scale.Normal;
                        this.chart1.XAxis.ClusterColumns = true;

                        this.chart1.ShadingEffectMode = dotnetCHARTING.WinForms.ShadingEffectMode.Five;
                        this.chart1.DefaultSeries.DefaultElement.Transparency = 20;

                        mySeriesSum = new dotnetCHARTING.WinForms.Series();
                        mySeriesSum.Name = "";
                        mySeriesSum.Type = dotnetCHARTING.WinForms.SeriesType.Spline;

                        mySeriesSum.DefaultElement.Color = System.Drawing.Color.SteelBlue;


                        bool bIsKB = false;
                        bool bIsMB = false;
                        bool bIsGB = false;
                        string strSizeFormat = "";
                        foreach (XMLResults result in this.finalGroupedResults.Values)
                        {
                            if ((result.ChangeInLatest + result.ChangeInHistory) > 1073741824)
                                bIsGB = true;
                            else if ((result.ChangeInLatest + result.ChangeInHistory) > 1048576)
                            {
                                if (!bIsGB)
                                    bIsMB = true;
                            }
                            else if ((result.ChangeInLatest + result.ChangeInHistory) > 1024)
                            {
                                if (!bIsGB && !bIsMB)
                                    bIsKB = true;
                            }
                        }

                        if (bIsGB)
                        {
                            mySeriesSum.Name += "(GB)";
                            strSizeFormat = "GB";
                        }
                        else if (bIsMB)
                        {
                            mySeriesSum.Name += "(MB)";
                            strSizeFormat = "MB";
                        }
                        else if (bIsKB)
                        {
                            mySeriesSum.Name += "(KB)";
                            strSizeFormat = "KB";
                        }
                        else
                        {
                            mySeriesSum.Name += "(Bytes)";
                            strSizeFormat = "Bytes";
                        }

                        this.chart1.YAxis.FormatString = "{0}" + strSizeFormat;

                        bool bFirst = true;

                        foreach (XMLResults finalGroupedResult in this.finalGroupedResults.Values)
                        {
                            double sumData = 0;
                            if (bIsGB)
                                sumData = System.Math.Round((finalGroupedResult.ChangeInLatest + finalGroupedResult.ChangeInHistory) / 1073741824.00, 2);
                            else if (bIsMB)
                                sumData = System.Math.Round((finalGroupedResult.ChangeInLatest + finalGroupedResult.ChangeInHistory) / 1048576.00, 2);
                            else if (bIsKB)
                                sumData = System.Math.Round((finalGroupedResult.ChangeInLatest + finalGroupedResult.ChangeInHistory) / 1024.00, 2);
                            else
                                sumData = System.Math.Round((double)(finalGroupedResult.ChangeInLatest + finalGroupedResult.ChangeInHistory), 2);

                            if (sumData != 0 || !bFirst)
                            {
                                int eleAdded = mySeriesSum.Elements.Add(new dotnetCHARTING.WinForms.Element("", finalGroupedResult.SnapshotTime, sumData));
                                mySeriesSum.Elements[eleAdded].Name = finalGroupedResult.SnapshotTime.ToString("dd MMM");
                                bFirst = false;
                            }                            
                        }

                        this.chart1.SeriesCollection.Add(mySeriesSum);
                    }
                    else if (this.cmbReports.Text == "Avg. Backup Duration / Day")
                    {
                        this.lblTitle.Text = "Avg. Backup Duration / Day";

                        this.chart1.DateGrouping = dotnetCHARTING.WinForms.TimeInterval.Day;

                        this.chart1.YAxis.Scale = dotnetCHARTING.WinForms.Scale.Stacked;
                        this.chart1.XAxis.Scale = dotnetCHARTING.WinForms.Scale.Normal;
                        this.chart1.XAxis.ClusterColumns = true;

                        this.chart1.ShadingEffectMode = dotnetCHARTING.WinForms.ShadingEffectMode.Five;
                        this.chart1.DefaultSeries.DefaultElement.Transparency = 20;

                        mySeriesSum = new dotnetCHARTING.WinForms.Series();
                        mySeriesSum.Name = "Mins";
                        mySeriesSum.Type = dotnetCHARTING.WinForms.SeriesType.Spline;

                        this.chart1.YAxis.FormatString = "{0} mins";
                        mySeriesSum.DefaultElement.Color = System.Drawing.Color.DarkOrange;

                        bool bFirst = true;
                        foreach (XMLResults finalGroupedResult in this.finalGroupedResults.Values)
                        {
                            if (finalGroupedResult.SnapshotDuration.TotalMinutes != 0 || !bFirst)
                            {
                                    int eleAdded = mySeriesSum.Elements.Add(new dotnetCHARTING.WinForms.Element("", finalGroupedResult.SnapshotTime, finalGroupedResult.SnapshotDuration.TotalMinutes));
                                    mySeriesSum.Elements[eleAdded].Name = finalGroupedResult.SnapshotTime.ToString("dd MMM");
                                    bFirst = false;
                            }
                        }

                        this.chart1.SeriesCollection.Add(mySeriesSum);
                    }
                    else if (this.cmbReports.Text == "Number of Backups / Day")
                    {
                        this.lblTitle.Text = "Number of Backups / Day";

                        this.chart1.DateGrouping = dotnetCHARTING.WinForms.TimeInterval.Day;
                        this.chart1.YAxis.Scale = dotnetCHARTING.WinForms.Scale.Normal;
                        this.chart1.XAxis.Scale = dotnetCHARTING.WinForms.Scale.Normal;
                        this.chart1.XAxis.ClusterColumns = true;
                        this.chart1.DefaultSeries.DefaultElement.Outline.Color = System.Drawing.Color.MidnightBlue;
                        this.chart1.DefaultSeries.DefaultElement.Outline.Width = 2;
                        this.chart1.DefaultSeries.DefaultElement.Transparency = 20;

                        this.chart1.YAxis.FormatString = "{0}";

                        mySeriesSum = new dotnetCHARTING.WinForms.Series();
                        mySeriesSum.Name = "";
                        mySeriesSum.Type = dotnetCHARTING.WinForms.SeriesType.Column;
                        mySeriesSum.DefaultElement.Color = System.Drawing.Color.SteelBlue;

                        bool bFirst = true;
                        foreach (XMLResults finalGroupedResult in this.finalGroupedResults.Values)
                        {
                            if (finalGroupedResult.GenericCounter != 0 || !bFirst)
                            {
                                int eleAdded = mySeriesSum.Elements.Add(new dotnetCHARTING.WinForms.Element("", finalGroupedResult.SnapshotTime, (double)finalGroupedResult.GenericCounter));
                                mySeriesSum.Elements[eleAdded].Name = finalGroupedResult.SnapshotTime.ToString("dd MMM");
                                bFirst = false;
                            }
                        }

                        this.chart1.SeriesCollection.Add(mySeriesSum);
                    }
                }
            }
            catch (Exception ex)
            {
                // A drawing failure is logged and leaves the chart in whatever state it reached.
                UILogProvider.WriteToLog("TrendKPI - LoadChart - EXCEPTION: " + ex.Message);
            }
        }
    }
}
