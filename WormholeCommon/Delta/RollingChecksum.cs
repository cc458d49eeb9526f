using System;

namespace Wormhole.Delta
{
    /// <summary>
    /// The weak checksum of a block: two 16-bit sums (plain sum and position-weighted sum) that
    /// can be moved along a file one byte at a time.
    /// </summary>
    internal static class RollingChecksum
    {
        /// <summary>
        /// Computes the checksum of Length bytes of Buffer at Offset, returning its two halves too.
        /// </summary>
        internal static uint Compute(byte[] Buffer, int Offset, int Length, out uint A, out uint B)
        {
            unchecked
            {
                uint a = 0;
                uint b = 0;
                for (int i = 0; i < Length; i++)
                {
                    byte x = Buffer[Offset + i];
                    a += x;
                    b += (uint)(Length - i) * x;
                }
                A = a & 0xFFFF;
                B = b & 0xFFFF;
                return A | (B << 16);
            }
        }

        /// <summary>
        /// Computes the checksum of Length bytes of Buffer at Offset.
        /// </summary>
        internal static uint Compute(byte[] Buffer, int Offset, int Length)
        {
            uint a, b;
            return Compute(Buffer, Offset, Length, out a, out b);
        }

        /// <summary>
        /// Moves the window of Length bytes one byte on: Out leaves it, In enters it.
        /// </summary>
        internal static void Roll(ref uint A, ref uint B, byte Out, byte In, int Length)
        {
            unchecked
            {
                A = (A - Out + In) & 0xFFFF;
                B = (B - (uint)Length * Out + A) & 0xFFFF;
            }
        }

        /// <summary>
        /// Joins the two halves into the checksum.
        /// </summary>
        internal static uint Combine(uint A, uint B)
        {
            return A | (B << 16);
        }
    }
}
