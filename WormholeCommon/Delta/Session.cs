using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Wormhole.Delta
{
    /// <summary>
    /// Reverse delta of one large file in one snapshot.
    /// The newest version of the file is kept whole in latest (DestinationFile) with its signature
    /// next to it (DestinationFile + ".csdsig"). When the file changes, the new version is copied
    /// to latest and the version it replaces is kept in history only as a reverse delta (.dlt):
    /// the instructions that rebuild the older version from the newer one.
    /// </summary>
    public class Session
    {
        private const int ChunkSize = 1024 * 1024;

        /// <summary>
        /// The signature of the version being replaced, loaded by the caller with
        /// SignatureFile.GetDocument. Needed by GenerateReverseDelta, which deletes the file it names
        /// once the delta is written.
        /// </summary>
        public SignatureDocument SessionSignatureOld;

        /// <summary>
        /// The errors of the last operation, in the order they happened.
        /// </summary>
        public List<string> ErrorList = new List<string>();

        private string sourceFile;
        private string oldFile;
        private string destinationFile;
        private bool isShadowCopy;
        private string displayName;
        private Stream logStream;
        private object logLock;
        private ReverseDeltaOptions options;
        private bool logDetails;

        /// <summary>
        /// Prepares a session.
        /// </summary>
        /// <param name="SourceFile">The new version to back up (the shadow copy path when IsShadowCopy).</param>
        /// <param name="OldFile">The replaced version, already moved aside under its versioned name
        /// (the "alt" timestamped name); "" when only a copy and signature are made.</param>
        /// <param name="DestinationFile">The name of the file in latest, where the new version goes.</param>
        /// <param name="IsShadowCopy">True when SourceFile is in a volume shadow copy.</param>
        /// <param name="DisplayName">The original name of the source file, used in messages.</param>
        /// <param name="LogStream">The module's log stream, or null for no log.</param>
        /// <param name="LogLock">The lock taken around every write to LogStream.</param>
        /// <param name="Options">Block size of the signature written for the new version.</param>
        /// <param name="Verbosity">The log level: 0 (Low) writes details, anything else only errors.</param>
        public Session(string SourceFile, string OldFile, string DestinationFile, bool IsShadowCopy, string DisplayName,
            Stream LogStream, ref object LogLock, ReverseDeltaOptions Options, IConvertible Verbosity)
        {
            sourceFile = SourceFile;
            oldFile = OldFile == null ? "" : OldFile;
            destinationFile = DestinationFile;
            isShadowCopy = IsShadowCopy;
            displayName = string.IsNullOrEmpty(DisplayName) ? SourceFile : DisplayName;
            logStream = LogStream;
            logLock = LogLock == null ? new object() : LogLock;
            options = Options == null ? new ReverseDeltaOptions(0) : Options;
            logDetails = true;
            try
            {
                logDetails = Verbosity == null || Convert.ToInt32(Verbosity) == 0;
            }
            catch
            {
                logDetails = true;
            }
        }

        /// <summary>
        /// Name of the signature of the new version: the name in latest plus ".csdsig".
        /// </summary>
        private string SignatureFileName
        {
            get { return destinationFile + SignatureFile.Extension; }
        }

        /// <summary>
        /// Copies the source file to the destination (CopyFile true), or reads the destination as it
        /// is (CopyFile false), and writes the signature of what is now in the destination, with
        /// sequence 0. The destination gets the times and attributes of the source. Progress grows
        /// by the bytes read. On failure or abort nothing of this session is left behind.
        /// </summary>
        public Result GenerateNewFileSignatureCopy(bool CopyFile, ref bool AbortSnapshot, ref long Progress)
        {
            ErrorList.Clear();
            Log(true, "Copy and signature: " + displayName + " -> " + destinationFile + (isShadowCopy ? " (shadow copy " + sourceFile + ")" : ""));
            bool wroteDestination = false;
            bool wroteSignature = false;
            try
            {
                if (CopyFile && !File.Exists(sourceFile))
                {
                    return Fail("Source file not found: " + sourceFile, false, false, false);
                }
                if (!CopyFile && !File.Exists(destinationFile))
                {
                    return Fail("File not found: " + destinationFile, false, false, false);
                }

                SignatureDocument signature;
                using (SignatureBuilder builder = new SignatureBuilder(options.BlockSize))
                {
                    wroteDestination = CopyFile;
                    if (!CopyAndScan(CopyFile ? sourceFile : destinationFile, CopyFile ? destinationFile : null, builder, null, ref AbortSnapshot, ref Progress))
                    {
                        return Fail("Aborted: " + displayName, wroteDestination, false, true);
                    }
                    signature = builder.Finish(0);
                }

                wroteSignature = true;
                ClearReadOnly(SignatureFileName);
                SignatureFile.SetDocument(signature, SignatureFileName);

                if (CopyFile)
                {
                    CopyTimesAndAttributes(sourceFile, destinationFile);
                }
                Log(true, "Copy and signature done: " + destinationFile + ", " + signature.FileLength.ToString() + " bytes, " + signature.BlockCount.ToString() + " blocks");
                return Result.Success;
            }
            catch (Exception ex)
            {
                return Fail(displayName + ": " + ex.Message, wroteDestination, wroteSignature, false);
            }
        }

        /// <summary>
        /// Copies the source file to the destination while writing the signature of the new version
        /// (sequence one more than SessionSignatureOld), and writes the reverse delta that rebuilds
        /// the replaced version (OldFile) from the new one, under GetDeltaFileName(). The delta is
        /// checked against the new copy before OldFile and the old signature are deleted.
        /// Progress grows by the bytes copied. On failure or abort the old file and old signature
        /// are left untouched and nothing of this session is left behind.
        /// </summary>
        public Result GenerateReverseDelta(ref bool AbortSnapshot, ref long Progress)
        {
            ErrorList.Clear();
            string deltaFile = GetDeltaFileName();
            Log(true, "Reverse delta: " + displayName + " -> " + destinationFile + ", old version " + oldFile + " -> " + deltaFile);
            bool wroteDestination = false;
            bool wroteSignature = false;
            bool wroteDelta = false;
            try
            {
                if (SessionSignatureOld == null)
                {
                    return Fail("No signature of the previous version of " + displayName, false, false, false);
                }
                if (SessionSignatureOld.Protocol != SignatureDocument.CurrentProtocol || SessionSignatureOld.BlockSize <= 0)
                {
                    return Fail("Unusable signature of the previous version of " + displayName, false, false, false);
                }
                if (oldFile == "" || !File.Exists(oldFile))
                {
                    return Fail("Previous version not found: " + oldFile, false, false, false);
                }
                if (!File.Exists(sourceFile))
                {
                    return Fail("Source file not found: " + sourceFile, false, false, false);
                }

                // 1. Copy the new version to latest, building its signature and finding where the
                //    blocks of the old version occur in it.
                SignatureDocument signature;
                long[] matchOffsets;
                using (SignatureBuilder builder = new SignatureBuilder(options.BlockSize))
                {
                    using (BlockMatcher matcher = new BlockMatcher(SessionSignatureOld))
                    {
                        wroteDestination = true;
                        if (!CopyAndScan(sourceFile, destinationFile, builder, matcher, ref AbortSnapshot, ref Progress))
                        {
                            return Fail("Aborted: " + displayName, true, false, true);
                        }
                        matchOffsets = matcher.MatchOffsets;
                    }
                    signature = builder.Finish(SessionSignatureOld.Sequence + 1);
                }

                // 2. Express the old version in blocks of the new one. Every block of the old file
                //    is read and hashed: a block is copied from the new file only when its bytes
                //    hash as its signature says and the same bytes were found in the new file;
                //    anything else goes into the delta as data.
                wroteDelta = true;
                long copied = 0;
                long literal = 0;
                if (!WriteDelta(deltaFile, signature, matchOffsets, ref AbortSnapshot, out copied, out literal))
                {
                    return Fail("Aborted: " + displayName, true, false, true, true);
                }

                // 3. Check that the delta rebuilds the old version from the new copy.
                using (FileStream source = new FileStream(destinationFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (FileStream delta = new FileStream(deltaFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        DeltaFile.Apply(source, delta, Stream.Null, ref AbortSnapshot);
                    }
                }

                // 4. The new signature, then the times of the new copy.
                wroteSignature = true;
                ClearReadOnly(SignatureFileName);
                SignatureFile.SetDocument(signature, SignatureFileName);
                CopyTimesAndAttributes(sourceFile, destinationFile);

                Log(true, "Reverse delta done: " + deltaFile + ", " + GetDeltaDataFileSize().ToString() + " bytes (" +
                    copied.ToString() + " bytes from the new version, " + literal.ToString() + " bytes of data), sequence " + signature.Sequence.ToString());

                // 5. The delta stands for the old version now: its whole copy and its signature go.
                DeleteQuietly(oldFile);
                if (!string.IsNullOrEmpty(SessionSignatureOld.FileName) &&
                    !string.Equals(SessionSignatureOld.FileName, SignatureFileName, StringComparison.OrdinalIgnoreCase))
                {
                    DeleteQuietly(SessionSignatureOld.FileName);
                }
                return Result.Success;
            }
            catch (OperationCanceledException)
            {
                return Fail("Aborted: " + displayName, wroteDestination, wroteSignature, true, wroteDelta);
            }
            catch (Exception ex)
            {
                return Fail(displayName + ": " + ex.Message, wroteDestination, wroteSignature, false, wroteDelta);
            }
        }

        /// <summary>
        /// Size of the signature of the new version, 0 when there is none.
        /// </summary>
        public long GetSignatureFileSize()
        {
            return FileSize(SignatureFileName);
        }

        /// <summary>
        /// Size of the file in latest, 0 when there is none.
        /// </summary>
        public long GetDestinationFileSize()
        {
            return FileSize(destinationFile);
        }

        /// <summary>
        /// Name of the reverse delta: the versioned name of the old file with its last extension
        /// replaced by ".dlt" (so "name-stamp.alt" gives "name-stamp.dlt"). "" without an old file.
        /// </summary>
        public string GetDeltaFileName()
        {
            if (string.IsNullOrEmpty(oldFile))
            {
                return "";
            }
            int dot = oldFile.LastIndexOf('.');
            int slash = oldFile.LastIndexOfAny(new char[] { '\\', '/' });
            if (dot <= slash)
            {
                return oldFile + DeltaFile.Extension;
            }
            return oldFile.Substring(0, dot) + DeltaFile.Extension;
        }

        /// <summary>
        /// Size of the reverse delta, 0 when there is none.
        /// </summary>
        public long GetDeltaDataFileSize()
        {
            string name = GetDeltaFileName();
            return name == "" ? 0 : FileSize(name);
        }

        /// <summary>
        /// Rebuilds the older version that a reverse delta stands for.
        /// SourceFile is the newer version the delta was made against (the file in latest, or the
        /// version rebuilt from the next delta of a chain); DeltaFile is the .dlt; the older version
        /// is written to DestinationFile (replacing a file of that name; it may be SourceFile
        /// itself) with its original times and attributes. To go back several versions, apply the
        /// deltas from the newest to the oldest, each to the output of the one before.
        /// Messages receives the errors. DeleteSource: when true on entry, SourceFile is deleted
        /// after a successful rebuild (an intermediate version of a chain); on return it is true
        /// only when SourceFile was deleted.
        /// </summary>
        public static Result RestoreDeltaFile(string SourceFile, string DeltaFile, string DestinationFile, out List<string> Messages, ref bool DeleteSource)
        {
            Messages = new List<string>();
            bool deleteSource = DeleteSource;
            DeleteSource = false;
            string temporary = DestinationFile + ".rdtmp";
            try
            {
                if (string.IsNullOrEmpty(SourceFile) || !File.Exists(SourceFile))
                {
                    Messages.Add("File to rebuild from not found: " + SourceFile);
                    return Result.Failure;
                }
                if (string.IsNullOrEmpty(DeltaFile) || !File.Exists(DeltaFile))
                {
                    Messages.Add("Delta file not found: " + DeltaFile);
                    return Result.Failure;
                }
                if (string.IsNullOrEmpty(DestinationFile))
                {
                    Messages.Add("No file to restore to");
                    return Result.Failure;
                }

                CreateFolderOf(DestinationFile);
                Wormhole.Delta.DeltaFile.Header header;
                bool abort = false;
                using (FileStream source = new FileStream(SourceFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (FileStream delta = new FileStream(DeltaFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (FileStream output = new FileStream(temporary, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            header = Wormhole.Delta.DeltaFile.Apply(source, delta, output, ref abort);
                        }
                    }
                }

                if (File.Exists(DestinationFile))
                {
                    ClearReadOnly(DestinationFile);
                    File.Delete(DestinationFile);
                }
                File.Move(temporary, DestinationFile);

                try
                {
                    if (header.TargetCreationTicks > 0)
                    {
                        File.SetCreationTimeUtc(DestinationFile, new DateTime(header.TargetCreationTicks, DateTimeKind.Utc));
                    }
                    if (header.TargetWriteTicks > 0)
                    {
                        File.SetLastWriteTimeUtc(DestinationFile, new DateTime(header.TargetWriteTicks, DateTimeKind.Utc));
                    }
                    if (header.TargetAttributes != 0)
                    {
                        File.SetAttributes(DestinationFile, (FileAttributes)header.TargetAttributes);
                    }
                }
                catch (Exception ex)
                {
                    // The content is right; only the times or attributes could not be set.
                    Messages.Add("Times or attributes not restored on " + DestinationFile + ": " + ex.Message);
                }

                if (deleteSource && !SamePath(SourceFile, DestinationFile))
                {
                    ClearReadOnly(SourceFile);
                    File.Delete(SourceFile);
                    DeleteSource = true;
                }
                return Result.Success;
            }
            catch (Exception ex)
            {
                Messages.Add("Cannot rebuild " + DestinationFile + " from " + SourceFile + " and " + DeltaFile + ": " + ex.Message);
                DeleteQuietly(temporary);
                return Result.Failure;
            }
        }

        /// <summary>
        /// Reads Input to its end, writing it to Output when one is given, feeding every byte to the
        /// signature builder and to the matcher when one is given. Returns false on abort.
        /// </summary>
        private bool CopyAndScan(string Input, string Output, SignatureBuilder Builder, BlockMatcher Matcher,
            ref bool AbortSnapshot, ref long Progress)
        {
            int extra = Matcher == null ? 0 : SessionSignatureOld.BlockSize;
            byte[] buffer = new byte[Math.Max(ChunkSize, 4 * extra) + extra];
            long bufferStart = 0;
            int bufferLength = 0;

            FileStream output = null;
            try
            {
                using (FileStream input = new FileStream(Input, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 65536, FileOptions.SequentialScan))
                {
                    if (Output != null)
                    {
                        CreateFolderOf(Output);
                        ClearReadOnly(Output);
                        output = new FileStream(Output, FileMode.Create, FileAccess.Write, FileShare.None, 65536);
                    }

                    while (true)
                    {
                        if (AbortSnapshot)
                        {
                            return false;
                        }

                        // Keep only the bytes the matcher still needs.
                        int keep = 0;
                        if (Matcher != null)
                        {
                            keep = (int)(bufferStart + bufferLength - Matcher.Position);
                            if (keep < 0)
                            {
                                keep = 0;
                            }
                        }
                        if (keep > 0 && keep < bufferLength)
                        {
                            System.Buffer.BlockCopy(buffer, bufferLength - keep, buffer, 0, keep);
                        }
                        bufferStart += bufferLength - keep;
                        bufferLength = keep;

                        int read = input.Read(buffer, bufferLength, buffer.Length - bufferLength);
                        if (read <= 0)
                        {
                            break;
                        }
                        if (output != null)
                        {
                            output.Write(buffer, bufferLength, read);
                        }
                        Builder.Append(buffer, bufferLength, read);
                        bufferLength += read;
                        Progress += read;

                        if (Matcher != null)
                        {
                            Matcher.Scan(buffer, bufferStart, bufferLength);
                        }
                    }
                }
                if (output != null)
                {
                    output.Flush();
                }
                return true;
            }
            finally
            {
                if (output != null)
                {
                    output.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes the reverse delta of the old file. Returns false on abort.
        /// </summary>
        private bool WriteDelta(string DeltaFileName, SignatureDocument NewSignature, long[] MatchOffsets,
            ref bool AbortSnapshot, out long Copied, out long Literal)
        {
            Copied = 0;
            Literal = 0;
            int blockSize = SessionSignatureOld.BlockSize;
            int fullBlocks = SessionSignatureOld.FullBlockCount;

            FileInfo oldInfo = new FileInfo(oldFile);
            DeltaFile.Header header = new DeltaFile.Header();
            header.SourceLength = NewSignature.FileLength;
            header.SourceHash = (byte[])NewSignature.FileHash.Clone();
            header.BlockSize = blockSize;
            try
            {
                header.TargetCreationTicks = oldInfo.CreationTimeUtc.Ticks;
                header.TargetWriteTicks = oldInfo.LastWriteTimeUtc.Ticks;
                header.TargetAttributes = (int)oldInfo.Attributes;
            }
            catch
            {
            }

            byte[] block = new byte[blockSize];
            using (MD5 fileHash = MD5.Create())
            {
                using (MD5 blockHash = MD5.Create())
                {
                    using (DeltaFile.Writer writer = new DeltaFile.Writer(DeltaFileName, header))
                    {
                        using (FileStream old = new FileStream(oldFile, FileMode.Open, FileAccess.Read, FileShare.Read, 65536, FileOptions.SequentialScan))
                        {
                            long offset = 0;
                            int index = 0;
                            while (true)
                            {
                                if (AbortSnapshot)
                                {
                                    return false;
                                }
                                int length = ReadFully(old, block, blockSize);
                                if (length <= 0)
                                {
                                    break;
                                }
                                fileHash.TransformBlock(block, 0, length, null, 0);

                                bool copy = false;
                                if (length == blockSize && index < fullBlocks && MatchOffsets[index] >= 0)
                                {
                                    byte[] hash = blockHash.ComputeHash(block, 0, length);
                                    copy = BlockMatcher.SameHash(SessionSignatureOld.Strong, index * 16, hash);
                                }
                                if (copy)
                                {
                                    writer.Copy(MatchOffsets[index], length);
                                    Copied += length;
                                }
                                else
                                {
                                    writer.Data(block, 0, length);
                                    Literal += length;
                                }
                                offset += length;
                                index++;
                            }
                            fileHash.TransformFinalBlock(new byte[0], 0, 0);
                            header.TargetLength = offset;
                            header.TargetHash = (byte[])fileHash.Hash.Clone();
                        }
                        writer.Close(header);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Records the error, removes what this session wrote, and returns Failure.
        /// </summary>
        private Result Fail(string Message, bool RemoveDestination, bool RemoveSignature, bool Aborted)
        {
            return Fail(Message, RemoveDestination, RemoveSignature, Aborted, false);
        }

        private Result Fail(string Message, bool RemoveDestination, bool RemoveSignature, bool Aborted, bool RemoveDelta)
        {
            if (!Aborted)
            {
                ErrorList.Add(Message);
            }
            Log(false, (Aborted ? "Reverse delta aborted: " : "Reverse delta error: ") + Message);
            if (RemoveDestination)
            {
                DeleteQuietly(destinationFile);
            }
            if (RemoveSignature)
            {
                DeleteQuietly(SignatureFileName);
            }
            if (RemoveDelta)
            {
                DeleteQuietly(GetDeltaFileName());
            }
            return Result.Failure;
        }

        private void Log(bool Detail, string Text)
        {
            if (logStream == null || (Detail && !logDetails))
            {
                return;
            }
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " - " + Text + "\r\n");
                lock (logLock)
                {
                    logStream.Write(data, 0, data.Length);
                    logStream.Flush();
                }
            }
            catch
            {
            }
        }

        private static int ReadFully(Stream Input, byte[] Buffer, int Count)
        {
            int done = 0;
            while (done < Count)
            {
                int n = Input.Read(Buffer, done, Count - done);
                if (n <= 0)
                {
                    break;
                }
                done += n;
            }
            return done;
        }

        private static void CopyTimesAndAttributes(string From, string To)
        {
            try
            {
                FileInfo info = new FileInfo(From);
                File.SetCreationTimeUtc(To, info.CreationTimeUtc);
                File.SetLastWriteTimeUtc(To, info.LastWriteTimeUtc);
                File.SetLastAccessTimeUtc(To, info.LastAccessTimeUtc);
                File.SetAttributes(To, info.Attributes);
            }
            catch
            {
                // The write time matters most: the change check compares it with the source.
                try
                {
                    File.SetLastWriteTimeUtc(To, File.GetLastWriteTimeUtc(From));
                }
                catch
                {
                }
            }
        }

        private static long FileSize(string FileName)
        {
            try
            {
                if (!string.IsNullOrEmpty(FileName) && File.Exists(FileName))
                {
                    return new FileInfo(FileName).Length;
                }
            }
            catch
            {
            }
            return 0;
        }

        private static void ClearReadOnly(string FileName)
        {
            try
            {
                if (File.Exists(FileName))
                {
                    FileAttributes attributes = File.GetAttributes(FileName);
                    if ((attributes & FileAttributes.ReadOnly) != 0)
                    {
                        File.SetAttributes(FileName, attributes & ~FileAttributes.ReadOnly);
                    }
                }
            }
            catch
            {
            }
        }

        private static void DeleteQuietly(string FileName)
        {
            try
            {
                if (!string.IsNullOrEmpty(FileName) && File.Exists(FileName))
                {
                    ClearReadOnly(FileName);
                    File.Delete(FileName);
                }
            }
            catch
            {
            }
        }

        private static void CreateFolderOf(string FileName)
        {
            int slash = FileName.LastIndexOfAny(new char[] { '\\', '/' });
            if (slash > 0)
            {
                string folder = FileName.Substring(0, slash);
                if (!(folder.Length == 2 && folder[1] == ':') && !Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }
        }

        private static bool SamePath(string First, string Second)
        {
            try
            {
                return string.Equals(Path.GetFullPath(First), Path.GetFullPath(Second), StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return string.Equals(First, Second, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
