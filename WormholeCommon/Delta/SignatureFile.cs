using System;
using System.IO;
using System.Security.Cryptography;

namespace Wormhole.Delta
{
    /// <summary>
    /// Reads and writes signature files (.csdsig).
    /// Layout: "WHSG", protocol, sequence, block size, file length, file MD5, block count,
    /// then per block the weak checksum and the MD5, then the MD5 of everything before it.
    /// </summary>
    public static class SignatureFile
    {
        /// <summary>
        /// Extension of a signature file. In latest it is appended to the full name of the file.
        /// </summary>
        internal const string Extension = ".csdsig";

        private static readonly byte[] Magic = new byte[] { (byte)'W', (byte)'H', (byte)'S', (byte)'G' };

        private const int HeaderLength = 4 + 4 + 4 + 4 + 8 + 16 + 4;

        private const int BlockEntryLength = 4 + 16;

        /// <summary>
        /// Loads the signature file FileName. On failure Document is null.
        /// A signature of another protocol loads with its Protocol and Sequence only.
        /// </summary>
        public static Result GetDocument(out SignatureDocument Document, string FileName)
        {
            Document = null;
            try
            {
                if (string.IsNullOrEmpty(FileName) || !File.Exists(FileName))
                {
                    return Result.Failure;
                }

                byte[] data;
                using (FileStream stream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    if (stream.Length < HeaderLength + 16 || stream.Length > int.MaxValue)
                    {
                        return Result.Failure;
                    }
                    data = new byte[(int)stream.Length];
                    int done = 0;
                    while (done < data.Length)
                    {
                        int n = stream.Read(data, done, data.Length - done);
                        if (n <= 0)
                        {
                            return Result.Failure;
                        }
                        done += n;
                    }
                }

                for (int i = 0; i < Magic.Length; i++)
                {
                    if (data[i] != Magic[i])
                    {
                        return Result.Failure;
                    }
                }

                SignatureDocument document = new SignatureDocument();
                document.FileName = FileName;
                document.Protocol = BitConverter.ToInt32(data, 4);
                document.Sequence = BitConverter.ToInt32(data, 8);

                if (document.Protocol != SignatureDocument.CurrentProtocol)
                {
                    // The caller makes a new full copy for any other protocol.
                    Document = document;
                    return Result.Success;
                }

                // The trailer guards against a damaged or half written file.
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(data, 0, data.Length - 16);
                    for (int i = 0; i < 16; i++)
                    {
                        if (hash[i] != data[data.Length - 16 + i])
                        {
                            return Result.Failure;
                        }
                    }
                }

                document.BlockSize = BitConverter.ToInt32(data, 12);
                document.FileLength = BitConverter.ToInt64(data, 16);
                Buffer.BlockCopy(data, 24, document.FileHash, 0, 16);
                int count = BitConverter.ToInt32(data, 40);

                if (document.BlockSize <= 0 || document.FileLength < 0 || count < 0 ||
                    (long)HeaderLength + (long)count * BlockEntryLength + 16 != data.Length ||
                    count != (int)((document.FileLength + document.BlockSize - 1) / document.BlockSize))
                {
                    return Result.Failure;
                }

                document.Weak = new uint[count];
                document.Strong = new byte[count * 16];
                int offset = HeaderLength;
                for (int i = 0; i < count; i++)
                {
                    document.Weak[i] = BitConverter.ToUInt32(data, offset);
                    Buffer.BlockCopy(data, offset + 4, document.Strong, i * 16, 16);
                    offset += BlockEntryLength;
                }

                Document = document;
                return Result.Success;
            }
            catch
            {
                Document = null;
                return Result.Failure;
            }
        }

        /// <summary>
        /// Writes Document to FileName, replacing any file of that name, and sets Document.FileName.
        /// </summary>
        internal static void SetDocument(SignatureDocument Document, string FileName)
        {
            byte[] data;
            using (MemoryStream memory = new MemoryStream(HeaderLength + Document.BlockCount * BlockEntryLength + 16))
            {
                BinaryWriter writer = new BinaryWriter(memory);
                writer.Write(Magic);
                writer.Write(Document.Protocol);
                writer.Write(Document.Sequence);
                writer.Write(Document.BlockSize);
                writer.Write(Document.FileLength);
                writer.Write(Document.FileHash, 0, 16);
                writer.Write(Document.BlockCount);
                for (int i = 0; i < Document.BlockCount; i++)
                {
                    writer.Write(Document.Weak[i]);
                    writer.Write(Document.Strong, i * 16, 16);
                }
                writer.Flush();
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(memory.GetBuffer(), 0, (int)memory.Length);
                    writer.Write(hash);
                }
                writer.Flush();
                data = memory.ToArray();
            }

            using (FileStream stream = new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                stream.Write(data, 0, data.Length);
            }
            Document.FileName = FileName;
        }
    }
}
