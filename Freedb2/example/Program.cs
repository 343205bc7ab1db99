// Freedb2 example: from a disc's table of contents to its artist, title and tracks.
//
//   mono Freedb2Example.exe [--server <CDDB address>] [<track start frame>... <lead-out frame>]
//   mono Freedb2Example.exe --serve <port>
//
// Frames are 1/75 s from the start of the disc, the 2-second lead-in included (the first track
// usually starts at 150). Without frames a built-in 4-track disc is used. Without --server the
// CDDB server stand-in (stubs/CddbServer.cs) is started on a free loopback port over the data
// folder data/cddb beside this program. With --serve the stand-in answers on that port (8880 is
// the program's CddbServer setting) until Enter is pressed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Freedb.Interop;
using Freedb2;
using Stubs;

internal static class Program
{
	private static int Main(string[] args)
	{
		string server = null;
		int serve = -1;
		List<int> frames = new List<int>();
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--server" && i + 1 < args.Length)
				server = args[++i];
			else if (args[i] == "--serve" && i + 1 < args.Length)
				serve = int.Parse(args[++i]);
			else
				frames.Add(int.Parse(args[i]));
		}
		string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "cddb");
		if (serve >= 0)
		{
			using (CddbServer served = new CddbServer(Path.Combine(data, "xmcd"), Path.Combine(data, "covers"), serve))
			{
				Console.WriteLine("CDDB stand-in at " + served.CddbUrl + "; press Enter to end it.");
				Console.ReadLine();
			}
			return 0;
		}
		if (frames.Count == 0)
			frames.AddRange(new[] { 150, 18000, 33500, 52000, 70000 });
		if (frames.Count < 2)
		{
			Console.Error.WriteLine("Give each track's start frame and the lead-out frame.");
			return 2;
		}

		CddbServer standIn = null;
		if (server == null)
		{
			standIn = new CddbServer(Path.Combine(data, "xmcd"), Path.Combine(data, "covers"), 0);
			server = standIn.CddbUrl;
			Console.WriteLine("CDDB stand-in at " + server);
		}
		try
		{
			return Lookup(server, frames);
		}
		finally
		{
			if (standIn != null)
				standIn.Dispose();
		}
	}

	private static int Lookup(string server, List<int> frames)
	{
		// The table of contents as the drive hands it over (IOCTL_CDROM_READ_TOC), read by CDDrive.
		CDDrive drive = new CDDrive();
		drive.Toc = ReadToc(frames);
		string query = drive.GetCDDBQuery();
		Console.WriteLine("Query:  " + query);

		FreedbHelper.DefaultSite = new Site(server);
		FreedbHelper freedb = new FreedbHelper();
		QueryResult match;
		QueryResultCollection matches;
		string code = freedb.Query(query, out match, out matches);
		if (code == "210" || code == "211")
		{
			Console.WriteLine(matches.Count + " discs match; the first is taken:");
			for (int i = 0; i < matches.Count; i++)
				Console.WriteLine("  " + matches[i]);
			match = matches[0];
		}
		else if (code != "200")
		{
			Console.WriteLine("No disc (reply " + code + ").");
			return 1;
		}

		CDEntry entry;
		code = freedb.Read(match, out entry);
		if (code != "210")
		{
			Console.WriteLine("Cannot read " + match.Category + " " + match.Discid + " (reply " + code + ").");
			return 1;
		}
		Console.WriteLine("Artist: " + entry.Artist);
		Console.WriteLine("Title:  " + entry.Title);
		Console.WriteLine("Year:   " + entry.Year);
		Console.WriteLine("Genre:  " + entry.Genre);
		for (int i = 0; i < entry.Tracks.Count; i++)
			Console.WriteLine(string.Format("{0,4}. {1}", i + 1, entry.Tracks[i].Title));
		return 0;
	}

	/// <summary>
	/// The 804-byte CDROM_TOC a drive fills: length, first and last track, then an 8-byte entry
	/// per track and one for the lead-out (0xAA), each with its start as minute, second, frame.
	/// </summary>
	private static Win32Functions.CdromToc ReadToc(List<int> frames)
	{
		byte[] buffer = new byte[804];
		buffer[1] = 0x32; // length 802, big-endian, not counting itself
		buffer[0] = 0x03;
		buffer[2] = 1;
		buffer[3] = (byte)(frames.Count - 1);
		for (int i = 0; i < frames.Count; i++)
		{
			int at = 4 + i * 8;
			buffer[at + 1] = 0x10; // ADR 1, control 0: audio
			buffer[at + 2] = (byte)(i < frames.Count - 1 ? i + 1 : 0xAA);
			buffer[at + 5] = (byte)(frames[i] / 75 / 60);
			buffer[at + 6] = (byte)(frames[i] / 75 % 60);
			buffer[at + 7] = (byte)(frames[i] % 75);
		}
		Win32Functions.CdromToc toc = new Win32Functions.CdromToc();
		GCHandle pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
		try
		{
			Marshal.PtrToStructure(pinned.AddrOfPinnedObject(), toc);
		}
		finally
		{
			pinned.Free();
		}
		return toc;
	}
}
