/*
 * Carries a drive letter and a change type to event handlers. The constructor runs shared runtime
 * setup first, then stores both values, which the getters only read back.
 */
using System;
using System.Runtime.CompilerServices;
using System.Web;

namespace Freedb2.Devices;

internal partial class DeviceChangeEventArgs : EventArgs
{
	private DeviceChangeType changeType;

	private char drive;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public DeviceChangeEventArgs(char drive, DeviceChangeType changeType)
	{
		EnsureRuntime();
		InitializeInstance(this);
		this.drive = drive;
		this.changeType = changeType;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public char GetDrive()
	{
		return drive;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public DeviceChangeType GetChangeType()
	{
		return changeType;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void EnsureRuntime()
	{
		RuntimeSupport.Current.EnsureInitialized();
	}
}
