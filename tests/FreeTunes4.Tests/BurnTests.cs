/*
 * Tests the burn panel's pieces without a window, using WAV files that a helper writes into a
 * per-test temporary folder. Track tests read the whole COM stream of an opened track and check
 * sector padding. Disc tests build a recorder from the single id its master lists, write through
 * it, and always eject in a finally block. They then inspect what the recorder left in a shared
 * temporary folder, listing the data disc's tar archive with the external tar program.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using IMAPI2.Interop;
using Xunit;

namespace FreeTunes4.Tests
{
    /// <summary>
    /// What the burn panel rests on without WPF: the audio-CD track made from a WAV file, the size
    /// text of the capacity, and the data disc and audio CD written through the IMAPI2 stand-in the
    /// way ucBurn's workers write them.
    /// </summary>
    public class BurnTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own empty folder,
        /// created in the constructor and deleted in Dispose.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "BurnTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Static and shared by all tests, because this folder is where the recorder's output files
        /// (data-disc.tar, audio-cd.raw) are read back from.
        /// </summary>
        private static readonly string recorderFolder = Path.Combine(Path.GetTempPath(), "imapi2-recorder");

        public BurnTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // An IOException while deleting is ignored, so a locked file cannot fail a test that
            // has already passed.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Writes a PCM header for the given format, then a small LIST/INFO chunk before the data
        /// chunk. A reader therefore has to walk the chunks to find the samples rather than assume
        /// they start at a fixed offset.
        /// </summary>
        private string Wave(string name, int channels, int rate, int bits, byte[] data)
        {
            string path = Path.Combine(dir, name);
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + 8 + data.Length); w.Write("WAVE".ToCharArray());
                w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)channels);
                // Byte rate and block align follow from the format: for 2 channels, 44100 Hz and
                // 16 bits, that is 176400 bytes per second and 4 bytes per frame.
                w.Write(rate); w.Write(rate * channels * bits / 8); w.Write((short)(channels * bits / 8)); w.Write((short)bits);
                w.Write("LIST".ToCharArray()); w.Write(4); w.Write("INFO".ToCharArray());
                w.Write("data".ToCharArray()); w.Write(data.Length); w.Write(data);
            }
            return path;
        }

        private static byte[] Pcm(int length)
        {
            // Values run from 1 to 251 and are never zero, so a zero byte after the data can only
            // come from padding.
            return Enumerable.Range(0, length).Select(i => (byte)(i % 251 + 1)).ToArray();
        }

        private static byte[] ReadAll(IStream stream)
        {
            System.Runtime.InteropServices.ComTypes.STATSTG stat;
            // The flag 1 asks Stat to leave out the name, since only cbSize is needed.
            stream.Stat(out stat, 1);
            byte[] bytes = new byte[stat.cbSize];
            // Four bytes receive the count written by Read; the assertion requires a single Read
            // to deliver the whole stream.
            IntPtr read = Marshal.AllocHGlobal(4);
            try { stream.Read(bytes, bytes.Length, read); Assert.Equal(bytes.Length, Marshal.ReadInt32(read)); }
            finally { Marshal.FreeHGlobal(read); }
            return bytes;
        }

        [Theory]
        [InlineData(4)]
        [InlineData(2352 * 3)]
        [InlineData(2352 * 3 + 8)]
        public void TrackStream_IsTheDataChunkPaddedToWholeSectors(int length)
        {
            byte[] pcm = Pcm(length);
            var track = new AudioTrackSource(Wave("track.wav", 2, 44100, 16, pcm));
            track.Open();

            byte[] stream = ReadAll(track.GetStream());

            // Rounds up to whole 2352-byte sectors: 4 bytes gives 2352, 7056 stays 7056, and 7064
            // gives (7064 + 2351) / 2352 = 4 sectors, or 9408 bytes.
            Assert.Equal((length + 2351) / 2352 * 2352, stream.Length);
            Assert.Equal(pcm, stream.Take(length).ToArray());
            Assert.True(stream.Skip(length).All(b => b == 0));
            Assert.Equal("track.wav", track.ToString());
        }

        [Theory]
        [InlineData(2, 44100, 16, true)]
        [InlineData(2, 48000, 16, false)]
        [InlineData(1, 44100, 16, false)]
        [InlineData(2, 44100, 8, false)]
        public void OnlyCdFormatWaveBurnsDirectly_OthersCannotBeOpenedAsTracks(int channels, int rate, int bits, bool cdFormat)
        {
            string path = Wave("in.wav", channels, rate, bits, Pcm(400));

            // Only 2 channels at 44100 Hz and 16 bits counts as a CD wave; the other formats must
            // be refused by Open with InvalidDataException.
            Assert.Equal(cdFormat, BurnAudio.WaveTrack.IsWaveFile(path));
            if (!cdFormat)
                Assert.Throws<InvalidDataException>(() => new AudioTrackSource(path).Open());
        }

        [Fact]
        public void AFileThatIsNoWave_IsConverted()
        {
            string path = Path.Combine(dir, "song.mp3");
            File.WriteAllBytes(path, Pcm(1000));
            // Bytes without a RIFF header are not a wave, and a missing file gives false rather
            // than an exception.
            Assert.False(BurnAudio.WaveTrack.IsWaveFile(path));
            Assert.False(BurnAudio.WaveTrack.IsWaveFile(Path.Combine(dir, "missing.wav")));
        }

        [Theory]
        [InlineData(0L, "0 MB")]
        [InlineData(999999L, "0 MB")]
        [InlineData(204800000L, "204 MB")]
        [InlineData(999999999L, "999 MB")]
        public void FilesizeString_ShowsWholeMegabytesBelowAGigabyte(long size, string expected)
        {
            // Sizes are cut to whole decimal megabytes: 204800000 / 1000000 is 204.8, shown as
            // 204, and 999999 shows as 0.
            Assert.Equal(expected, ResourceCommon.FilesizeString(size));
        }

        [Fact]
        public void FilesizeString_ShowsGigabytesFromAGigabyte()
        {
            // The expected text is built with string.Format, so the decimal separator follows the
            // current culture.
            Assert.Equal(string.Format("{0} GB", 4.7), ResourceCommon.FilesizeString(4700000000L));
        }

        private static MsftDiscRecorder2 Recorder()
        {
            var master = new MsftDiscMaster2Class();
            // Single throws unless the master lists exactly one recorder id.
            string id = master.Cast<string>().Single();
            var recorder = new MsftDiscRecorder2Class();
            recorder.InitializeDiscRecorder(id);
            return recorder;
        }

        [Fact]
        public void DataDisc_ImageOfTheListedFileAndFolder_IsWrittenThroughTheRecorder()
        {
            string file = Path.Combine(dir, "readme.txt");
            File.WriteAllText(file, "hello disc");
            string folder = Path.Combine(dir, "Album");
            Directory.CreateDirectory(Path.Combine(folder, "CD1"));
            File.WriteAllBytes(Path.Combine(folder, "CD1", "01.mp3"), Pcm(5000));

            MsftDiscRecorder2 recorder = Recorder();
            try
            {
                // As ucBurn's data worker: image of the entries, then Write with progress.
                var image = new MsftFileSystemImageClass();
                image.ChooseImageDefaults(recorder);
                image.FileSystemsToCreate = FsiFileSystems.FsiFileSystemISO9660 | FsiFileSystems.FsiFileSystemJoliet;
                int freeBefore = image.FreeMediaBlocks;
                FreeMediaObject.MediaItem[] items = { new FreeMediaObject.FileItem(file), new FreeMediaObject.DirectoryItem(folder) };
                foreach (FreeMediaObject.MediaItem item in items)
                    Assert.True(item.AddToFileSystem(image.Root));
                // Adding the file and the folder must use up blocks, so free blocks drop below the
                // count taken before.
                Assert.True(image.FreeMediaBlocks < freeBefore);

                var format = new MsftDiscFormat2DataClass();
                format.Recorder = recorder;
                format.ForceMediaToBeClosed = true;
                int lastPercent = -1;
                format.Update += (sender, args) =>
                {
                    var e = (IDiscFormat2DataEventArgs)args;
                    if (e.CurrentAction == IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_WRITING_DATA)
                        lastPercent = (int)(100L * (e.LastWrittenLba - e.StartLba) / e.SectorCount);
                };
                format.Write(image.CreateResultImage().ImageStream);
                Assert.Equal(100, lastPercent);
            }
            finally
            {
                // Runs even when an assertion fails, so the media is always ejected.
                recorder.EjectMedia();
            }

            string list = Run("tar", "-tf \"" + Path.Combine(recorderFolder, "data-disc.tar") + "\"");
            // The folder appears with its subfolder and file under it, and tar's lines are split
            // on '\n' with the empty last line dropped.
            Assert.Equal(new[] { "readme.txt", "Album/", "Album/CD1/", "Album/CD1/01.mp3" }, list.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal("hello disc", Run("tar", "-xOf \"" + Path.Combine(recorderFolder, "data-disc.tar") + "\" readme.txt"));
        }

        [Fact]
        public void AudioCd_TracksAreWrittenTrackAtOnceInWholeSectors()
        {
            // 2452 bytes round up to two sectors (4704), and the second track is exactly two
            // sectors, so the disc must be 9408 bytes, with track two starting at byte 4704.
            byte[] first = Pcm(2352 + 100);
            byte[] second = Pcm(2352 * 2);
            var tracks = new[] { new AudioTrackSource(Wave("1.wav", 2, 44100, 16, first)), new AudioTrackSource(Wave("2.wav", 2, 44100, 16, second)) };

            MsftDiscRecorder2 recorder = Recorder();
            try
            {
                // As ucBurn's audio worker: streams prepared, media prepared, one track at a time.
                var format = new MsftDiscFormat2TrackAtOnceClass();
                format.Recorder = recorder;
                // Every track is opened, and so checked, before PrepareMedia, so a bad file fails
                // before the media is touched.
                foreach (AudioTrackSource track in tracks)
                    track.Open();
                format.PrepareMedia();
                foreach (AudioTrackSource track in tracks)
                    format.AddAudioTrack(track.GetStream());
                format.ReleaseMedia();
            }
            finally
            {
                recorder.EjectMedia();
            }

            byte[] disc = File.ReadAllBytes(Path.Combine(recorderFolder, "audio-cd.raw"));
            Assert.Equal(2352 * 2 + 2352 * 2, disc.Length);
            Assert.Equal(first, disc.Take(first.Length).ToArray());
            Assert.Equal(second, disc.Skip(2352 * 2).ToArray());
        }

        private static string Run(string program, string arguments)
        {
            var info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(info))
            {
                // Standard output is read to the end before WaitForExit, so a full pipe cannot
                // block the child process; standard error is not captured.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
