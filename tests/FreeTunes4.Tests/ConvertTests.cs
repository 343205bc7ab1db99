/*
 * Exercises ConvertOutput's two jobs on a converted file: FillIn, which builds a file name from a
 * rename pattern whose pieces are separated by '|', and EncapsulateAlbumArt, which writes tags and
 * a cover into an MP3 that TagLib then reads back. xUnit makes a new instance for every test, so
 * each test gets its own temporary folder, created here and deleted in Dispose. The constructor
 * prepares Ralbevel's host before any tagging can log. The MP3 and PNG inputs are made by ffmpeg
 * through WrapperTests.Ffmpeg, so ffmpeg must be on the path.
 */
using System;
using System.IO;
using Xunit;

namespace FreeTunes4.Tests
{
    /// <summary>
    /// The convert panel's work on its output files: the name from the rename pattern and the tags
    /// and cover written into a converted file (ConvertOutput, called by ucConvert).
    /// </summary>
    public class ConvertTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps the folders of parallel runs and earlier runs apart.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ConvertTests-" + Guid.NewGuid().ToString("N"));

        public ConvertTests()
        {
            // The tagging logs its errors through Ralbevel's AppHelper, which needs a program.
            RalbevelTestHost.Ensure();
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // A file still held open makes the delete throw IOException; that is ignored so that
            // cleanup never fails a test, and the folder may then stay behind.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// These cases expect the pieces to be joined in order and "07" to be used exactly as
        /// given. The repeated " - " piece appears only once in the result. A tag FillIn does not
        /// know ({Disc}) and one in the wrong case ({artist}) stay as literal text.
        /// </summary>
        [Theory]
        [InlineData("{Artist}| - |{Title}", "Artist - Title")]
        [InlineData("{Artist}| - | - |{Title}", "Artist - Title")]
        [InlineData("{Track}| |{Album}|_|{Year}", "07 Album_1999")]
        [InlineData("{Genre}|,|{Comment}|-|{Composer}|.|{AlbumArtist}", "Pop,Note-Composer.Album Artist")]
        [InlineData("{Disc}|{artist}", "{Disc}{artist}")]
        public void FillIn_JoinsThePatternAndReplacesTheTags(string pattern, string expected)
        {
            // The argument order is artist, title, year, composer, album artist, album, track,
            // genre, comment, which is why "{Genre},{Comment}-{Composer}" gives
            // "Pop,Note-Composer".
            Assert.Equal(expected, ConvertOutput.FillIn(pattern, "Artist", "Title", "1999", "Composer", "Album Artist", "Album", "07", "Pop", "Note"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void EncapsulateAlbumArt_WritesTagsAndCover_TheCoverOnlyWithTheEmbedOption(bool embedCover)
        {
            string file = Mp3("out.mp3");
            byte[] cover = Cover();
            // EmbedCover is a shared static setting, so every test sets it before the call rather
            // than relying on a value left behind by another test.
            Properties.Settings.Default.EmbedCover = embedCover;

            ConvertOutput.EncapsulateAlbumArt(file, "Album Artist", "Album", new[] { "Artist" }, "7", "1999", "Title", cover);

            using (TagLib.File tags = TagLib.File.Create(file))
            {
                Assert.Equal(new[] { "Album Artist" }, tags.Tag.AlbumArtists);
                Assert.Equal("Album", tags.Tag.Album);
                Assert.Equal(new[] { "Artist" }, tags.Tag.Performers);
                Assert.Equal(7u, tags.Tag.Track);
                Assert.Equal(1999u, tags.Tag.Year);
                Assert.Equal("Title", tags.Tag.Title);
                // This compares the raw picture bytes: with the option the file holds exactly the
                // one cover passed in, and without it no picture at all.
                Assert.Equal(embedCover ? new[] { cover } : new byte[0][], Array.ConvertAll(tags.Tag.Pictures, p => p.Data.Data));
            }
        }

        [Fact]
        public void EncapsulateAlbumArt_KeepsTagsWhoseFieldIsEmptyOrNoNumber()
        {
            string file = Mp3("kept.mp3");
            byte[] cover = Cover();
            Properties.Settings.Default.EmbedCover = true;
            ConvertOutput.EncapsulateAlbumArt(file, "Album Artist", "Album", new[] { "Artist" }, "7", "1999", "Title", cover);

            // The second call passes null for the texts, the performers and the cover, "" for the
            // year and "7/12" for the track. The asserts require every value from the first call
            // to survive, the single picture included.
            ConvertOutput.EncapsulateAlbumArt(file, null, null, null, "7/12", "", null, null);

            using (TagLib.File tags = TagLib.File.Create(file))
            {
                Assert.Equal(new[] { "Album Artist" }, tags.Tag.AlbumArtists);
                Assert.Equal("Album", tags.Tag.Album);
                Assert.Equal(new[] { "Artist" }, tags.Tag.Performers);
                Assert.Equal(7u, tags.Tag.Track);
                Assert.Equal(1999u, tags.Tag.Year);
                Assert.Equal("Title", tags.Tag.Title);
                Assert.Single(tags.Tag.Pictures);
            }
        }

        [Fact]
        public void EncapsulateAlbumArt_LeavesAFileItCannotOpen()
        {
            string file = Path.Combine(dir, "missing.mp3");

            // Tagging a path that does not exist must neither throw nor create the file.
            ConvertOutput.EncapsulateAlbumArt(file, "Album Artist", "Album", new[] { "Artist" }, "7", "1999", "Title", null);

            Assert.False(File.Exists(file));
        }

        private string Mp3(string name)
        {
            string file = Path.Combine(dir, name);
            // Makes a one-second silent stereo MP3 from ffmpeg's lavfi anullsrc source at 44100
            // Hz.
            WrapperTests.Ffmpeg("-f", "lavfi", "-i", "anullsrc=r=44100:cl=stereo", "-t", "1", "-c:a", "libmp3lame", file);
            return file;
        }

        private byte[] Cover()
        {
            string file = Path.Combine(dir, "cover.png");
            // Makes one 8x8 red PNG frame and returns its bytes, so the test can compare them with
            // the picture stored in the tags.
            WrapperTests.Ffmpeg("-f", "lavfi", "-i", "color=c=red:s=8x8", "-frames:v", "1", file);
            return File.ReadAllBytes(file);
        }
    }
}
