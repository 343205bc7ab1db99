/*
 * Turns the unit bitmask of a volume broadcast record into drive letters.
 */
using System;
using System.Runtime.CompilerServices;
using System.Web;

namespace Freedb2.Devices;

internal struct DevBroadcastVolume
{
	public uint Size;

	public DeviceBroadcastType DeviceType;

	private uint reserved;

	private uint unitMask;

	public VolumeFlags Flags;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public char[] GetDrives()
	{
		string drives = "";
		for (char letter = 'A'; letter <= 'Z'; letter++)
		{
			// Bit n maps to letter 'A'+n, so a mask of 5 gives A and C, and a zero mask gives an
			// empty array.
			if ((unitMask & (1u << (letter - 'A'))) != 0)
			{
				drives += letter;
			}
		}
		return drives.ToCharArray();
	}
}
