using System.Collections.Generic;
using System.Text;

namespace Freedb2;

/// <summary>
/// One disc of the CDDB database, read from its xmcd text (the lines of a "cddb read" reply).
/// </summary>
public class CDEntry
{
	public CDEntry(string category, string discid, IEnumerable<string> xmcdLines)
	{
		Category = category;
		Discid = discid;
		// A key may be given on several lines; its value is the lines' values joined in order.
		Dictionary<string, string> values = new Dictionary<string, string>();
		int trackCount = 0;
		foreach (string line in xmcdLines)
		{
			if (line.StartsWith("#"))
				continue;
			int equals = line.IndexOf('=');
			if (equals < 0)
				continue;
			string key = line.Substring(0, equals).Trim().ToUpperInvariant();
			string value = Unescape(line.Substring(equals + 1));
			string before;
			values[key] = values.TryGetValue(key, out before) ? before + value : value;
			int track;
			if (key.StartsWith("TTITLE") && int.TryParse(key.Substring(6), out track) && track >= trackCount)
				trackCount = track + 1;
		}

		string artist;
		string title;
		SplitTitle(Get(values, "DTITLE"), out artist, out title);
		Artist = artist;
		Title = title;
		Year = Get(values, "DYEAR");
		Genre = Get(values, "DGENRE");
		Tracks = new List<Track>();
		for (int i = 0; i < trackCount; i++)
			Tracks.Add(new Track(Get(values, "TTITLE" + i)));
	}

	public string Category { get; }

	public string Discid { get; }

	public string Artist { get; }

	public string Title { get; }

	public string Year { get; }

	public string Genre { get; }

	/// <summary>
	/// The tracks in disc order, from TTITLE0 on.
	/// </summary>
	public List<Track> Tracks { get; }

	/// <summary>
	/// DTITLE is "Artist / Title", split at the first " / "; without one, artist and title are both the whole value.
	/// </summary>
	internal static void SplitTitle(string dtitle, out string artist, out string title)
	{
		int slash = dtitle.IndexOf(" / ");
		if (slash < 0)
		{
			artist = dtitle;
			title = dtitle;
			return;
		}
		artist = dtitle.Substring(0, slash);
		title = dtitle.Substring(slash + 3);
	}

	private static string Get(Dictionary<string, string> values, string key)
	{
		string value;
		return values.TryGetValue(key, out value) ? value : string.Empty;
	}

	/// <summary>
	/// xmcd escapes: \n newline, \t tab, \\ backslash.
	/// </summary>
	private static string Unescape(string value)
	{
		if (value.IndexOf('\\') < 0)
			return value;
		StringBuilder text = new StringBuilder(value.Length);
		for (int i = 0; i < value.Length; i++)
		{
			char c = value[i];
			if (c == '\\' && i + 1 < value.Length)
			{
				char next = value[i + 1];
				if (next == 'n' || next == 't' || next == '\\')
				{
					text.Append(next == 'n' ? '\n' : next == 't' ? '\t' : '\\');
					i++;
					continue;
				}
			}
			text.Append(c);
		}
		return text.ToString();
	}
}

/// <summary>
/// One track of a CDEntry.
/// </summary>
public class Track
{
	public Track(string title)
	{
		Title = title;
	}

	public string Title { get; }
}
