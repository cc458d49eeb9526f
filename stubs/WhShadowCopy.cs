// STAND-IN for Volume Shadow Copy (the native WhShadowCopy_XP/_2003/_2003_64 libraries behind VSS). There is
// no shadow copy here: MakeShadowCopy fails, so the engine takes its no-shadow-copy path and copies the live files.
using System;

namespace Wormhole.Common
{
    public static class WhShadowCopy_XP
    {
        public static int MakeShadowCopy(string Drive1, string Drive2, string Drive3, string LogPath, ref Guid DefaultProvider) { return -1; }
        public static IntPtr GetPointerBackupComponents() { return IntPtr.Zero; }
        public static IntPtr GetSnapshotSetId() { return IntPtr.Zero; }
        public static int FinalCleanup(bool AbnormalAbort, bool SnapshotCreated, IntPtr BackupComponents, IntPtr SnapshotSetId) { return 0; }
        public static IntPtr GetSource(int Position) { return IntPtr.Zero; }
    }

    public static class WhShadowCopy_2003
    {
        public static int MakeShadowCopy(string Drive1, string Drive2, string Drive3, string LogPath, ref Guid DefaultProvider) { return -1; }
        public static IntPtr GetPointerBackupComponents() { return IntPtr.Zero; }
        public static IntPtr GetSnapshotSetId() { return IntPtr.Zero; }
        public static int FinalCleanup(bool AbnormalAbort, bool SnapshotCreated, IntPtr BackupComponents, IntPtr SnapshotSetId) { return 0; }
        public static IntPtr GetSource(int Position) { return IntPtr.Zero; }
    }

    public static class WhShadowCopy_2003_64
    {
        public static int MakeShadowCopy(string Drive1, string Drive2, string Drive3, string LogPath, ref Guid DefaultProvider) { return -1; }
        public static IntPtr GetPointerBackupComponents() { return IntPtr.Zero; }
        public static IntPtr GetSnapshotSetId() { return IntPtr.Zero; }
        public static int FinalCleanup(bool AbnormalAbort, bool SnapshotCreated, IntPtr BackupComponents, IntPtr SnapshotSetId) { return 0; }
        public static IntPtr GetSource(int Position) { return IntPtr.Zero; }
    }
}
