namespace Freedb2;

/// <summary>
/// One disc that a CDDB query found: a "categ discid DTITLE" line of the reply.
/// </summary>
public class QueryResult
{
	public QueryResult(string line)
	{
		string[] parts = line.Split(new char[] { ' ' }, 3);
		Category = parts[0];
		Discid = parts.Length > 1 ? parts[1] : string.Empty;
		string artist;
		string title;
		CDEntry.SplitTitle(parts.Length > 2 ? parts[2] : string.Empty, out artist, out title);
		Artist = artist;
		Title = title;
	}

	public string Category { get; }

	public string Discid { get; }

	public string Artist { get; }

	public string Title { get; }

	/// <summary>
	/// Shown as is in the list where the user picks one of several discs.
	/// </summary>
	public override string ToString()
	{
		return Artist + " / " + Title + " (" + Category + ")";
	}
}
