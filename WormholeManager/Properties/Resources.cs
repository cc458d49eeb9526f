/*
 * Serves the manager's embedded PNG images by name. Each property passes its own name to Get,
 * which opens the matching manifest resource stream of this assembly and wraps it in a Bitmap, so
 * no images are cached between reads.
 */
using System.Drawing;
using System.IO;

namespace Wormhole.Manager.Properties
{
    /// <summary>
    /// The manager's images, embedded from the Resources folder. Each read returns a new Bitmap.
    /// </summary>
    internal static class Resources
    {
        private static Bitmap Get(string Name)
        {
            // The resource name is built from the image name, so Abort38 gives
            // "Wormhole.Manager.Resources.Abort38.png"; Name must match the embedded file's name
            // exactly, including case.
            Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("Wormhole.Manager.Resources." + Name + ".png");
            // The Bitmap keeps reading the stream, so the stream stays open with it.
            return new Bitmap(stream);
        }

        /// <summary>
        /// Each property passes a string spelled exactly like its embedded file, as nextSmall16 and
        /// play38 keep their lower-case first letter.
        /// </summary>
        internal static Bitmap Abort38 { get { return Get("Abort38"); } }
        internal static Bitmap Dimmed { get { return Get("Dimmed"); } }
        internal static Bitmap Drive2nd_32 { get { return Get("Drive2nd_32"); } }
        internal static Bitmap DriveAlert32 { get { return Get("DriveAlert32"); } }
        internal static Bitmap Drive_Primary_32 { get { return Get("Drive_Primary_32"); } }
        internal static Bitmap LannotoBanner { get { return Get("LannotoBanner"); } }
        internal static Bitmap Manage38 { get { return Get("Manage38"); } }
        internal static Bitmap Normal { get { return Get("Normal"); } }
        internal static Bitmap Normal24 { get { return Get("Normal24"); } }
        internal static Bitmap ProductLogoPlaceHolder_DarkBackground { get { return Get("ProductLogoPlaceHolder_DarkBackground"); } }
        internal static Bitmap SaveSmall16 { get { return Get("SaveSmall16"); } }
        internal static Bitmap nextSmall16 { get { return Get("nextSmall16"); } }
        internal static Bitmap play38 { get { return Get("play38"); } }
        internal static Bitmap restore38 { get { return Get("restore38"); } }
    }
}
