using System;
using System.IO;
using System.Text;

namespace Wormhole.Common
{
    /// <summary>
    /// A log file held open between writes.
    /// </summary>
    public class WhLogFile
    {
        private object fileLock = new object();

        public string FileName = "";
        public FileStream FStream;

        /// <summary>
        /// Opens FileName and its folder, Create starting it empty, else writing at its end.
        /// Returns true when the file could NOT be opened.
        /// </summary>
        public bool FileOpen(bool Create, FileAccess Access, FileShare Share)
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
                    FStream = new FileStream(FileName, Create ? FileMode.Create : FileMode.OpenOrCreate, Access, Share);
                    FStream.Seek(0, SeekOrigin.End);
                    return false;
                }
                catch
                {
                    FStream = null;
                    return true;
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
                if (FStream == null)
                {
                    return false;
                }
                if (!Append)
                {
                    FStream.SetLength(0);
                }
                byte[] data = Encoding.UTF8.GetBytes(Text);
                FStream.Write(data, 0, data.Length);
                FStream.Flush();
                return true;
            }
        }

        public void FileWrite(byte[] Buffer, int Count)
        {
            lock (fileLock)
            {
                FStream.Write(Buffer, 0, Count);
            }
        }

        /// <summary>
        /// Reads up to 4096 bytes from the current position; Size is set to the count read.
        /// </summary>
        public void FileRead(out byte[] Buffer, ref int Size)
        {
            lock (fileLock)
            {
                Buffer = new byte[4096];
                Size = FStream.Read(Buffer, 0, Buffer.Length);
            }
        }

        public void FileSeek(SeekOrigin Origin)
        {
            lock (fileLock)
            {
                FStream.Seek(0, Origin);
            }
        }

        public void FlushFile()
        {
            lock (fileLock)
            {
                FStream.Flush();
            }
        }

        public void FileClose()
        {
            lock (fileLock)
            {
                if (FStream != null)
                {
                    FStream.Close();
                    FStream = null;
                }
            }
        }
    }
}
