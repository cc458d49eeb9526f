using System;

namespace Wormhole.Common
{
    /// <summary>
    /// The enumerations shared by the manager, the engine and the mail notification.
    /// Where the code spells one meaning several ways, the spellings are aliases of one value.
    /// </summary>
    public static class Definitions
    {
        /// <summary>
        /// Result of a snapshot, a mirror run or a maintenance step.
        /// </summary>
        public enum OperationResults
        {
            Unsuccessful = 0,
            FAILED = Unsuccessful,
            FAILURE = Unsuccessful,
            Aborted = Unsuccessful,
            Successful = 1,
            Success = Successful,
            success = Successful,
            SUCCESS = Successful,
            SUCCEED = Successful,
            SUCCESSFUL = Successful,
            COMPLETE = Successful,
            DELETED = 2
        }
    }
}
