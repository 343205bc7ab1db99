using System;
namespace Freedb.Interop
{
	/// <summary>
	/// What GetDriveType answers for a root path such as "D:\".
	/// </summary>
	internal enum DriveType
	{
		Unknown = 0,
		NoRootDir = 1,
		Removable = 2,
		Fixed = 3,
		Remote = 4,
		CDRom = 5,
		RamDisk = 6
	}

	internal partial class Win32Functions
	{
		public const uint GENERIC_READ = 0x80000000;
		public const uint FILE_SHARE_READ = 1;
		public const uint OPEN_EXISTING = 3;
		public const uint IOCTL_STORAGE_CHECK_VERIFY = 0x2D4800;
		public const uint IOCTL_CDROM_READ_TOC = 0x24000;
		public static readonly IntPtr INVALID_HANDLE_VALUE = (IntPtr)(-1);

		/// <summary>
		/// Sector mode of a raw read (TRACK_MODE_TYPE).
		/// </summary>
		public enum TrackModeType
		{
			YellowMode2 = 0,
			XAMode2Form2 = 1,
			CDDA = 2
		}
	}
}
