/*
 * Cuts a file's bytes into fixed-size blocks as they arrive. For each block it records a weak
 * checksum and an MD5 hash, and it also hashes the whole file. Append may be called any number of
 * times with chunks of any size, and block boundaries fall at multiples of the block size
 * regardless of how the chunks are split. Finish, called after the last Append, flushes a shorter
 * final block and packs everything into a SignatureDocument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Wormhole.Delta
{
    /// <summary>
    /// Builds the signature of a file from its bytes as they stream past, in order.
    /// </summary>
    internal class SignatureBuilder : IDisposable
    {
        private int blockSize;
        private byte[] blockBuffer;
        private int blockFill = 0;
        private List<uint> weak = new List<uint>();
        private MemoryStream strong = new MemoryStream();
        private MD5 blockHash = MD5.Create();
        private MD5 fileHash = MD5.Create();
        private long length = 0;

        internal SignatureBuilder(int BlockSize)
        {
            blockSize = BlockSize;
            blockBuffer = new byte[BlockSize];
        }

        /// <summary>
        /// Number of bytes seen so far.
        /// </summary>
        internal long Length
        {
            get { return length; }
        }

        /// <summary>
        /// Adds the next Count bytes of the file.
        /// </summary>
        internal void Append(byte[] Buffer, int Offset, int Count)
        {
            fileHash.TransformBlock(Buffer, Offset, Count, null, 0);
            length += Count;

            while (Count > 0)
            {
                // When no partial block is pending and a whole block is available, the block is
                // hashed straight from the caller's buffer with no copy.
                if (blockFill == 0 && Count >= blockSize)
                {
                    AddBlock(Buffer, Offset, blockSize);
                    Offset += blockSize;
                    Count -= blockSize;
                    continue;
                }

                // For example, with a block size of 4096, blockFill 1000 and Count 5000, take is
                // 3096, which completes and emits the block. The next pass copies the remaining
                // 1904 bytes.
                int take = Math.Min(blockSize - blockFill, Count);
                System.Buffer.BlockCopy(Buffer, Offset, blockBuffer, blockFill, take);
                blockFill += take;
                Offset += take;
                Count -= take;
                if (blockFill == blockSize)
                {
                    AddBlock(blockBuffer, 0, blockSize);
                    blockFill = 0;
                }
            }
        }

        /// <summary>
        /// Ends the file and returns its signature with the given sequence number.
        /// </summary>
        internal SignatureDocument Finish(int Sequence)
        {
            // A 10000-byte file with 4096-byte blocks yields blocks of 4096, 4096 and 1808 bytes.
            // An empty file yields no blocks.
            if (blockFill > 0)
            {
                AddBlock(blockBuffer, 0, blockFill);
                blockFill = 0;
            }
            fileHash.TransformFinalBlock(new byte[0], 0, 0);

            SignatureDocument document = new SignatureDocument();
            document.Protocol = SignatureDocument.CurrentProtocol;
            document.Sequence = Sequence;
            document.BlockSize = blockSize;
            document.FileLength = length;
            document.FileHash = (byte[])fileHash.Hash.Clone();
            document.Weak = weak.ToArray();
            document.Strong = strong.ToArray();
            return document;
        }

        private void AddBlock(byte[] Buffer, int Offset, int Count)
        {
            weak.Add(RollingChecksum.Compute(Buffer, Offset, Count));
            byte[] hash = blockHash.ComputeHash(Buffer, Offset, Count);
            // Hashes are written in the same order as the weak checksums, so block i's MD5 sits at
            // offset 16*i.
            strong.Write(hash, 0, hash.Length);
        }

        public void Dispose()
        {
            blockHash.Dispose();
            fileHash.Dispose();
            strong.Dispose();
        }
    }
}
