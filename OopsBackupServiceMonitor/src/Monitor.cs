/*
 * Runs as a Windows service whose start-up launches a background thread that loops forever,
 * watching a separate service named by ProductBrandManager. On each pass the thread checks that
 * service: if it is not running and a CrashDump.dat marker exists under the common application
 * data folder, it deletes the marker, starts the service and lowers its processes to BelowNormal
 * priority. It then sleeps two minutes and lowers those processes' priority again. Stopping the
 * service does nothing, and the thread ends with the process.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.IO;
using System.Threading;
using Wormhole.Common;



namespace OopsBackup.ServiceMonitor
{
    public class Monitor : ServiceBase
    {
        private System.ComponentModel.IContainer components;
        Thread MonitorThread;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ServiceName = "Service1";
        }

        public Monitor()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            MonitorThread = new Thread(StartupThread_Method);
            // As a background thread it does not keep the process alive, which matters because
            // OnStop never signals or joins it.
            MonitorThread.IsBackground = true;
            MonitorThread.Start();
        }

        protected override void OnStop()
        {
        }

        protected override void OnShutdown()
        {
            // OnStop is empty, so only the base shutdown handling has any effect here.
            OnStop();
            base.OnShutdown();
        }

        private void EnsureRunningService()
        {
            try
            {
                ServiceController svc = new ServiceController(ProductBrandManager.ServiceName);
                // Any status other than Running, including StartPending or Paused, falls through
                // to the crash-marker check.
                if (svc.Status == ServiceControllerStatus.Running)
                {
                    return;
                }
                string crashFile = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // Adds the separator only when it is missing, so the appended relative path never
                // produces a doubled or absent backslash.
                if (!crashFile.EndsWith(@"\"))
                {
                    crashFile += @"\";
                }
                crashFile += ProductBrandManager.WORMHOLE_DIR + @"\" + ProductBrandManager.WORMHOLE_SUBDIR + @"\CrashDump.dat";
                if (File.Exists(crashFile))
                {
                    // Deleting the marker first means later passes do not restart the service
                    // again unless the marker reappears.
                    File.Delete(crashFile);
                    svc.Start();                    
                    // If the service is not Running within 10 seconds this throws, the empty catch
                    // swallows it, and the priority loop below is skipped for this pass.
                    svc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                    Process[] processes = Process.GetProcessesByName(ProductBrandManager.ServiceExecutableName);
                    foreach (Process p in processes)
                    {
                        p.PriorityClass = ProcessPriorityClass.BelowNormal;
                    }
                }
            }
            catch
            {
            }
        }

        private void StartupThread_Method()
        {
            while (true)
            {
                EnsureRunningService();
                // 2 × 60 × 1000 = 120,000 ms, so the check and priority adjustment repeat every
                // two minutes.
                Thread.Sleep(2 * 60 * 1000);
                Process[] processes = Process.GetProcessesByName(ProductBrandManager.ServiceExecutableName);
                foreach(Process p in processes)
                {
                    // A process that has exited or denies access throws here; catching per process
                    // lets the rest still be adjusted.
                    try
                    {
                        p.PriorityClass = ProcessPriorityClass.BelowNormal;
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                    }
                }
            }
        }
    }
}
