/*
 * Watches the window messages it receives for hardware-change broadcasts and reacts only to volume
 * arrivals and completed removals that affect media. When the owning monitor is enabled, it passes
 * the arrival flag and the unit mask to the owner's RefreshDeviceMap. Other device types and
 * events are ignored.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DeviceMonitor
{
    internal class DeviceWindowMessageHook : NativeWindow
    {
        #region Win32 Constants

        #region Device Change 
        /// <summary>
        /// Device types reported in a device broadcast header
        /// </summary>
        public enum DeviceType
        {
            Oem = 0,
            DevNode = 1,
            Volume = 2,
            Port = 3,
            Net = 4,
            DeviceInterface = 5,
            Handle = 6
        }

        /// <summary>
        /// Notifies an application of a change
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct DEV_BROADCAST_HDR
        {
            public int dbcc_size;
            public DeviceType dbcc_devicetype;
            int dbcc_reserved;
        }

        /// <summary>
        /// Starts with the same three fields as DEV_BROADCAST_HDR, so one pointer can be read as
        /// the header first to learn the device type.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct DEV_BROADCAST_VOLUME
        {
            public int dbcv_size;
            public DeviceType dbcv_devicetype;
            int dbcv_reserved;
            /// <summary>
            /// Holds one bit per drive letter, with bit 0 for A, so a value of 4 names drive C.
            /// </summary>
            public int dbcv_unitmask;
            public int dbcv_flags;

        }

        /// <summary>
        /// Identifies the message that the system has detected a change in the hardware configuration
        /// </summary>
        const int WM_DEVICECHANGE = 0x0219;

        /// <summary>
        /// Device event types
        /// </summary>
        const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        const int DBT_CONFIGCHANGECANCELED = 0x0019;
        const int DBT_CONFIGCHANGED = 0x0018;
        const int DBT_CUSTOMEVENT = 0x8006;
        const int DBT_DEVICEARRIVAL = 0x8000;
        const int DBT_DEVICEQUERYREMOVE = 0x8001;
        const int DBT_DEVICEQUERYREMOVEFAILED = 0x8002;
        const int DBT_DEVICEREMOVEPENDING = 0x8003;
        const int DBT_DEVICETYPESPECIFIC = 0x8005;

        /// <summary>
        /// Change affects media in the drive
        /// </summary>
        const int DBTF_MEDIA = 0x0001;

        #endregion
        #endregion



        DeviceVolumeMonitor m_owner;

        public DeviceWindowMessageHook(DeviceVolumeMonitor owner)
        {
            m_owner = owner;
        }

        object _lock = new object();
        /// <summary>
        /// The lock lets only one message at a time be handled on this instance.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            lock (_lock)
            {
                // Default handling runs first, whatever the message.
                base.WndProc(ref m);
                if (m.Msg == WM_DEVICECHANGE)
                {
                    if (m_owner.Enabled)
                    {
                        // For WM_DEVICECHANGE, wParam holds the event type and lParam points at
                        // the broadcast structure.
                        int w = (int)m.WParam;
                        if (w == DBT_DEVICEARRIVAL || w == DBT_DEVICEREMOVECOMPLETE)
                        {
                            // Reads only the common header, because the rest of the layout depends
                            // on the device type.
                            DEV_BROADCAST_HDR vol = (DEV_BROADCAST_HDR)Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_HDR));
                            if (vol.dbcc_devicetype == DeviceType.Volume)
                            {
                                DEV_BROADCAST_VOLUME dbv = (DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_VOLUME));
                                // For example, a dbcv_flags value of 1 has the media bit set, so
                                // the owner is notified.
                                if (0 != (dbv.dbcv_flags & DBTF_MEDIA))
                                {
                                    // Passes true for an arrival and false for a completed
                                    // removal.
                                    m_owner.RefreshDeviceMap(w == DBT_DEVICEARRIVAL, dbv.dbcv_unitmask);
                                }
                            }
                        }
                    }
                }
            }

        }




    }
}
