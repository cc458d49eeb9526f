namespace Wormhole.Manager
{
    /// <summary>
    /// What the control panel shows: the manager screens or the restore browser.
    /// </summary>
    public enum Mode
    {
        Manager,
        Browser
    }

    /// <summary>
    /// Licence state of this copy. Evaluation has the value 0.
    /// </summary>
    public enum VersionType
    {
        Evaluation = 0,
        Regular = 1
    }
}

// Namespaces named by using lines of the manager's files that declare nothing the manager uses.
namespace Wormhole.Interface { }
namespace Wormhole.Manager.Common.Views { }
namespace Wormhole.Manager.Common.Views.HTML.Views { }
namespace WormholeManager { }
