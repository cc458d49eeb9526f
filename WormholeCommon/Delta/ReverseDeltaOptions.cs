using System;

namespace Wormhole.Delta
{
    /// <summary>
    /// Settings of a reverse delta session: the block size of the signatures it writes.
    /// </summary>
    public class ReverseDeltaOptions
    {
        /// <summary>
        /// Block size used when the module gives none (0 or less).
        /// </summary>
        internal const int DefaultBlockSize = 8192;

        /// <summary>
        /// Smallest block size accepted.
        /// </summary>
        internal const int MinimumBlockSize = 256;

        /// <summary>
        /// Largest block size accepted.
        /// </summary>
        internal const int MaximumBlockSize = 16 * 1024 * 1024;

        private int blockSize;

        /// <summary>
        /// Creates the options with the block size, in bytes, of the signatures to write.
        /// 0 or less takes the default (8192); other values are kept within 256 bytes and 16 MB.
        /// </summary>
        public ReverseDeltaOptions(int BlockSize)
        {
            if (BlockSize <= 0)
            {
                blockSize = DefaultBlockSize;
            }
            else if (BlockSize < MinimumBlockSize)
            {
                blockSize = MinimumBlockSize;
            }
            else if (BlockSize > MaximumBlockSize)
            {
                blockSize = MaximumBlockSize;
            }
            else
            {
                blockSize = BlockSize;
            }
        }

        /// <summary>
        /// The block size, in bytes, of the signatures written with these options.
        /// </summary>
        internal int BlockSize
        {
            get { return blockSize; }
        }
    }
}
