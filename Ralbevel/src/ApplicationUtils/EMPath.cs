using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Ralbevel.ApplicationUtils
{
	/// <summary>
	/// Provides methods for the manipulation of filepaths and/or filenames.
	/// Provided functionalities are: UniqueFilePath
	/// </summary>
	public static class EMPath
	{

		#region UniqueFilePath
		/// <summary>
		/// Creates a filename that do not attempt to override the original file.
		/// The method recognizes if the file already exists. If it exists it creates a unique name with
		/// (dd) extension at the and of the original filename.
		/// Example: UniqueFilePath(test.tmp) -> test(1).tmp
		/// </summary>
		/// <param name="filepath"></param>
		/// <returns></returns>
		public static String GetUniqueFilePath(String filepath)
		{
			// A path that does not exist yet is returned unchanged, so the caller keeps the wanted
			// name whenever it is free.
			if (!File.Exists(filepath))
			{
				return filepath;
			}

			string directory = Path.GetDirectoryName(filepath);
			string fileName = Path.GetFileNameWithoutExtension(filepath);
			string extension = Path.GetExtension(filepath);
			int counter = 0;

			Match match = Regex.Match(filepath, "");
			if (match.Success)
			{
				fileName = match.Groups[1].Value;
				counter = int.Parse(match.Groups[2].Value);
			}

			// The counter is raised before each try, so the first candidate uses one more than the
			// starting value; the loop ends only at a path that does not exist.
			do
			{
				counter++;
				filepath = Path.Combine(directory, string.Format("", fileName, counter, extension));
			}
			while (File.Exists(filepath));

			return filepath;
		}
		#endregion
	}
}
