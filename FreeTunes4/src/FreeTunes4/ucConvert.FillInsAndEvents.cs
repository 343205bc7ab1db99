/*
 * Turns an input item's tag details into an output file name, and moves converter and recorder
 * callbacks onto the UI thread. ReplaceStringWithFillIns reads the details from one of three input
 * item types and puts the "strUnknown" resource text in place of blank ones. It strips characters
 * not allowed in file or path names, then hands the results and the rename pattern from
 * mainWindow.ctrlSettings to ConvertOutput.FillIn. Each event handler checks whether it runs on
 * the thread that owns mainWindow.ctrlConvert. If not, it re-invokes itself there synchronously
 * and returns, so the call to OnConvertStop, OnConvertProgress or OnConvertError happens on that
 * thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Ralbevel.ApplicationUtils;
using Freedb2;

namespace FreeTunes4
{
    public partial class ucConvert : UserControl
    {
        /// <summary>
        /// Builds an output file name from the user's '|'-separated rename pattern, filling
        /// {Artist}, {Title}, {Year}, {Composer}, {AlbumArtist}, {Album}, {Track}, {Genre} and
        /// {Comment} from the input item.
        /// </summary>
        private string ReplaceStringWithFillIns( object d )
        {
            string rc = null;
            string artist = null;
            string title = null;
            string composer = null;
            string year = null;
            string albumArtist = null;
            string albumName = null;
            string track = null;
            string genre = null;
            string comment = null;
            string invalidChars;
            string filenameFormat;

            // The type test is exact, so a subclass of these types matches none of the branches.
            // An unmatched object leaves every detail null, so each becomes the unknown text
            // below. A null d throws NullReferenceException at GetType.
            if ( d.GetType().Equals( typeof( ucInputItem ) ) )
            {
                artist = ( (ucInputItem)d ).MetaArtist;
                title = ( (ucInputItem)d ).MetaTitle;
                composer = ( (ucInputItem)d ).Composer;
                year = ( (ucInputItem)d ).MetaYear;
                albumArtist = ( (ucInputItem)d ).AlbumArtist;
                albumName = ( (ucInputItem)d ).MetaAlbum;
                track = ( (ucInputItem)d ).MetaTrack;
                genre = ( (ucInputItem)d ).Genre;
                comment = ( (ucInputItem)d ).MetaComment;
            }
            if ( d.GetType().Equals( typeof( ucInputDVDTitle ) ) )
            {
                artist = ( (ucInputDVDTitle)d ).MetaArtist;
                title = ( (ucInputDVDTitle)d ).MetaTitle;
                composer = ( (ucInputDVDTitle)d ).Composer;
                year = ( (ucInputDVDTitle)d ).MetaYear;
                albumArtist = ( (ucInputDVDTitle)d ).AlbumArtist;
                albumName = ( (ucInputDVDTitle)d ).MetaAlbum;
                track = ( (ucInputDVDTitle)d ).MetaTrack;
                genre = ( (ucInputDVDTitle)d ).Genre;
                comment = ( (ucInputDVDTitle)d ).MetaComment;
            }
            if ( d.GetType().Equals( typeof( ucInputDVDChapter ) ) )
            {
                artist = ( (ucInputDVDChapter)d ).MetaArtist;
                title = ( (ucInputDVDChapter)d ).MetaTitle;
                composer = ( (ucInputDVDChapter)d ).Composer;
                year = ( (ucInputDVDChapter)d ).MetaYear;
                albumArtist = ( (ucInputDVDChapter)d ).AlbumArtist;
                albumName = ( (ucInputDVDChapter)d ).MetaAlbum;
                track = ( (ucInputDVDChapter)d ).MetaTrack;
                genre = ( (ucInputDVDChapter)d ).Genre;
                comment = ( (ucInputDVDChapter)d ).MetaComment;
            }

            // Both character arrays are joined into one string. A character that appears in both
            // is simply removed twice, and the second pass changes nothing.
            invalidChars = new string( Path.GetInvalidFileNameChars() ) + new string( Path.GetInvalidPathChars() );

            // The blank check runs before the invalid characters are removed, so a value made only
            // of such characters, such as "/", comes out as an empty string rather than the
            // unknown text. Example: " AC/DC " loses the '/' and the outer spaces and becomes
            // "ACDC".
            if ( string.IsNullOrEmpty( artist ) || string.IsNullOrWhiteSpace( artist ) )
            {
                artist = (string)Application.Current.FindResource( "strUnknown" );
            }
            else
            {
                for ( int i = 0; i < invalidChars.Length; ++i )
                {
                    artist = artist.Replace( invalidChars[i].ToString(), "" );
                }
                // Only spaces are trimmed here, because tabs and other control characters are
                // among the invalid path characters and were already removed.
                artist = artist.Trim( ' ' );
            }

            if ( string.IsNullOrEmpty( title ) || string.IsNullOrWhiteSpace( title ) )
            {
                title = (string)Application.Current.FindResource( "strUnknown" );
            }
            else
            {
                for ( int i = 0; i < invalidChars.Length; ++i )
                {
                    title = title.Replace( invalidChars[i].ToString(), "" );
                }
                title = title.Trim( ' ' );
            }

            if ( string.IsNullOrEmpty( composer ) || string.IsNullOrWhiteSpace( composer ) )
            {
                composer = (string)Application.Current.FindResource( "strUnknown" );
            }
            else
            {
                for ( int i = 0; i < invalidChars.Length; ++i )
                {
                    composer = composer.Replace( invalidChars[i].ToString(), "" );
                }
                composer = composer.Trim( ' ' );
            }

            if ( string.IsNullOrEmpty( year ) || string.IsNullOrWhiteSpace( year ) )
            {
                year = (string)Application.Current.FindResource( "strUnknown" );
            }
            else
            {
                for ( int i = 0; i < invalidChars.Length; ++i )
                {
                    year = year.Replace( invalidChars[i].ToString(), "" );
                }
                year = year.Trim( ' ' );
            }

            if ( string.IsNullOrEmpty( albumArtist ) || string.IsNullOrWhiteSpace( albumArtist ) )
            {
                albumArtist = (string)Application.Current.FindResource( "strUnknown" );
            }
            else
            {
                for ( int i = 0; i < invalidChars.Length; ++i )
                {
                    albumArtist = albumArtist.Replace( invalidChars[i].ToString(), "" );
                }
                albumArtist = albumArtist.Trim( ' ' );
            }

            // These four details go through CleanFillIn, which gives the same result as the inline
            // blocks above.
            albumName = CleanFillIn( albumName, invalidChars );
            track = CleanFillIn( track, invalidChars );
            genre = CleanFillIn( genre, invalidChars );
            comment = CleanFillIn( comment, invalidChars );

            // The pattern is read only after every detail is cleaned, so the cleaning and the
            // resource lookups happen even when the pattern turns out to be empty.
            filenameFormat = mainWindow.ctrlSettings.sRenameTags;

            AppHelper.Instance.Tracer.TraceEvent( TraceEventType.Information, 0, "ReplaceStringWithFillIns() - filenameFormat <{0}>", filenameFormat );

            // With no pattern, no file name is built and the caller receives null.
            if ( filenameFormat == null || filenameFormat.Length <= 0 )
            {
                return rc;
            }

            // Year is passed before composer here, unlike the order of the locals above. Any
            // change to the fill-in list must keep these arguments in step with FillIn's
            // parameters.
            rc = ConvertOutput.FillIn( filenameFormat, artist, title, year, composer, albumArtist, albumName, track, genre, comment );
            return rc;
        }

        /// <summary>
        /// A blank value gives the "unknown" text; otherwise the invalid characters are removed and
        /// the spaces trimmed, as for the details above.
        /// </summary>
        private static string CleanFillIn( string value, string invalidChars )
        {
            // IsNullOrWhiteSpace covers null, empty and whitespace-only values. FindResource
            // throws if the "strUnknown" key is not found in the application resources.
            if ( string.IsNullOrWhiteSpace( value ) )
            {
                return (string)Application.Current.FindResource( "strUnknown" );
            }
            for ( int i = 0; i < invalidChars.Length; ++i )
            {
                value = value.Replace( invalidChars[i].ToString(), "" );
            }
            return value.Trim( ' ' );
        }

        // EventHandlers

        private void ConvertStopEventHandler( object d, MediaConverterWrapper.MediaConverterStopEventArgs e )
        {
            // CheckAccess is false when the call comes from a thread other than the one owning
            // ctrlConvert. Dispatcher.Invoke then runs this same handler on the owning thread and
            // blocks the caller until it finishes. The return keeps the body from running a second
            // time on the calling thread.
            if ( !mainWindow.ctrlConvert.CheckAccess() )
            {
                mainWindow.ctrlConvert.Dispatcher.Invoke( DispatcherPriority.Normal, new MediaConverterWrapper.MediaConverterStopEventHandler( this.ConvertStopEventHandler ), d, e );
                return;
            }
            this.OnConvertStop();
        }

        private void ConvertProgressEventHandler( object d, MediaConverterWrapper.MediaConverterProgressEventArgs e )
        {
            int intProgress = 1;

            if ( !mainWindow.ctrlConvert.CheckAccess() )
            {
                mainWindow.ctrlConvert.Dispatcher.Invoke( DispatcherPriority.Normal, new MediaConverterWrapper.MediaConverterProgressEventHandler( this.ConvertProgressEventHandler ), d, e );
                return;
            }
            // Converter progress is divided by ten with integer division, so 457 becomes 45 and 9
            // becomes 0. The recorder handler below passes its progress on unchanged.
            intProgress = e.Progress / 10;
            this.OnConvertProgress( intProgress, e.OutputFile );
        }

        private void AudioRecorderStopEventHandler( object d, AudioRecorderWrapper.AudioRecorderStopEventArgs e )
        {
            if ( !mainWindow.ctrlConvert.CheckAccess() )
            {
                mainWindow.ctrlConvert.Dispatcher.Invoke( DispatcherPriority.Normal, new AudioRecorderWrapper.AudioRecorderStopEventHandler( this.AudioRecorderStopEventHandler ), d, e );
                return;
            }
            // A recorder stop reaches the same OnConvertStop as a converter stop, and since no
            // arguments are passed, that method cannot tell which source finished.
            this.OnConvertStop();
        }

        private void AudioRecorderProgressEventHandler( object d, AudioRecorderWrapper.AudioRecorderProgressEventArgs e )
        {
            int intProgress;

            if ( !mainWindow.ctrlConvert.CheckAccess() )
            {
                mainWindow.ctrlConvert.Dispatcher.Invoke( DispatcherPriority.Normal, new AudioRecorderWrapper.AudioRecorderProgressEventHandler( this.AudioRecorderProgressEventHandler ), d, e );
                return;
            }
            // The recorder's value goes to OnConvertProgress as received, together with the output
            // file name.
            intProgress = e.Progress;
            this.OnConvertProgress( intProgress, e.OutputFile );
        }

        private void ConvertErrorEventHandler( object d, MediaConverterWrapper.MediaConverterErrorEventArgs e )
        {
            if ( !mainWindow.ctrlConvert.CheckAccess() )
            {
                mainWindow.ctrlConvert.Dispatcher.Invoke( DispatcherPriority.Normal, new MediaConverterWrapper.MediaConverterErrorEventHandler( this.ConvertErrorEventHandler ), d, e );
                return;
            }
            // Only the error text is passed on; the sender d is not forwarded.
            this.OnConvertError( e.ErrorText );
        }

        private void AudioRecorderErrorEventHandler( object d, AudioRecorderWrapper.AudioRecorderErrorEventArgs e )
        {
            if ( !mainWindow.ctrlConvert.CheckAccess() )
            {
                mainWindow.ctrlConvert.Dispatcher.Invoke( DispatcherPriority.Normal, new AudioRecorderWrapper.AudioRecorderErrorEventHandler( this.AudioRecorderErrorEventHandler ), d, e );
                return;
            }
            // Recorder errors share OnConvertError with converter errors and pass on just the
            // error text.
            this.OnConvertError( e.ErrorText );
        }
    }
}
