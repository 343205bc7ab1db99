using System;

namespace Freedb2;

/// <summary>
/// One CDDB server: host, protocol, port, path, description.
/// </summary>
public class Site
{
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
		Description = url;
	}

	public string Host { get; set; }

	public string Protocol { get; set; }

	public int Port { get; set; }

	public string Path { get; set; }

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
