using System;
using System.Threading;

namespace DeviceMonitor
{
    /// <summary>
    /// Handler of a volume change; the mask has one bit per drive letter, bit 0 for A.
    /// </summary>
    public delegate void DeviceVolumeAction(int mask);

    /// <summary>
    /// Watches a window's device-change messages and tells when media arrives in a drive or
    /// leaves it.
    /// </summary>
    public class DeviceVolumeMonitor
    {
        private DeviceWindowMessageHook m_hook;

        /// <summary>
        /// The messages of the window with this handle are watched.
        /// </summary>
        public DeviceVolumeMonitor(IntPtr hwnd)
        {
            m_hook = new DeviceWindowMessageHook(this);
            m_hook.AssignHandle(hwnd);
        }

        /// <summary>
        /// Messages are passed on only while this is set.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// When set, the events are raised on a pool thread, not on the window's thread.
        /// </summary>
        public bool AsynchronousEvents { get; set; }

        public event DeviceVolumeAction OnVolumeInserted;
        public event DeviceVolumeAction OnVolumeRemoved;

        internal void RefreshDeviceMap(bool inserted, int unitMask)
        {
            DeviceVolumeAction action = inserted ? OnVolumeInserted : OnVolumeRemoved;
            if (action == null)
            {
                return;
            }
            if (AsynchronousEvents)
            {
                ThreadPool.QueueUserWorkItem(delegate { action(unitMask); });
            }
            else
            {
                action(unitMask);
            }
        }
    }
}
