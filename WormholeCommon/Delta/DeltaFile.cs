/*
 * Reads and writes reverse deltas. Writer puts an uncompressed header first, then buffers copy and
 * data instructions, merging neighbours, and streams them through Deflate; Close writes the header
 * over itself again so that values known only at the end (target length and hash) reach the file.
 * Apply reads the header back, checks the source length, and replays each instruction into Output
 * while feeding the same bytes to MD5. It then rejects the result unless its length and hash equal
 * the header's. The header has a fixed size, which lets Close overwrite it in place without
 * touching the compressed part.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace Wormhole.Delta
{
    /// <summary>
    /// Reads and writes reverse delta files (.dlt). A delta rebuilds an older version of a file
    /// (the target) from the version that replaced it (the source).
    /// Layout: "WHRD", format, source length and MD5, target length and MD5, target creation and
    /// write times (UTC ticks) and attributes, block size, then a deflated list of instructions:
    /// 1 = copy (source offset, length), 2 = data (length, bytes), 0 = end.
    /// </summary>
    internal static class DeltaFile
    {
        /// <summary>
        /// Extension of a delta file. It replaces the last extension of the versioned name.
        /// </summary>
        internal const string Extension = ".dlt";

        /// <summary>
        /// Header.Read compares Format for equality, so a file written with any other value is
        /// refused.
        /// </summary>
        internal const int CurrentFormat = 1;

        private static readonly byte[] Magic = new byte[] { (byte)'W', (byte)'H', (byte)'R', (byte)'D' };

        internal const byte OpEnd = 0;
        internal const byte OpCopy = 1;
        internal const byte OpData = 2;

        /// <summary>
        /// Pending data becomes its own instruction once it reaches this size; with 8192-byte
        /// blocks that happens after 128 calls to Data (128 × 8192 = 1,048,576).
        /// </summary>
        private const int MaxDataRun = 1024 * 1024;

        /// <summary>
        /// The fixed part at the start of a delta file.
        /// </summary>
        internal class Header
        {
            internal int Format = CurrentFormat;
            internal long SourceLength = 0;
            internal byte[] SourceHash = new byte[16];
            internal long TargetLength = 0;
            internal byte[] TargetHash = new byte[16];
            internal long TargetCreationTicks = 0;
            internal long TargetWriteTicks = 0;
            internal int TargetAttributes = 0;
            /// <summary>
            /// Apply does not read BlockSize; it only records the block size the copy offsets were
            /// found with.
            /// </summary>
            internal int BlockSize = 0;

            internal void Write(BinaryWriter Writer)
            {
                // The layout is always 80 bytes: 4 magic, 4 format, 8 + 16 source, 8 + 16 target,
                // 8 + 8 ticks, 4 attributes, 4 block size. Each hash is written as exactly 16
                // bytes of its array.
                Writer.Write(Magic);
                Writer.Write(Format);
                Writer.Write(SourceLength);
                Writer.Write(SourceHash, 0, 16);
                Writer.Write(TargetLength);
                Writer.Write(TargetHash, 0, 16);
                Writer.Write(TargetCreationTicks);
                Writer.Write(TargetWriteTicks);
                Writer.Write(TargetAttributes);
                Writer.Write(BlockSize);
            }

            internal static Header Read(BinaryReader Reader)
            {
                // ReadBytes returns fewer bytes at the end of the stream instead of throwing,
                // hence this length check and the hash length checks below.
                byte[] magic = Reader.ReadBytes(4);
                if (magic.Length != 4 || magic[0] != Magic[0] || magic[1] != Magic[1] || magic[2] != Magic[2] || magic[3] != Magic[3])
                {
                    throw new InvalidDataException("not a reverse delta file");
                }
                Header header = new Header();
                header.Format = Reader.ReadInt32();
                if (header.Format != CurrentFormat)
                {
                    throw new InvalidDataException("unknown reverse delta format " + header.Format.ToString());
                }
                header.SourceLength = Reader.ReadInt64();
                header.SourceHash = Reader.ReadBytes(16);
                header.TargetLength = Reader.ReadInt64();
                header.TargetHash = Reader.ReadBytes(16);
                header.TargetCreationTicks = Reader.ReadInt64();
                header.TargetWriteTicks = Reader.ReadInt64();
                header.TargetAttributes = Reader.ReadInt32();
                header.BlockSize = Reader.ReadInt32();
                if (header.SourceHash.Length != 16 || header.TargetHash.Length != 16 || header.SourceLength < 0 || header.TargetLength < 0)
                {
                    throw new InvalidDataException("damaged reverse delta header");
                }
                return header;
            }
        }

        /// <summary>
        /// Writes the instructions of a delta, joining adjacent copies and adjacent data.
        /// </summary>
        internal class Writer : IDisposable
        {
            private FileStream file;
            private DeflateStream deflate;
            private BinaryWriter writer;
            /// <summary>
            /// -1 means no copy is pending; a pending copy grows while calls continue at its end.
            /// </summary>
            private long copyOffset = -1;
            private long copyLength = 0;
            /// <summary>
            /// Literal bytes not yet written as an instruction.
            /// </summary>
            private MemoryStream data = new MemoryStream();

            /// <summary>
            /// Creates FileName and writes Header; the header is written again by Close.
            /// </summary>
            internal Writer(string FileName, Header Header)
            {
                // FileMode.Create truncates an existing file of the same name.
                file = new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                BinaryWriter headerWriter = new BinaryWriter(file);
                // The compressed instructions start after these 80 bytes; the target values
                // written now stay only until Close rewrites them.
                Header.Write(headerWriter);
                headerWriter.Flush();
                // leaveOpen is true, so disposing the deflate stream in Close keeps file open for
                // the seek and the second header.
                deflate = new DeflateStream(file, CompressionMode.Compress, true);
                writer = new BinaryWriter(new BufferedStream(deflate, 65536));
            }

            /// <summary>
            /// Adds Length bytes taken from the source at Offset.
            /// </summary>
            internal void Copy(long Offset, int Length)
            {
                // Pending data goes out first so that instructions stay in the order of the
                // target's bytes.
                FlushData();
                // Example: Copy(0, 8192) then Copy(8192, 8192) leave one pending copy (0, 16384);
                // a following Copy(100, 8192) flushes it and starts a new one. The int.MaxValue
                // bound keeps the cast in FlushCopy exact.
                if (copyOffset >= 0 && copyOffset + copyLength == Offset && copyLength + Length <= int.MaxValue)
                {
                    copyLength += Length;
                    return;
                }
                FlushCopy();
                copyOffset = Offset;
                copyLength = Length;
            }

            /// <summary>
            /// Adds Count literal bytes.
            /// </summary>
            internal void Data(byte[] Buffer, int Offset, int Count)
            {
                // Pending copy goes out first, for the same ordering reason as in Copy.
                FlushCopy();
                data.Write(Buffer, Offset, Count);
                if (data.Length >= MaxDataRun)
                {
                    FlushData();
                }
            }

            /// <summary>
            /// Ends the instructions and writes Header again at the start of the file.
            /// </summary>
            internal void Close(Header Header)
            {
                FlushCopy();
                FlushData();
                // Apply stops at this byte; a stream without it ends in an EndOfStreamException
                // there.
                writer.Write(OpEnd);
                writer.Flush();
                // Each layer is flushed in turn: BinaryWriter, then BufferedStream into deflate,
                // then disposing deflate writes its final block to file. Skipping a layer would
                // lose the tail of the instructions.
                writer.BaseStream.Flush();
                deflate.Dispose();
                deflate = null;
                // Only the first 80 bytes are overwritten, since the header written here has the
                // same size as the first.
                file.Seek(0, SeekOrigin.Begin);
                BinaryWriter headerWriter = new BinaryWriter(file);
                Header.Write(headerWriter);
                headerWriter.Flush();
                file.Dispose();
                file = null;
            }

            private void FlushCopy()
            {
                if (copyOffset >= 0)
                {
                    writer.Write(OpCopy);
                    writer.Write(copyOffset);
                    writer.Write((int)copyLength);
                    copyOffset = -1;
                    copyLength = 0;
                }
            }

            private void FlushData()
            {
                if (data.Length > 0)
                {
                    writer.Write(OpData);
                    writer.Write((int)data.Length);
                    // GetBuffer can return an array longer than the data, so only Length bytes are
                    // written; SetLength(0) then reuses the same buffer.
                    writer.Write(data.GetBuffer(), 0, (int)data.Length);
                    data.SetLength(0);
                }
            }

            /// <summary>
            /// After Close both fields are null and nothing happens here. Otherwise the file is
            /// closed with no end instruction and with the header given to the constructor.
            /// </summary>
            public void Dispose()
            {
                if (deflate != null)
                {
                    try
                    {
                        // Errors while disposing are ignored so that file below is still closed.
                        deflate.Dispose();
                    }
                    catch
                    {
                    }
                    deflate = null;
                }
                if (file != null)
                {
                    file.Dispose();
                    file = null;
                }
            }
        }

        /// <summary>
        /// Applies the delta in DeltaStream to the source in Source, writing the target to Output.
        /// Checks the source length, the target length and the target MD5; throws
        /// InvalidDataException when any of them does not match. Abort, when it turns true, stops
        /// the work with OperationCanceledException.
        /// </summary>
        internal static Header Apply(Stream Source, Stream DeltaStream, Stream Output, ref bool Abort)
        {
            // headerReader is left undisposed because disposing a BinaryReader closes DeltaStream
            // before the instructions are read.
            BinaryReader headerReader = new BinaryReader(DeltaStream);
            Header header = Header.Read(headerReader);
            // Only the length is compared; a source of the right length but other content is
            // caught by the target hash check at the end.
            if (Source.Length != header.SourceLength)
            {
                throw new InvalidDataException("the file to rebuild from is " + Source.Length.ToString() +
                    " bytes long, the delta was made from a file of " + header.SourceLength.ToString() + " bytes");
            }

            long written = 0;
            byte[] buffer = new byte[65536];
            using (MD5 md5 = MD5.Create())
            {
                // leaveOpen keeps the caller's DeltaStream open after the instructions are read.
                using (DeflateStream deflate = new DeflateStream(DeltaStream, CompressionMode.Decompress, true))
                {
                    BinaryReader reader = new BinaryReader(new BufferedStream(deflate, 65536));
                    while (true)
                    {
                        // Abort is checked once per instruction, so one large copy or data run
                        // finishes before it is seen.
                        if (Abort)
                        {
                            throw new OperationCanceledException();
                        }
                        byte op = reader.ReadByte();
                        if (op == OpEnd)
                        {
                            break;
                        }
                        else if (op == OpCopy)
                        {
                            long offset = reader.ReadInt64();
                            int length = reader.ReadInt32();
                            // Example: a 10000-byte source and a copy at 8192 of 8192 bytes would
                            // end at 16384, past the source, so it is refused.
                            if (offset < 0 || length < 0 || offset + length > Source.Length)
                            {
                                throw new InvalidDataException("damaged reverse delta: copy outside the file");
                            }
                            // Copies may point anywhere in the source and in any order, so Source
                            // must be seekable.
                            Source.Seek(offset, SeekOrigin.Begin);
                            while (length > 0)
                            {
                                int n = Source.Read(buffer, 0, Math.Min(buffer.Length, length));
                                if (n <= 0)
                                {
                                    throw new EndOfStreamException("the file to rebuild from ended early");
                                }
                                md5.TransformBlock(buffer, 0, n, null, 0);
                                Output.Write(buffer, 0, n);
                                written += n;
                                length -= n;
                            }
                        }
                        else if (op == OpData)
                        {
                            int length = reader.ReadInt32();
                            if (length < 0)
                            {
                                throw new InvalidDataException("damaged reverse delta: negative data length");
                            }
                            while (length > 0)
                            {
                                // Read can return fewer bytes than asked from the decompressed
                                // stream, hence the loop.
                                int n = reader.Read(buffer, 0, Math.Min(buffer.Length, length));
                                if (n <= 0)
                                {
                                    throw new EndOfStreamException("damaged reverse delta: data ended early");
                                }
                                md5.TransformBlock(buffer, 0, n, null, 0);
                                Output.Write(buffer, 0, n);
                                written += n;
                                length -= n;
                            }
                        }
                        else
                        {
                            throw new InvalidDataException("damaged reverse delta: unknown instruction " + op.ToString());
                        }
                        // Checked after each instruction, so an oversized delta stops early
                        // instead of writing all its excess.
                        if (written > header.TargetLength)
                        {
                            throw new InvalidDataException("the rebuilt file is longer than the version it stands for");
                        }
                    }
                }
                // Finishing with an empty block makes md5.Hash available.
                md5.TransformFinalBlock(new byte[0], 0, 0);
                if (written != header.TargetLength)
                {
                    throw new InvalidDataException("the rebuilt file is " + written.ToString() + " bytes long instead of " + header.TargetLength.ToString());
                }
                if (!BlockMatcher.SameHash(md5.Hash, 0, header.TargetHash))
                {
                    throw new InvalidDataException("the rebuilt file does not match the version the delta stands for (wrong file to rebuild from, or damaged delta)");
                }
            }
            // Output is flushed but not closed; it belongs to the caller, who may pass Stream.Null
            // only to check a delta.
            Output.Flush();
            return header;
        }
    }
}
