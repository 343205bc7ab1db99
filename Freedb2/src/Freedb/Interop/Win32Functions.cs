/*
 * Declares Kernel32 imports and marshaling layouts for querying and reading CD drives. A caller
 * opens a device handle with CreateFile and passes it to the DeviceIoControl overload whose buffer
 * types fit the request: a CdromToc to receive the table of contents, a PreventMediaRemoval flag,
 * or a RawReadInfo with a byte array that receives sector data. The handle is then closed with
 * CloseHandle. The table of contents keeps its track entries as a raw 800-byte block, which is
 * decoded into 8-byte TrackData values on demand.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
namespace Freedb.Interop
{
	internal partial class Win32Functions
	{
		[DllImport("Kernel32.dll", EntryPoint = "GetDriveType")]
		public static extern DriveType GetDriveType(string rootPathName);
		/// <summary>
		/// SetLastError keeps the Win32 error code for Marshal.GetLastWin32Error; an invalid handle
		/// value signals failure.
		/// </summary>
		[DllImport("Kernel32.dll", EntryPoint = "CreateFile", SetLastError = true)]
		public static extern IntPtr CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);
		[DllImport("Kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
		public static extern int CloseHandle(IntPtr handle);
		[DllImport("Kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
		public static extern int DeviceIoControl(IntPtr device, uint ioControlCode, IntPtr inBuffer, uint inBufferSize, IntPtr outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped);
		/// <summary>
		/// The overloads differ only in buffer types, so the marshaler copies each class into or
		/// out of unmanaged memory; [Out] copies the filled table back after the call.
		/// </summary>
		[DllImport("Kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
		public static extern int DeviceIoControl(IntPtr device, uint ioControlCode, IntPtr inBuffer, uint inBufferSize, [Out] Win32Functions.CdromToc outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped);
		[DllImport("Kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
		public static extern int DeviceIoControl(IntPtr device, uint ioControlCode, [In] Win32Functions.PreventMediaRemoval inBuffer, uint inBufferSize, IntPtr outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped);
		[DllImport("Kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
		public static extern int DeviceIoControl(IntPtr device, uint ioControlCode, [In] Win32Functions.RawReadInfo inBuffer, uint inBufferSize, [In, Out] byte[] outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped);
		public struct TrackData
		{
			public byte Reserved;
			private byte controlAndAdr;
			public byte TrackNumber;
			public byte Reserved1;
			public byte Address0;
			public byte Address1;
			public byte Address2;
			public byte Address3;
			/// <summary>
			/// Control is the low nibble of the shared byte, Adr the high one; 0x14 gives Control 4
			/// and Adr 1.
			/// </summary>
			public byte Control
			{
				get
				{
					return (byte)(this.controlAndAdr & 15);
				}
				set
				{
					this.controlAndAdr = (byte)(this.controlAndAdr & 240 | value & 15);
				}
			}
			public byte Adr
			{
				get
				{
					return (byte)((this.controlAndAdr & 240) >> 4);
				}
				set
				{
					this.controlAndAdr = (byte)(this.controlAndAdr & 15 | value << 4);
				}
			}
		}
		[StructLayout(LayoutKind.Sequential)]
		public class TrackDataList
		{
			/// <summary>
			/// Holds 100 entries of 8 bytes inline, so the marshaled size is fixed.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 800)]
			private byte[] data;
			public Win32Functions.TrackData this[int index]
			{
				get
				{
					// Indexes 0 to 99 match the 100 entries in the 800 bytes.
					if (index < 0 | index >= 100)
					{
						throw new IndexOutOfRangeException();
					}
					// Pinning keeps the array from moving while its address is read.
					GCHandle pinned = GCHandle.Alloc(this.data, GCHandleType.Pinned);
					Win32Functions.TrackData result;
					try
					{
						IntPtr address = pinned.AddrOfPinnedObject();
						// Each entry is 8 bytes, so index 3 starts at byte offset 24.
						address = new IntPtr(address.ToInt64() + index * Marshal.SizeOf(typeof(Win32Functions.TrackData)));
						result = (Win32Functions.TrackData)Marshal.PtrToStructure(address, typeof(Win32Functions.TrackData));
					}
					finally
					{
						pinned.Free();
					}
					return result;
				}
			}
			public TrackDataList()
			{
				this.data = new byte[100 * Marshal.SizeOf(typeof(Win32Functions.TrackData))];
			}
		}
		[StructLayout(LayoutKind.Sequential)]
		public class CdromToc
		{
			public ushort Length;
			public byte FirstTrack;
			public byte LastTrack;
			public Win32Functions.TrackDataList TrackData;
			public CdromToc()
			{
				this.TrackData = new Win32Functions.TrackDataList();
				// Length is the whole marshaled size: 2 + 1 + 1 + 800 = 804 bytes.
				this.Length = (ushort)Marshal.SizeOf(this);
			}
		}
		[StructLayout(LayoutKind.Sequential)]
		public class PreventMediaRemoval
		{
			public byte PreventMediaRemovalFlag;
		}
		[StructLayout(LayoutKind.Sequential)]
		public class RawReadInfo
		{
			public long DiskOffset;
			public uint SectorCount;
			public Win32Functions.TrackModeType TrackMode;
			public RawReadInfo()
			{
				// Raw reads default to CDDA mode unless the caller changes TrackMode.
				this.TrackMode = Win32Functions.TrackModeType.CDDA;
			}
		}
	}
}
