// STAND-IN for the Windows Service Control Manager (System.ServiceProcess.ServiceController throws
// NotImplementedException under Mono). It has only the members the monitor calls. A service is
// "running" while the process named in its mono-service lock file (/tmp/<name>.lock) is alive;
// Start launches <install folder>/<name>.exe under mono-service with that lock file.
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;

namespace OopsBackup.ServiceMonitor
{
    public class ServiceController
    {
        private string name;

        public ServiceController(string Name)
        {
            name = Name;
        }

        private string LockFile
        {
            get { return Path.Combine(Path.GetTempPath(), name + ".lock"); }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                try
                {
                    string pid = File.ReadAllText(LockFile).Trim();
                    if (Directory.Exists("/proc/" + pid))
                    {
                        return ServiceControllerStatus.Running;
                    }
                }
                catch
                {
                }
                return ServiceControllerStatus.Stopped;
            }
        }

        public void Start()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
            File.Delete(LockFile);
            ProcessStartInfo psi = new ProcessStartInfo("mono-service",
                string.Format("-l:{0} -d:{1} -m:{2} {1}/{2}.exe", LockFile, dir, name));
            psi.UseShellExecute = false;
            Process.Start(psi);
        }

        public void WaitForStatus(ServiceControllerStatus Desired, TimeSpan Timeout)
        {
            DateTime end = DateTime.Now + Timeout;
            while (Status != Desired)
            {
                if (DateTime.Now > end)
                {
                    throw new System.ServiceProcess.TimeoutException();
                }
                Thread.Sleep(250);
            }
        }
    }
}
