#region Using directives
using System;
using System.ServiceProcess;

#endregion

namespace Wormhole.ServiceEngine
{
    /// <summary>
    /// Signature for status-change notifications; handlers receive the sender and an
    /// OnStatusChangedEventArgs with the change details.
    /// </summary>
    public delegate void OnStatusChanged(object sender, OnStatusChangedEventArgs EventArgs);

}
