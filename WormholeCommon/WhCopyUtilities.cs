using System;
using System.IO;

namespace Wormhole.Common
{
    /// <summary>
    /// The copy engine and its file and path helpers.
    /// </summary>
    public static partial class WhCopyUtilities
    {
        public static string PathGetDirectoryName(string Path)
        {
            return System.IO.Path.GetDirectoryName(Path);
        }

        /// <summary>
        /// Moves a file, replacing the destination if it exists.
        /// </summary>
        public static bool FileSafeMove(string Source, string Destination)
        {
            try
            {
                if (File.Exists(Destination))
                {
                    File.Delete(Destination);
                }
                File.Move(Source, Destination);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
