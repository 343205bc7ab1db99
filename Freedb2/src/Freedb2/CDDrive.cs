using System;
using System.Runtime.InteropServices;
using System.Text;
using Freedb.Interop;

namespace Freedb2;

/// <summary>
/// An audio CD drive (Windows): opens the drive, reads the disc's table of contents and makes the
/// CDDB query string from it.
/// </summary>
public class CDDrive
{
	private IntPtr cdHandle = Win32Functions.INVALID_HANDLE_VALUE;

	/// <summary>
	/// The disc's table of contents as the drive gives it; null until Refresh has read one.
	/// </summary>
	internal Win32Functions.CdromToc Toc;

	public bool IsOpened
	{
		get { return cdHandle != Win32Functions.INVALID_HANDLE_VALUE; }
	}

	/// <summary>
	/// Opens the drive with this letter; false when it is no CD drive or cannot be opened.
	/// </summary>
	public bool Open(char drive)
	{
		Close();
		if (Win32Functions.GetDriveType(drive + ":\\") != DriveType.CDRom)
			return false;
		cdHandle = Win32Functions.CreateFile("\\\\.\\" + drive + ":", Win32Functions.GENERIC_READ, Win32Functions.FILE_SHARE_READ, IntPtr.Zero, Win32Functions.OPEN_EXISTING, 0, IntPtr.Zero);
		return IsOpened;
	}

	public void Close()
	{
		if (IsOpened)
			Win32Functions.CloseHandle(cdHandle);
		cdHandle = Win32Functions.INVALID_HANDLE_VALUE;
		Toc = null;
	}

	/// <summary>
	/// True when a disc is in the opened drive.
	/// </summary>
	public bool IsCDReady()
	{
		uint dummy = 0;
		return IsOpened && Win32Functions.DeviceIoControl(cdHandle, Win32Functions.IOCTL_STORAGE_CHECK_VERIFY, IntPtr.Zero, 0, IntPtr.Zero, 0, ref dummy, IntPtr.Zero) != 0;
	}

	/// <summary>
	/// Reads the table of contents of the disc in the drive; false when there is none.
	/// </summary>
	public bool Refresh()
	{
		Toc = null;
		if (!IsCDReady())
			return false;
		Win32Functions.CdromToc toc = new Win32Functions.CdromToc();
		uint bytesRead = 0;
		if (Win32Functions.DeviceIoControl(cdHandle, Win32Functions.IOCTL_CDROM_READ_TOC, IntPtr.Zero, 0, toc, (uint)Marshal.SizeOf(toc), ref bytesRead, IntPtr.Zero) != 0)
			Toc = toc;
		return Toc != null;
	}

	/// <summary>
	/// "discid tracks offset... seconds": the disc id, the number of tracks, each track's start in
	/// frames (1/75 s, the 2-second lead-in included) and the disc's length in seconds (lead-out start).
	/// </summary>
	public string GetCDDBQuery()
	{
		if (Toc == null)
			throw new InvalidOperationException("No table of contents has been read from the disc.");
		int tracks = Toc.LastTrack - Toc.FirstTrack + 1;
		// Entries 0 to tracks-1 are the tracks, entry tracks the lead-out; addresses are minute, second, frame.
		int[] frames = new int[tracks + 1];
		for (int i = 0; i <= tracks; i++)
		{
			Win32Functions.TrackData entry = Toc.TrackData[i];
			frames[i] = (entry.Address1 * 60 + entry.Address2) * 75 + entry.Address3;
		}
		int digitSums = 0;
		for (int i = 0; i < tracks; i++)
		{
			for (int seconds = frames[i] / 75; seconds > 0; seconds /= 10)
				digitSums += seconds % 10;
		}
		int length = frames[tracks] / 75 - frames[0] / 75;
		uint discid = ((uint)(digitSums % 255) << 24) | ((uint)length << 8) | (uint)tracks;

		StringBuilder query = new StringBuilder(discid.ToString("x8"));
		query.Append(' ').Append(tracks);
		for (int i = 0; i < tracks; i++)
			query.Append(' ').Append(frames[i]);
		query.Append(' ').Append(frames[tracks] / 75);
		return query.ToString();
	}
}
