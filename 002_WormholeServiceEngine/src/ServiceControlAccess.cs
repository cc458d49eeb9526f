#region Using directives
using System;
using System.ServiceProcess;
using OopsBackup.Common.OopsBackupConfiguration;
using Wormhole.Common.OopsBackupConfiguration;
using OopsBackup.Common.Logging;
using OopsBackup.Common;

#endregion

namespace Wormhole.ServiceEngine
{
    /// <summary>
    /// Signature for status-change notifications; handlers receive the sender and an
    /// OnStatusChangedEventArgs with the change details.
    /// </summary>
    public delegate void OnStatusChanged(object sender, OnStatusChangedEventArgs EventArgs);

}
