using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Web;

namespace Freedb2;

/// <summary>
/// Asks a CDDB server over HTTP: "cddb query" for a disc's query string, "cddb read" for one
/// disc, and the cover picture search on the same host.
/// </summary>
public class FreedbHelper
{
	/// <summary>
	/// The server asked while CurrentSite is null. The program sets it at start from its setting;
	/// until then it is a CDDB server on this machine at the usual CDDB path.
	/// </summary>
	public static Site DefaultSite = new Site("http://127.0.0.1:8880/~cddb/cddb.cgi");

	/// <summary>
	/// Path of the cover picture search on the CDDB server's host: GET CoverSearchPath?q=words[&amp;ratio=w/h]
	/// answers one absolute picture address a line.
	/// </summary>
	public static string CoverSearchPath = "/cover";

	public const string ClientName = "Freedb2";

	public const string ClientVersion = "2.0";

	/// <summary>
	/// CDDB protocol level 6: replies in UTF-8.
	/// </summary>
	public const int ProtocolLevel = 6;

	/// <summary>
	/// The server to ask; null means DefaultSite.
	/// </summary>
	public Site CurrentSite { get; set; }

	/// <summary>
	/// Sends "cddb query" for a query string ("discid tracks offset... seconds", as CDDrive.GetCDDBQuery
	/// gives it) and returns the reply code: "200" one match (queryResult), "210"/"211" several
	/// (queryResults), "202" none, else an error code.
	/// </summary>
	public string Query(string query, out QueryResult queryResult, out QueryResultCollection queryResults)
	{
		queryResult = null;
		queryResults = new QueryResultCollection();
		List<string> lines;
		string code = Send("cddb query " + query, out lines);
		if (code == "200")
		{
			queryResult = new QueryResult(lines[0].Substring(4));
			queryResults.Add(queryResult);
		}
		else if (code == "210" || code == "211")
		{
			for (int i = 1; i < lines.Count; i++)
				queryResults.Add(new QueryResult(lines[i]));
		}
		return code;
	}

	/// <summary>
	/// Sends "cddb read" for one query result and returns the reply code: "210" with the disc in
	/// cdEntry, else an error code ("401" not found) and cdEntry null.
	/// </summary>
	public string Read(QueryResult queryResult, out CDEntry cdEntry)
	{
		cdEntry = null;
		List<string> lines;
		string code = Send("cddb read " + queryResult.Category + " " + queryResult.Discid, out lines);
		if (code == "210")
			cdEntry = new CDEntry(queryResult.Category, queryResult.Discid, lines.GetRange(1, lines.Count - 1));
		return code;
	}

	public string[] findCoverPicture(string text)
	{
		return FindCoverPicture(text, null);
	}

	/// <summary>
	/// Pictures whose names hold the words of text, with about the wanted width/height ratio.
	/// </summary>
	public string[] findCoverPicture(string text, double sizeRatio)
	{
		return FindCoverPicture(text, "&ratio=" + sizeRatio.ToString(CultureInfo.InvariantCulture));
	}

	private string[] FindCoverPicture(string text, string ratio)
	{
		Site site = CurrentSite ?? DefaultSite;
		string url = site.Protocol + "://" + site.Host + ":" + site.Port + CoverSearchPath + "?q=" + HttpUtility.UrlEncode(text) + ratio;
		List<string> urls = new List<string>();
		foreach (string line in Download(url).Split('\n'))
		{
			if (line.Trim().Length > 0)
				urls.Add(line.Trim());
		}
		return urls.ToArray();
	}

	/// <summary>
	/// Sends one CDDB command and returns the reply's code. lines gets the reply's first line and,
	/// when the code says data follows (second digit 1), the data lines up to the closing ".".
	/// </summary>
	private string Send(string command, out List<string> lines)
	{
		Site site = CurrentSite ?? DefaultSite;
		string hello = Environment.UserName.Replace(' ', '_') + " " + Environment.MachineName.Replace(' ', '_') + " " + ClientName + " " + ClientVersion;
		string url = site.Url + "?cmd=" + HttpUtility.UrlEncode(command) + "&hello=" + HttpUtility.UrlEncode(hello) + "&proto=" + ProtocolLevel;
		string[] reply = Download(url).Replace("\r", string.Empty).Split('\n');
		string code = reply[0].Length >= 3 ? reply[0].Substring(0, 3) : reply[0];
		lines = new List<string>();
		lines.Add(reply[0]);
		if (code.Length == 3 && code[1] == '1')
		{
			for (int i = 1; i < reply.Length && reply[i] != "."; i++)
				lines.Add(reply[i]);
		}
		return code;
	}

	private static string Download(string url)
	{
		using (WebClient client = new WebClient())
		{
			client.Encoding = Encoding.UTF8;
			return client.DownloadString(url);
		}
	}
}
