using System;
using System.Text.RegularExpressions;
using System.IO;

namespace Ralbevel.ApplicationUtils
{
	/// <summary>
	/// Extends String implementations
	/// </summary>
	public static class StringExtensionsClass
	{
		/// <summary>
		/// Removes non numeric charactes
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public static string RemoveNonNumeric(this string text)
		{
			var buffer = new char[0];
			var index = 0;

			// Null or empty input is returned as given, so null stays null rather than becoming an
			// empty string.
			if (!string.IsNullOrEmpty(text))
			{
				buffer = new char[text.Length];
			}

			if (!string.IsNullOrEmpty(text))
			{
				for (var i = 0; i < text.Length; i++)
				{
					var current = text[i];
					if (Char.IsNumber(current))
					{
						buffer[index] = current;
						index++;
					}
				}

				// With no digits the result is empty; when every character is a digit the original
				// string is returned without copying. Example: "a1b2" gives "12".
				if (index == 0)
				{
					text = string.Empty;
				}
				else if (buffer.Length != index)
				{
					text = new string(buffer, 0, index);
				}
			}

			return text;
		}

		/// <summary>
		/// Appends a backslash to the end of a string if
		/// there is none.
		/// this function doesn´t just simply attach the backslash, it also
		/// checks that you don´t end up with double backslashes in the
		/// resulting path ("Path\\").
		/// </summary>
		public static string PathAddBackslash(this string path)
		{
			string okBackslash = Path.DirectorySeparatorChar.ToString();
			string altBackslash = Path.AltDirectorySeparatorChar.ToString();

			// Trim throws on a null path.
			path = path.Trim();

			if (path.EndsWith(okBackslash))
			{
				return path;
			}

			if (path.EndsWith(altBackslash))
			{
				return path;
			}

			// A path that already uses the alternate separator gets that one appended, so
			// separators stay consistent. Example: "C:/temp" gives "C:/temp/".
			if (path.Contains(altBackslash))
			{
				return path + altBackslash;
			}

			return path + okBackslash;
		}

		/// <summary>
		/// Determines whether the path is valid for Directory.Exists or File.Exists-Functions.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static bool IsValidPath(this string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}

			// Only drive-rooted paths such as "C:\dir" or paths starting with two backslashes
			// match; relative paths are rejected.
			var regex =
				new Regex(@"^(([a-zA-Z]:\\)|(\\\\))[^\/:*?""'<>|]*$");

			return regex.IsMatch(path);
		}

		/// <summary>
		/// Determine whether the url is valid for a System.Uri object
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public static bool IsValidUrl(this string url)
		{
			bool result = false;

			if (!String.IsNullOrEmpty(url))
			{
				string pattern = @"^(https?:\/\/)?" +
								 @"(([a-z0-9]+(-[a-z0-9]+)*\.)+[a-z]{2,}|" +
								 @"((\d{1,3}\.){3}\d{1,3}))" +
								 @"(\:\d+)?(\/[-a-z0-9%_.~+]*)*" +
								 @"(\?[;&a-z0-9%_.~+=-]*)?" +
								 @"(\#[-a-z0-9_]*)?$";

				var regex = new Regex(
					pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);

				result = regex.IsMatch(url);
			}

			return result;
		}

		/// <summary>
		/// Indicates whether a specified string value is null, empty, or consists only of white
		/// space characters
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool IsNullOrWhiteSpace(this string value)
		{
			if (value == null)
			{
				return true;
			}

			return string.IsNullOrEmpty(value.Trim());
		}

		/// <summary>
		/// Resolves ProductTitles, ProductVersionen und ProductUpgradeCodes from Url (_PROGRAM_NAME_,
		/// _PROGRAM_VERSION_ and _PROGRAM_UPGRADECODE_)
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public static string ResolveParameter(this string url)
		{
			AppHelper app = AppHelper.Instance;

			if (app == null)
			{
				return null;
			}

			// Null, rather than an exception, is returned both when no instance exists and when
			// the url is empty.
			if (url == null || url.Length <= 0)
			{
				return null;
			}

			// Replacements run in this order, so a title containing a later placeholder is also
			// replaced.
			string resolvedUrl = url.Replace(@"_PROGRAM_NAME_", app.ProductTitle);
			resolvedUrl = resolvedUrl.Replace(@"_PROGRAM_UPGRADECODE_", app.SetupUpgradeCode);
			resolvedUrl = resolvedUrl.Replace(@"_PROGRAM_VERSION_", app.SetupVersion);

			return resolvedUrl;
		}

		/// <summary>
		/// Indicates whether the value is not translated, e.g. "[TranslationString]"
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool IsNotTranslated(this string value)
		{
			if (value == null)
			{
				return true;
			}

			// Any value starting with "[" counts as untranslated; leading white space defeats this
			// check.
			if (value.StartsWith("["))
			{
				return true;
			}

			return string.IsNullOrEmpty(value.Trim());
		}

		/// <summary>
		/// Replaces enumname query in XML string with appropriate int value.
		/// </summary>
		/// <param name="value">XML string</param>
		/// <param name="enumType">Enum type</param>
		/// <returns></returns>
		public static string ReplaceEnumNamesWithValues(this string value, Type enumType)
		{
			string result = value;
			string[] names = Enum.GetNames(enumType);
			for (int i = 0; i < names.Length; i++)
			{
				string enumName = names[i];
				// Only names wrapped in double quotes are replaced, and the quotes are dropped, so
				// an enum value of 2 turns "\"Red\"" into 2.
				result = Regex.Replace(result, "\"" + enumName + "\"", ((int) Enum.Parse(enumType, enumName)).ToString());
			}

			return result;
		}
	}
}
