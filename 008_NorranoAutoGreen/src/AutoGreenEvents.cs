using System.ComponentModel;

namespace Norrano.AutoGreen
{
    /// <summary>
    /// Raised when a device pairing run has finished.
    /// </summary>
    public delegate void OnBluetoothAuthenticateCompletedEventHandler(object sender, RunWorkerCompletedEventArgs e);

    /// <summary>
    /// Raised when a device search has finished.
    /// </summary>
    public delegate void OnBluetoothDiscoveryCompletedEventHandler(object sender, RunWorkerCompletedEventArgs e);
}
