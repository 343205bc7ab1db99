using System;
using System.Diagnostics;
using Ralbevel.ApplicationUtils;

namespace FreeTunes4
{
    /// <summary>
    /// The parts of ucConvert's work that need no panel: the output name from the rename pattern
    /// and the tags written into a converted file.
    /// </summary>
    public static class ConvertOutput
    {
        /// <summary>
        /// Joins the '|'-separated rename pattern and replaces its fill-ins with the item's
        /// details, which ucConvert.ReplaceStringWithFillIns has cleaned.
        /// </summary>
        public static string FillIn( string filenameFormat, string artist, string title, string year, string composer, string albumArtist, string album, string track, string genre, string comment )
        {
            string rc = null;
            string tagFormat;
            string[] tags;
            bool lastWasSeparator;
            string filename;

            tagFormat = filenameFormat;
            tags = tagFormat.Split( new char[] { '|' } );
            lastWasSeparator = false;
            foreach ( string tag in tags )
            {
                // Drops a " - " separator that directly follows another, so "{Artist}| - | -
                // |{Title}" joins as "{Artist} - {Title}". Only exact " - " tokens count; a
                // separator with other spacing is kept.
                if ( tag == " - " && lastWasSeparator )
                {
                    continue;
                }
                lastWasSeparator = tag == " - ";
                rc = rc + tag;
            }

            filename = rc;
            // Every detail has a value by this point, so these null checks always pass.
            // Placeholders are case-sensitive; an unknown placeholder or a different spelling is
            // left in the name.
            if ( artist != null )
            {
                filename = filename.Replace( "{Artist}", artist );
            }
            if ( title != null )
            {
                filename = filename.Replace( "{Title}", title );
            }
            if ( year != null )
            {
                filename = filename.Replace( "{Year}", year );
            }
            if ( composer != null )
            {
                filename = filename.Replace( "{Composer}", composer );
            }
            if ( albumArtist != null )
            {
                filename = filename.Replace( "{AlbumArtist}", albumArtist );
            }
            if ( album != null )
            {
                filename = filename.Replace( "{Album}", album );
            }
            if ( track != null )
            {
                filename = filename.Replace( "{Track}", track );
            }
            if ( genre != null )
            {
                filename = filename.Replace( "{Genre}", genre );
            }
            if ( comment != null )
            {
                filename = filename.Replace( "{Comment}", comment );
            }
            rc = filename;
            return rc;
        }

        // Description: Writes tag information and album art into the file
        public static void EncapsulateAlbumArt(string iFile, string AlbumArtist, string album, string[] Artists, string TrackNum, string YearString, string Title, byte[] raw_Image)
        {
            TagLib.File fTagFile;
            try
            {
                fTagFile = TagLib.File.Create(iFile);
            }
            catch (Exception ex)
            {
                AppHelper.Instance.WriteToLog(TraceEventType.Error, ex.ToString());
                // If the file cannot be opened for tagging it is left untagged.
                return;
            }
            

            string[] AlbumArtists = new string[1];
            TagLib.Picture pic = null;
            TagLib.IPicture[] pictures;

            /* Album Artist */
            AlbumArtists[0] = AlbumArtist;
            // Only non-null fields overwrite tags; null leaves any existing value in place.
            if (AlbumArtist != null) { fTagFile.Tag.AlbumArtists = AlbumArtists; }

            if (album != null) { fTagFile.Tag.Album = album; }

            if (Artists != null) { fTagFile.Tag.Performers = Artists; }

            try
            {
                // A missing or non-numeric track number throws and is logged, leaving the track
                // tag unchanged; the year below behaves the same way.
                int iTrack = Convert.ToInt32(TrackNum, 10);
                fTagFile.Tag.Track = (uint)iTrack;
            }
            catch (Exception ex)
            {
                AppHelper.Instance.WriteToLog(TraceEventType.Error, ex.ToString());
            }
            try
            {
                int year = Convert.ToInt32(YearString, 10);
                fTagFile.Tag.Year = (uint)year;
            }
            catch (Exception ex)
            {
                AppHelper.Instance.WriteToLog(TraceEventType.Error, ex.ToString());
            }
            
            if (Title != null)
            {
                fTagFile.Tag.Title = Title;
            }

            /* Album Art */
            // The cover goes into the tags only when the settings' embed-cover option is on.
            if (raw_Image != null && Properties.Settings.Default.EmbedCover)
            {
                pic = new TagLib.Picture(raw_Image);
                pictures = new TagLib.IPicture[] { pic };
                // Replaces every existing picture with the single cover image.
                fTagFile.Tag.Pictures = pictures;
            }
            
            try
            {
                fTagFile.Save();
            }
            catch (Exception ex)
            {
                AppHelper.Instance.WriteToLog(TraceEventType.Error, ex.ToString());   
            }   
        }
    }
}
