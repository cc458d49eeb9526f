/*
 * Routes each shadow-copy operation to one of three helper classes in Wormhole.Common, chosen by
 * two flags. Vista2003 picks between the 2003 pair and the XP class. ThisIs64Bit is read only when
 * Vista2003 is true and picks between the 2003 and 2003_64 classes. All five methods branch the
 * same way, so while the flags stay unchanged, every call, including the cleanup call, reaches the
 * same class.
 */
#region

using System;

#endregion

namespace Wormhole.ServiceEngine
{
    public partial class Engine : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Returns the selected helper's int result unchanged; DefaultProvider is passed by ref, so
        /// any value the helper writes to it reaches the caller.
        /// </summary>
        private int Shadow_MakeShadow(string Drive1, string Drive2, string Drive3, string LogPath, ref System.Guid DefaultProvider)
        {
            // When Vista2003 is false, the XP class is used even if ThisIs64Bit is true, because
            // the bitness flag is checked only inside this branch.
            if (Vista2003 == true)
            {
                if (ThisIs64Bit == true)
                {
                    return Wormhole.Common.WhShadowCopy_2003_64.MakeShadowCopy(Drive1, Drive2, Drive3, LogPath, ref DefaultProvider);
                }
                else
                {
                    return Wormhole.Common.WhShadowCopy_2003.MakeShadowCopy(Drive1, Drive2, Drive3, LogPath, ref DefaultProvider);
                }
            }
            else
            {
                return Wormhole.Common.WhShadowCopy_XP.MakeShadowCopy(Drive1, Drive2, Drive3, LogPath, ref DefaultProvider);
            }
        }

        private IntPtr Shadow_GetPointerBackupComponents()
        {
            if (Vista2003 == true)
            {
                if (ThisIs64Bit == true)
                {
                    return Wormhole.Common.WhShadowCopy_2003_64.GetPointerBackupComponents();
                }
                else
                {
                    return Wormhole.Common.WhShadowCopy_2003.GetPointerBackupComponents();
                }
            }
            else
            {
                return Wormhole.Common.WhShadowCopy_XP.GetPointerBackupComponents();
            }
        }

        private IntPtr Shadow_GetSnapshotSetID()
        {
            if (Vista2003 == true)
            {
                if (ThisIs64Bit == true)
                {
                    return Wormhole.Common.WhShadowCopy_2003_64.GetSnapshotSetId();
                }
                else
                {
                    return Wormhole.Common.WhShadowCopy_2003.GetSnapshotSetId();
                }
            }
            else
            {
                return Wormhole.Common.WhShadowCopy_XP.GetSnapshotSetId();
            }
        }

        /// <summary>
        /// Its IntPtr parameters have the same types that Shadow_GetPointerBackupComponents and
        /// Shadow_GetSnapshotSetID return; all four arguments go unchanged to the selected class,
        /// and its int result is returned.
        /// </summary>
        private int Shadow_FinalCleanup(bool AbnormalAbort, bool SnapshotCreated, IntPtr passBackupComponents, IntPtr passSnapshotSetId)
        {
            if (Vista2003 == true)
            {
                if (ThisIs64Bit == true)
                {
                    return Wormhole.Common.WhShadowCopy_2003_64.FinalCleanup(AbnormalAbort, SnapshotCreated, passBackupComponents, passSnapshotSetId);
                }
                else
                {
                    return Wormhole.Common.WhShadowCopy_2003.FinalCleanup(AbnormalAbort, SnapshotCreated, passBackupComponents, passSnapshotSetId);
                }
            }
            else
            {
                return Wormhole.Common.WhShadowCopy_XP.FinalCleanup(AbnormalAbort, SnapshotCreated, passBackupComponents, passSnapshotSetId);
            }
        }

        /// <summary>
        /// Position is not checked here and goes straight to the selected class, whose IntPtr
        /// result is returned as is.
        /// </summary>
        private IntPtr Shadow_GetSource(int Position)
        {
            if (Vista2003 == true)
            {
                if (ThisIs64Bit == true)
                {
                    return Wormhole.Common.WhShadowCopy_2003_64.GetSource(Position);
                }
                else
                {
                    return Wormhole.Common.WhShadowCopy_2003.GetSource(Position);
                }
            }
            else
            {
                return Wormhole.Common.WhShadowCopy_XP.GetSource(Position);
            }
        }
    }
}
