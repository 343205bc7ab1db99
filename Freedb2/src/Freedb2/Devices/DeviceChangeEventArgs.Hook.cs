namespace Freedb2.Devices;

internal partial class DeviceChangeEventArgs
{
	// Start-up hook of the obfuscator's runtime; it does nothing here.
	static partial void InitializeInstance(DeviceChangeEventArgs instance);
}
