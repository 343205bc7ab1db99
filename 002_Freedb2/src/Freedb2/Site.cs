using System;

namespace Freedb2;

/// <summary>
/// One CDDB server, as a line of a "sites" reply names it: host, protocol, port, path,
/// latitude, longitude, description.
/// </summary>
public class Site
{
	public Site(string host, string protocol, int port, string path, string latitude, string longitude, string description)
	{
		Host = host;
		Protocol = protocol;
		Port = port;
		Path = path;
		Latitude = latitude;
		Longitude = longitude;
		Description = description;
	}

	/// <summary>
	/// A site from its address, e.g. "http://127.0.0.1:8880/~cddb/cddb.cgi".
	/// </summary>
	public Site(string url)
	{
		Uri uri = new Uri(url);
		Host = uri.Host;
		Protocol = uri.Scheme;
		Port = uri.Port;
		Path = uri.AbsolutePath;
		Latitude = string.Empty;
		Longitude = string.Empty;
		Description = url;
	}

	public string Host { get; set; }

	public string Protocol { get; set; }

	public int Port { get; set; }

	public string Path { get; set; }

	public string Latitude { get; set; }

	public string Longitude { get; set; }

	public string Description { get; set; }

	/// <summary>
	/// The site's address without the query, e.g. "http://127.0.0.1:8880/~cddb/cddb.cgi".
	/// </summary>
	public string Url
	{
		get { return Protocol + "://" + Host + ":" + Port + Path; }
	}

	public override string ToString()
	{
		return Description;
	}
}
