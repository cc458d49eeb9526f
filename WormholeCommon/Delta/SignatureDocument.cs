using System;

namespace Wormhole.Delta
{
    /// <summary>
    /// The block signature of one version of a file, as kept next to the file in latest
    /// (FileName.ext.csdsig) and in history (timestamped name with the csdsig extension).
    /// Each block of BlockSize bytes has a weak rolling checksum and an MD5 hash.
    /// </summary>
    public class SignatureDocument
    {
        /// <summary>
        /// The signature protocol written by this version of the code.
        /// </summary>
        internal const int CurrentProtocol = 1;

        /// <summary>
        /// The file the signature was read from or written to.
        /// </summary>
        public string FileName = "";

        /// <summary>
        /// Format of the signature; only protocol 1 can be used to make a reverse delta.
        /// </summary>
        public int Protocol = CurrentProtocol;

        /// <summary>
        /// Number of reverse deltas made since the last full copy of the file: 0 after a full copy,
        /// one more for each reverse delta.
        /// </summary>
        public int Sequence = 0;

        /// <summary>
        /// Size of the blocks, in bytes.
        /// </summary>
        internal int BlockSize = 0;

        /// <summary>
        /// Length of the file the signature describes.
        /// </summary>
        internal long FileLength = 0;

        /// <summary>
        /// MD5 of the whole file.
        /// </summary>
        internal byte[] FileHash = new byte[16];

        /// <summary>
        /// Weak rolling checksum of each block.
        /// </summary>
        internal uint[] Weak = new uint[0];

        /// <summary>
        /// MD5 of each block, 16 bytes per block, one after the other.
        /// </summary>
        internal byte[] Strong = new byte[0];

        /// <summary>
        /// Number of blocks.
        /// </summary>
        internal int BlockCount
        {
            get { return Weak.Length; }
        }

        /// <summary>
        /// Number of blocks that are BlockSize long (all but a shorter last block).
        /// </summary>
        internal int FullBlockCount
        {
            get
            {
                if (BlockSize <= 0)
                {
                    return 0;
                }
                long full = FileLength / BlockSize;
                return (int)Math.Min(full, Weak.Length);
            }
        }
    }
}
