namespace Freedb2.Devices;

internal enum DeviceChangeType
{
	DeviceInserted,
	DeviceRemoved
}

/// <summary>
/// dbch_devicetype of a DEV_BROADCAST_HDR (a DWORD).
/// </summary>
internal enum DeviceBroadcastType : uint
{
	Volume = 2
}

/// <summary>
/// dbcv_flags of a DEV_BROADCAST_VOLUME (a WORD).
/// </summary>
[System.Flags]
internal enum VolumeFlags : ushort
{
	Media = 1,
	Net = 2
}
