using System;
using System.Windows.Forms;

namespace DeviceMonitor
{
            /// <summary>
    /// Exception definition
    /// </summary>
    public class DeviceVolumeMonitorException : ApplicationException
    {
    }
}
