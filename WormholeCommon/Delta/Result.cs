using System;

namespace Wormhole.Delta
{
    /// <summary>
    /// Result of a signature, reverse delta or restore operation.
    /// The callers spell one meaning several ways; the spellings are aliases of one value.
    /// </summary>
    public enum Result
    {
        Failure = 0,
        FAILED = Failure,
        FAILURE = Failure,
        Success = 1,
        SUCCESS = Success,
        SUCCEEDED = Success
    }
}
