using System;
using System.IO;
using System.Text;

namespace Wormhole.Common
{
    /// <summary>
    /// A text log file held open between writes.
    /// </summary>
    public class WhLogFile
    {
        private FileStream stream;
        private object fileLock = new object();

        public string FileName = "";

        /// <summary>
        /// Opens FileName, creating it and its folder if needed; Append puts writes at its end, else it is emptied.
        /// </summary>
        public bool FileOpen(bool Append, FileAccess Access, FileShare Share)
        {
            lock (fileLock)
            {
                try
                {
                    FileClose();
                    string dir = Path.GetDirectoryName(FileName);
                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    stream = new FileStream(FileName, Append ? FileMode.OpenOrCreate : FileMode.Create, Access, Share);
                    stream.Seek(0, SeekOrigin.End);
                    return true;
                }
                catch
                {
                    stream = null;
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes Text at the end of the file (Append) or in place of its content.
        /// </summary>
        public bool FileWrite(string Text, bool Append)
        {
            lock (fileLock)
            {
                if (stream == null)
                {
                    return false;
                }
                if (!Append)
                {
                    stream.SetLength(0);
                }
                byte[] data = Encoding.UTF8.GetBytes(Text);
                stream.Write(data, 0, data.Length);
                stream.Flush();
                return true;
            }
        }

        public void FileClose()
        {
            lock (fileLock)
            {
                if (stream != null)
                {
                    stream.Close();
                    stream = null;
                }
            }
        }
    }
}
