using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Wormhole.Delta
{
    /// <summary>
    /// Finds, while a newer version of a file streams past, where each block of the older
    /// version (known from its signature) occurs in the newer one. A window of one block moves
    /// along the newer file byte by byte with the rolling checksum; a checksum that is in the
    /// signature is confirmed by MD5, and the window then jumps past the matched block.
    /// </summary>
    internal class BlockMatcher : IDisposable
    {
        private const int FilterBits = 20;

        private SignatureDocument signature;
        private int blockSize;
        private Dictionary<uint, int> heads = new Dictionary<uint, int>();
        private int[] next;
        private ulong[] filter = new ulong[(1 << FilterBits) / 64];
        private MD5 md5 = MD5.Create();
        private int remaining;

        private long position = 0;
        private bool haveWeak = false;
        private bool isChecked = false;
        private uint sumA = 0;
        private uint sumB = 0;

        /// <summary>
        /// For each block of the older version, the offset in the newer file where the same
        /// bytes were found, or -1.
        /// </summary>
        internal long[] MatchOffsets;

        internal BlockMatcher(SignatureDocument Signature)
        {
            signature = Signature;
            blockSize = Signature.BlockSize;
            int full = Signature.FullBlockCount;
            MatchOffsets = new long[Signature.BlockCount];
            next = new int[Signature.BlockCount];
            for (int i = 0; i < MatchOffsets.Length; i++)
            {
                MatchOffsets[i] = -1;
                next[i] = -1;
            }
            for (int i = 0; i < full; i++)
            {
                uint weak = Signature.Weak[i];
                int head;
                if (heads.TryGetValue(weak, out head))
                {
                    next[i] = head;
                }
                heads[weak] = i;
                uint slot = FilterSlot(weak);
                filter[slot >> 6] |= 1UL << (int)(slot & 63);
            }
            remaining = full;
        }

        /// <summary>
        /// Offset in the newer file of the first byte the matcher still needs. Bytes before it may
        /// be dropped from the buffer given to Scan.
        /// </summary>
        internal long Position
        {
            get { return position; }
        }

        /// <summary>
        /// Scans the bytes the buffer holds: BufferLength bytes of the newer file starting at the
        /// file offset BufferStart, which is at most Position.
        /// </summary>
        internal void Scan(byte[] Buffer, long BufferStart, int BufferLength)
        {
            long end = BufferStart + BufferLength;
            if (remaining <= 0)
            {
                // Every block has been found; nothing more to look for.
                position = end;
                haveWeak = false;
                return;
            }

            while (true)
            {
                if (position + blockSize > end)
                {
                    break;
                }
                int offset = (int)(position - BufferStart);
                if (!haveWeak)
                {
                    RollingChecksum.Compute(Buffer, offset, blockSize, out sumA, out sumB);
                    haveWeak = true;
                    isChecked = false;
                }
                if (!isChecked)
                {
                    if (TryMatch(Buffer, offset))
                    {
                        position += blockSize;
                        haveWeak = false;
                        if (remaining <= 0)
                        {
                            position = Math.Max(position, end);
                            break;
                        }
                        continue;
                    }
                    isChecked = true;
                }
                if (position + blockSize >= end)
                {
                    // The byte after the window has not been read yet.
                    break;
                }
                RollingChecksum.Roll(ref sumA, ref sumB, Buffer[offset], Buffer[offset + blockSize], blockSize);
                position++;
                isChecked = false;
            }
        }

        private bool TryMatch(byte[] Buffer, int Offset)
        {
            uint weak = RollingChecksum.Combine(sumA, sumB);
            uint slot = FilterSlot(weak);
            if ((filter[slot >> 6] & (1UL << (int)(slot & 63))) == 0)
            {
                return false;
            }
            int index;
            if (!heads.TryGetValue(weak, out index))
            {
                return false;
            }

            byte[] hash = md5.ComputeHash(Buffer, Offset, blockSize);
            bool found = false;
            for (; index >= 0; index = next[index])
            {
                if (SameHash(signature.Strong, index * 16, hash))
                {
                    found = true;
                    if (MatchOffsets[index] < 0)
                    {
                        MatchOffsets[index] = position;
                        remaining--;
                    }
                }
            }
            return found;
        }

        private static uint FilterSlot(uint Weak)
        {
            unchecked
            {
                return (Weak * 2654435761u) >> (32 - FilterBits);
            }
        }

        /// <summary>
        /// Compares the 16-byte hash at Offset in Hashes with Hash.
        /// </summary>
        internal static bool SameHash(byte[] Hashes, int Offset, byte[] Hash)
        {
            for (int i = 0; i < 16; i++)
            {
                if (Hashes[Offset + i] != Hash[i])
                {
                    return false;
                }
            }
            return true;
        }

        public void Dispose()
        {
            md5.Dispose();
        }
    }
}
