// STAND-IN for Volume Shadow Copy (the native WhShadowCopy_XP/_2003/_2003_64 libraries behind VSS). There is
// no shadow copy here: MakeShadowCopy fails, so the engine takes its no-shadow-copy path and copies the live files.
using System;

namespace Wormhole.Common
{
    /// <summary>
    /// The members the engine calls; each library's class below answers with them.
    /// </summary>
    public class WhShadowCopyStandIn
    {
        public static int MakeShadowCopy(string Drive1, string Drive2, string Drive3, string LogPath, ref Guid DefaultProvider) { return -1; }
        public static IntPtr GetPointerBackupComponents() { return IntPtr.Zero; }
        public static IntPtr GetSnapshotSetId() { return IntPtr.Zero; }
        public static int FinalCleanup(bool AbnormalAbort, bool SnapshotCreated, IntPtr BackupComponents, IntPtr SnapshotSetId) { return 0; }
        public static IntPtr GetSource(int Position) { return IntPtr.Zero; }
    }

    public class WhShadowCopy_XP : WhShadowCopyStandIn { }

    public class WhShadowCopy_2003 : WhShadowCopyStandIn { }

    public class WhShadowCopy_2003_64 : WhShadowCopyStandIn { }
}
