using System;
using System.IO;
using Wormhole.Common;

namespace Wormhole.UICommon
{
    /// <summary>
    /// The manager's log: each line is written with a time stamp to WormholeManager.log in the
    /// master folder and to the console.
    /// </summary>
    public static class UILogProvider
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// Appends one line to the log. A log that cannot be written is skipped.
        /// </summary>
        public static void WriteToLog(string Message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + Message;
            Console.WriteLine(line);
            lock (logLock)
            {
                try
                {
                    string folder = XMLMasterFile.GetMasterPath();
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, "WormholeManager.log"), line + Environment.NewLine);
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// Constants shared by the manager's screens.
    /// </summary>
    public static class Const
    {
        /// <summary>
        /// The standard screen resolution in dots per inch.
        /// </summary>
        public const int DPI_96 = 96;
    }

    /// <summary>
    /// Process-wide settings of the shared UI.
    /// </summary>
    public static class UICommonSystemController
    {
        private static int dpi = 0;

        /// <summary>
        /// Horizontal resolution of the screen in dots per inch, read once.
        /// </summary>
        public static int DPI
        {
            get
            {
                if (dpi == 0)
                {
                    try
                    {
                        using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                        {
                            dpi = (int)Math.Round(g.DpiX);
                        }
                    }
                    catch
                    {
                        dpi = Const.DPI_96;
                    }
                }
                return dpi;
            }
        }

        /// <summary>
        /// Whether error and usage reports may be sent; set from the user's settings.
        /// </summary>
        public static bool SendErrorUsageReports { get; set; }
    }
}
