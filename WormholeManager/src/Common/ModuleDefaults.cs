using Wormhole.Common;

namespace Wormhole.Manager.Common
{
    /// <summary>
    /// The settings a new module starts with (the wizard's, the folder panel's and a new special folder's).
    /// </summary>
    internal static class ModuleDefaults
    {
        /// <summary>
        /// A module backed up daily, keeping 5 reverse deltas reset every 30, with no shadow copy.
        /// </summary>
        internal static XMLModule Create(string ModuleName, bool SpecialFolder)
        {
            XMLModule module = new XMLModule();
            module.ModuleName = ModuleName;
            module.UseFSWList = false;
            module.SpecialFolder = SpecialFolder;
            module.Details.ReverseDelta = 5;
            module.Details.ReverseDeltaResetCount = 30;
            module.ShadowCopy = false;
            module.Details.ContinueWithSnapshotFail = false;
            module.Frequency = Definitions.Frequencies.Daily;
            module.FrequencyHoursOrMinutes = 1;
            return module;
        }
    }
}
