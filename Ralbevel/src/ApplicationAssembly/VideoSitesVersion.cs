/*
 * Decides whether a newer release of a component is available by comparing the version installed
 * in the global assembly cache with one listed in a downloaded text file. The constructor picks
 * the assembly name, file name and search key to use. VersionCheck then reads the installed
 * version, downloads and scans the file, parses both strings into four numeric parts and compares
 * them part by part. Results are left in public fields, including the update link taken from the
 * same line as the server version, so callers read them after VersionCheck returns.
 */
using Ralbevel.ApplicationUtils;
using System;
using System.IO;
using System.Net;

namespace Ralbevel.ApplicationAssembly
{
    public class VideoSitesVersion
    {
        /// <summary>
        /// Only VersionCheck sets this, and only ever to true; it is never reset, so once a newer
        /// version is found on an instance it stays true on later calls.
        /// </summary>
        public bool bNewVersionFound;

        public string sServerVersion;

        public string sCurrentVersion;

        /// <summary>
        /// Stays null unless GetServerVersion finds a line containing searchKey.
        /// </summary>
        public string sUpdateUrl;

        /// <summary>
        /// The constructor never changes this, so every selection downloads the same file and only
        /// searchKey tells their lines apart.
        /// </summary>
        private string versionFileUrl = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(8966);

        private string searchKey = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(9066);

        private string assemblyName = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(9094);

        private string fileName = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(9264);

        /// <summary>
        /// Reflects the constructor's choice, or the initializer value when no case matched.
        /// </summary>
        public string Assemblyname
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return assemblyName;
            }
        }

        public string Filename
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return fileName;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private VideoSitesVersion()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public VideoSitesVersion(HDX4VIDEOSITESVERSION version)
        {
            // The Version1 case sets the same keys as the field initializers. Any enum value not
            // listed here keeps those initializer values.
            switch (version)
            {
                case HDX4VIDEOSITESVERSION.HDX4VideoSitesVersion1:
                    assemblyName = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(9094);
                    fileName = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(9264);
                    searchKey = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(9066);
                    break;
                case HDX4VIDEOSITESVERSION.HDX4VideoSitesVersion3:
                    assemblyName = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(9304);
                    fileName = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(9526);
                    searchKey = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(9568);
                    break;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool VersionCheck()
        {
            // Both versions are fetched before either is checked, so the download happens even
            // when the installed version is unavailable.
            sCurrentVersion = GetCurrentVersion();
            sServerVersion = GetServerVersion();
            // A null from either getter returns false without touching bNewVersionFound, so an
            // earlier true result is still readable from the field.
            if (sCurrentVersion == null)
            {
                return false;
            }
            if (sServerVersion == null)
            {
                return false;
            }

            int currentMajor = 0;
            int currentMinor = 0;
            int currentBuild = 0;
            int currentRevision = 0;
            ParseVersion(sCurrentVersion, out currentMajor, out currentMinor, out currentBuild, out currentRevision);

            int serverMajor = 0;
            int serverMinor = 0;
            int serverBuild = 0;
            int serverRevision = 0;
            ParseVersion(sServerVersion, out serverMajor, out serverMinor, out serverBuild, out serverRevision);

            if (currentMajor < serverMajor)
            {
                bNewVersionFound = true;
            }
            else if (currentMajor == serverMajor && currentMinor < serverMinor)
            {
                bNewVersionFound = true;
            }
            else if (currentMajor == serverMajor && currentMinor == serverMinor && currentBuild < serverBuild)
            {
                bNewVersionFound = true;
            }
            else if (currentMajor == serverMajor && currentMinor == serverMinor && currentBuild == serverBuild && currentRevision < serverRevision)
            {
                bNewVersionFound = true;
            }
            return bNewVersionFound;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetCurrentVersion()
        {
            // The installed version is turned into text so that both sides go through the same
            // ParseVersion.
            string text = AppHelper.GetGACVersion(assemblyName).ToString();
            // If the installed version text is empty, a fixed fallback string is parsed in its
            // place.
            if (string.IsNullOrEmpty(text))
            {
                text = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(9596);
            }
            return text;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetServerVersion()
        {
            // This is the result when no line contains searchKey. Parsed as all zeros, it is never
            // newer than the current version, so VersionCheck then reports no update.
            string text = new Version(0, 0, 0, 0).ToString();
            string content = DownloadVersionFile();
            // DownloadVersionFile turns any download failure into null, and passing that on makes
            // VersionCheck return false.
            if (content == null)
            {
                return null;
            }
            using (StringReader stringReader = new StringReader(content))
            {
                string line;
                // Every line is scanned, so a later matching line overwrites the version and link
                // taken from an earlier one.
                while ((line = stringReader.ReadLine()) != null)
                {
                    if (line.Contains(searchKey))
                    {
                        // A matching line is read as delimiter-separated fields. The version is
                        // the text between the first and second delimiter, and the update link is
                        // the text between the second and third.
                        string rest = line.Remove(0, line.IndexOf(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(9614)) + 1);
                        // A matching line needs at least three delimiters. With fewer, one of the
                        // IndexOf calls returns -1 and Remove throws ArgumentOutOfRangeException,
                        // which nothing in this class catches.
                        text = rest.Remove(rest.IndexOf(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(9614)));
                        string url = rest.Remove(0, rest.IndexOf(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(9614)) + 1);
                        url = url.Remove(url.IndexOf(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(9614)));
                        sUpdateUrl = url;
                    }
                }
            }
            return text;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string DownloadVersionFile()
        {
            // The catch takes every exception, so Dispose below is reached whether or not the
            // download succeeds.
            WebClient webClient = new WebClient();
            string result = null;
            try
            {
                result = webClient.DownloadString(versionFileUrl);
            }
            catch
            {
                result = null;
            }
            webClient.Dispose();
            return result;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ParseVersion(string version, out int major, out int minor, out int build, out int revision)
        {
            major = 0;
            minor = 0;
            build = 0;
            revision = 0;
            // part counts fields from 1 and rises at each separator, while digits restarts empty
            // for the new field.
            int part = 1;
            string digits = null;
            for (int i = 0; i < version.Length; i++)
            {
                char ch = version[i];
                // Both ',' and '.' separate parts, so 1,10.3,7 gives 1, 10, 3 and 7. Missing or
                // empty parts stay 0, so 2.5 gives 2, 5, 0, 0.
                if (ch == ',' || ch == '.')
                {
                    part++;
                    digits = null;
                    continue;
                }
                // Characters after a fourth separator match no case and are ignored. A non-digit
                // makes Convert.ToInt32 throw FormatException; a leading minus sign is converted
                // alone first and so throws as well. A part too large for int throws
                // OverflowException.
                switch (part)
                {
                    // The digits seen so far in the part are reparsed after every character, so
                    // the value is always that of the whole part up to this point.
                    case 1:
                        digits += ch;
                        // For a major part of 10 the value is first 1, then 10 once the second
                        // digit is appended.
                        major = Convert.ToInt32(digits, 10);
                        break;
                    case 2:
                        digits += ch;
                        minor = Convert.ToInt32(digits, 10);
                        break;
                    case 3:
                        digits += ch;
                        build = Convert.ToInt32(digits, 10);
                        break;
                    case 4:
                        digits += ch;
                        revision = Convert.ToInt32(digits, 10);
                        break;
                }
            }
        }
    }
}
