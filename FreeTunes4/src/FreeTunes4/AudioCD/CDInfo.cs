/*
 * Reads a disc's table of contents from a drive, looks the disc up through a freedb helper, and
 * exposes per-track tag values cleaned so they can go into file names. Open must run first: it
 * builds the query through QueryFreedb, which may ask the user to pick among several matches, and
 * stores the resulting CDEntry. ReadTrack then fills the properties from that stored entry for one
 * zero-based track. Cover picture lookups pass straight through to the same helper.
 */
using System;
using Freedb2;

namespace FreeTunes4.AudioCD
{
    internal class CDInfo
    {
        /// <summary>
        /// Filled once in the constructor; ReadTrack replaces each of these characters with a
        /// space.
        /// </summary>
        private char[] invalidChars;
        private FreedbHelper freedb;
        /// <summary>
        /// Shared state between Open and ReadTrack; null whenever the last lookup failed or was
        /// cancelled.
        /// </summary>
        private CDEntry cdEntry;
        private CDDrive cdDrive;
        private string artist;
        private string album;
        private string title;
        private string comment;
        private string genre;
        private string year;
        private string trackNo;
        public string[] coverLink;

        /// <summary>
        /// One helper instance serves every query, read and cover lookup this object makes.
        /// </summary>
        public CDInfo()
        {
            freedb = new FreedbHelper();
            invalidChars = System.IO.Path.GetInvalidFileNameChars();
        }

        public string Artist
        {
            get { return artist; }
        }

        public string Album
        {
            get { return album; }
        }

        public string Title
        {
            get { return title; }
        }

        public string Comment
        {
            get { return comment; }
        }

        public string Genre
        {
            get { return genre; }
        }

        public string Year
        {
            get { return year; }
        }

        public string TrackNo
        {
            get { return trackNo; }
        }

        public string[] CoverLink
        {
            get { return coverLink; }
        }

        /// <summary>
        /// CDDB names no composer.
        /// </summary>
        public string Composer
        {
            get { return null; }
        }

        /// <summary>
        /// Every failure is swallowed here. Afterwards cdEntry is null, and ReadTrack returns false
        /// until a later read succeeds.
        /// </summary>
        public void Open(string drive)
        {
            // Cleared first, so a failed lookup cannot leave the previous disc's entry behind.
            cdEntry = null;
            try
            {
                cdEntry = QueryFreedb(drive);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Properties keep their earlier values when this returns false. If looking up the track
        /// throws, the album-level fields have already been overwritten.
        /// </summary>
        public bool ReadTrack(int trackIndex)
        {
            if (cdEntry == null)
                return false;

            // Backslashes go first, then each invalid file-name character, so "AC/DC" becomes "AC
            // DC".
            string albumArtist = cdEntry.Artist.Replace('\\', ' ');
            string albumTitle = cdEntry.Title.Replace('\\', ' ');
            string albumGenre = cdEntry.Genre.Replace('\\', ' ');
            for (int i = 0; i < invalidChars.Length; i++)
            {
                albumArtist = albumArtist.Replace(invalidChars[i], ' ');
                albumTitle = albumTitle.Replace(invalidChars[i], ' ');
                albumGenre = albumGenre.Replace(invalidChars[i], ' ');
            }

            artist = albumArtist;
            album = albumTitle;
            // Comment receives the cleaned genre.
            comment = albumGenre;
            // Genre only has backslashes replaced, so unlike Comment it can keep other characters
            // that are invalid in file names.
            genre = cdEntry.Genre.Replace('\\', ' ');
            year = cdEntry.Year;
            // Tag numbering is one-based: index 0 gives "1".
            trackNo = (trackIndex + 1).ToString();

            string trackTitle = cdEntry.Tracks[trackIndex].Title.Replace('\\', ' ');
            for (int i = 0; i < invalidChars.Length; i++)
            {
                trackTitle = trackTitle.Replace(invalidChars[i], ' ');
            }
            title = trackTitle;
            return true;
        }

        public string[] FindCoverPicture(string artistName)
        {
            return freedb.findCoverPicture(artistName);
        }

        /// <summary>
        /// sizeRatio is forwarded unchanged to the helper.
        /// </summary>
        public string[] FindCoverPicture(string artistName, double sizeRatio)
        {
            return freedb.findCoverPicture(artistName, sizeRatio);
        }

        /// <summary>
        /// Every failure surfaces as an exception, which Open catches.
        /// </summary>
        private CDEntry QueryFreedb(string drive)
        {
            string query;
            QueryResult queryResult;
            QueryResultCollection queryResults;
            string result;
            CDEntry entry;

            freedb.CurrentSite = null;
            cdDrive = new CDDrive();

            try
            {
                // Only the first character of the drive string is used, so "D:\" opens drive 'D'.
                if (!cdDrive.Open(drive[0]))
                    throw new Exception("");
            }
            catch (Exception ex)
            {
                throw ex;
            }

            try
            {
                cdDrive.Refresh();
                query = cdDrive.GetCDDBQuery();
            }
            catch (Exception ex)
            {
                throw new Exception("" + ex.Message);
            }
            finally
            {
                // The drive is closed whether or not the query was built, before any network work
                // starts.
                cdDrive.Close();
            }

            result = string.Empty;
            try
            {
                result = freedb.Query(query, out queryResult, out queryResults);
            }
            catch (Exception ex)
            {
                throw new Exception("" + ex.Message);
            }

            if (result == "" || result == "")
            {
                // With several matches, the user picks one. Cancelling returns null, which leaves
                // Open with no entry.
                wndSelectCD dialog = new wndSelectCD(queryResults);
                bool? selected = dialog.ShowDialog();
                if (!selected.Value)
                    return null;
                // The user's choice replaces the queryResult returned by the query.
                queryResult = (QueryResult)dialog.listboxCDEntries.SelectedItem;
            }
            else if (result != "")
            {
                if (result == "")
                    throw new Exception("" + result);
                throw new Exception("" + result);
            }

            // A second round trip fetches the full entry, with its track list, for the chosen
            // match.
            result = freedb.Read(queryResult, out entry);
            if (result != "")
                throw new Exception("" + result);

            return entry;
        }
    }
}
