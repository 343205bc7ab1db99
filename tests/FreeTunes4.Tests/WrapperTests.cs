/*
 * Drives the program's wrappers through their own code: MediaConverter, MediaReveal,
 * AudioRecorder, DeviceVolumeMonitor, RegistryWrapper and CDInfo. The inputs are WAV files written
 * byte by byte and MP3, Matroska and VOB files made with ffmpeg. A converter test attaches
 * ConverterEvents before Run and blocks in Wait until the stop event. It then reads the output
 * WAV's length, channels and rate back with WavSeconds. Private members and the internal CDInfo
 * type are reached by reflection through SetField, Get and Call. Each test instance owns a fresh
 * temporary folder, removed in Dispose, and ConvertTests shares Ffmpeg.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using AudioRecorderWrapper;
using DeviceMonitor;
using Freedb2;
using MediaConverterWrapper;
using MediaRevealWrapper;
using Microsoft.Win32;
using RegistrySounds;
using Stubs;
using Xunit;

namespace FreeTunes4.Tests
{
    /// <summary>
    /// The wrappers (converter, analyser, recorder, volume monitor, system sounds, CD names) through
    /// their own code, on files the tests write, with the engines' stand-ins.
    /// </summary>
    public class WrapperTests : IDisposable
    {
        /// <summary>
        /// The converter tests expect one channel and 22050 Hz, the first of the listed sample
        /// rates, from this profile. Each Value picks from the setting's choices.
        /// </summary>
        private const string Profile = "<FreeTunesPro4AudioProfile><Name>Test</Name><Channels><Value>0</Value></Channels>"
            + "<BitRate><Rates>64 128 192</Rates><Value>1</Value></BitRate><SampleRate><Rates>22050 44100</Rates><Value>0</Value></SampleRate></FreeTunesPro4AudioProfile>";

        /// <summary>
        /// The GUID keeps parallel and earlier runs apart.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ft4-wrappers-" + Guid.NewGuid().ToString("N"));

        public WrapperTests()
        {
            // The wrappers log through Ralbevel's AppHelper, which needs a program.
            RalbevelTestHost.Ensure();
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // A file still open makes the delete throw IOException, which is ignored so cleanup
            // never fails a test.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        // ---- MediaConverter with the ffmpeg stand-in ----

        [Fact]
        public void Converter_ConvertsCutWithProfile_RaisingStartProgressStop()
        {
            string input = Wav("in.wav", 3.0);
            MediaConverter converter = new MediaConverter();
            ConverterEvents events = new ConverterEvents(converter);

            // The first seven arguments are input, output base name, folder, extension, profile,
            // cut start and cut stop: 0.5 to 2.5 s of the 3 s input gives 2.0 s.
            converter.AddVideoFile(input, "out", dir, ".wav", Profile, 0.5, 2.5, false, 0, false, 0, 0, 0, null, false, 0, false, 0, 0, 0, false);
            converter.Run();
            events.Wait();

            string output = Path.Combine(dir, "out.wav");
            int channels, rate;
            Assert.Equal(2.0, WavSeconds(output, out channels, out rate), 3);
            Assert.Equal(1, channels);
            Assert.Equal(22050, rate);
            // Order collapses repeated events, so several progress events show as one "progress".
            Assert.Equal("start progress stop", events.Order);
            Assert.Equal(0, events.StopCode);
            // The last progress event reports 1000, the full scale, and names the output file.
            Assert.Equal(1000, events.LastProgress.Progress);
            Assert.Equal(output, events.LastProgress.OutputFile);
            Assert.Equal(input, converter.sCurrentInputFile);
        }

        [Theory]
        [InlineData(1.0, 2.0, 1.0)]   // a cut window is converted
        [InlineData(2.0, 1.0, 3.0)]   // a stop before the start converts the whole file
        [InlineData(1.0, 0.0, 3.0)]   // no stop converts the whole file
        public void Converter_CutWindow(double cutStart, double cutStop, double seconds)
        {
            string input = Wav("in.wav", 3.0);
            MediaConverter converter = new MediaConverter();
            ConverterEvents events = new ConverterEvents(converter);

            // An empty profile keeps the input's 2 channels at 44100 Hz, which the asserts check.
            converter.AddVideoFile(input, "out", dir, ".wav", "", cutStart, cutStop, false, 0, false, 0, 0, 0, null, false, 0, false, 0, 0, 0, false);
            converter.Run();
            events.Wait();

            int channels, rate;
            Assert.Equal(seconds, WavSeconds(Path.Combine(dir, "out.wav"), out channels, out rate), 3);
            Assert.Equal(2, channels);
            Assert.Equal(44100, rate);
        }

        [Fact]
        public void Converter_FilterJob_GoesThroughTheJobXml()
        {
            string input = Wav("in.wav", 3.0);
            MediaConverter converter = new MediaConverter();
            ConverterEvents events = new ConverterEvents(converter);

            // Enhancement makes a processor job, queued as the job's XML.
            converter.AddVideoFile(input, "out", dir, ".wav", Profile, 1.0, 1.5, true, 3, true, 90, 0, 0, null, false, 0, false, 0, 0, 0, false);
            converter.Run();
            events.Wait();

            int channels, rate;
            // Filtering does not change the cut: 1.0 to 1.5 s still gives 0.5 s, at the profile's
            // 22050 Hz.
            Assert.Equal(0.5, WavSeconds(Path.Combine(dir, "out.wav"), out channels, out rate), 3);
            Assert.Equal(22050, rate);
            Assert.Equal(0, events.StopCode);
        }

        [Fact]
        public void Converter_MissingInput_ReportsErrorThenStop()
        {
            MediaConverter converter = new MediaConverter();
            ConverterEvents events = new ConverterEvents(converter);

            // A cut stop of -1 asks for the whole file, so the failure comes only from the missing
            // input.
            converter.AddVideoFile(Path.Combine(dir, "none.wav"), "out", dir, ".wav", Profile, 0, -1, false, 0, false, 0, 0, 0, null, false, 0, false, 0, 0, 0, false);
            converter.Run();
            events.Wait();

            Assert.Equal("start error stop", events.Order);
            Assert.Contains("none.wav", events.Error.ErrorText);
            // Any non-zero result code marks the failed run, and no output file is left behind.
            Assert.NotEqual(0, events.StopCode);
            Assert.True(converter.bErrorConvert);
            Assert.False(File.Exists(Path.Combine(dir, "out.wav")));
        }

        [Fact]
        public void Converter_SeveralJobs_OneRun_AndAFreeName()
        {
            string input = Wav("in.wav", 1.0);
            // An output name already in use, which the converter must not overwrite.
            File.WriteAllText(Path.Combine(dir, "out.wav"), "taken");
            MediaConverter converter = new MediaConverter();
            ConverterEvents events = new ConverterEvents(converter);

            converter.AddVideoFile(input, "out", dir, ".wav", "", 0, -1, false, 0, false, 0, 0, 0, null, false, 0, false, 0, 0, 0, false);
            converter.AddVideoFile(input, "other", dir, ".wav", "", 0, 0.5, false, 0, false, 0, 0, 0, null, false, 0, false, 0, 0, 0, false);
            converter.Run();
            events.Wait();

            int channels, rate;
            Assert.Equal("taken", File.ReadAllText(Path.Combine(dir, "out.wav")));
            // The first job moves to out_1.wav and converts the whole 1 s file; the second keeps
            // its own name and is cut to 0.5 s.
            Assert.Equal(1.0, WavSeconds(Path.Combine(dir, "out_1.wav"), out channels, out rate), 3);
            Assert.Equal(0.5, WavSeconds(Path.Combine(dir, "other.wav"), out channels, out rate), 3);
            Assert.Equal("start progress stop", events.Order);
            // After both jobs the index points at the second job, counted from 0.
            Assert.Equal(1, converter.iCurrentConvertIndex);
        }

        [Fact]
        public void Converter_Cancel_StopsAndLeavesNoOutput()
        {
            // A 120 s input encoded to MP3 is still running when Abort is called straight after
            // Run.
            string input = Wav("in.wav", 120.0);
            MediaConverter converter = new MediaConverter();
            ConverterEvents events = new ConverterEvents(converter);

            converter.AddVideoFile(input, "out", dir, ".mp3", Profile, 0, -1, false, 0, false, 0, 0, 0, null, false, 0, false, 0, 0, 0, false);
            converter.Run();
            converter.Abort();
            events.Wait();

            Assert.True(converter.bAbortConvert);
            // An aborted run stops with result code 1 and deletes its unfinished output.
            Assert.Equal(1, events.StopCode);
            Assert.False(File.Exists(Path.Combine(dir, "out.mp3")));
        }

        [Theory]
        [InlineData(0.0, -1.0, 5.0)]   // a whole title
        [InlineData(0.0, 0.0, 5.0)]    // a title without a cut (ucConvert passes start 0, stop 0)
        [InlineData(3.0, 5.0, 2.0)]    // a chapter: its start to start + duration, here in the title's second part
        public void Converter_DvdTitle_ConvertsThatTitlesAudio(double start, double stop, double seconds)
        {
            // The second title is two VOB parts of 3 s and 2 s.
            string dvd = Dvd(new[] { 1.0 }, new[] { 3.0, 2.0 });
            MediaConverter converter = new MediaConverter();
            ConverterEvents events = new ConverterEvents(converter);

            // ucConvert's call for a DVD title or chapter: the second title (index 1), first audio stream.
            converter.encodeDVD(dvd, 1, dir, start, stop, 0, -1, "title", ".wav", "", null, null);
            converter.Run();
            events.Wait();

            int channels, rate;
            Assert.Equal(0, events.StopCode);
            // The second title's parts last 3 s and 2 s, so the whole title is 5 s, and the
            // chapter from 3.0 to 5.0 s lies in the second part. The 0.1 s range allows for the
            // sound not ending exactly at the part's length.
            Assert.InRange(WavSeconds(Path.Combine(dir, "title.wav"), out channels, out rate), seconds - 0.1, seconds + 0.1);
        }

        // ---- MediaReveal with the ffprobe stand-in ----

        [Fact]
        public void MediaReveal_AnalysesAFile()
        {
            string input = Wav("in.wav", 3.0);
            MediaReveal reveal = Analyser();

            reveal.AnalyzeFile(input);

            // The 3 s stereo 16-bit input at 44100 Hz gives 44100 × 2 × 16 = 1411200 bits a
            // second, reported as 1411kbps.
            Assert.Equal("00:00:03", reveal.sFileDuration);
            Assert.Equal(3, reveal.lFileDuration);
            Assert.Equal("1411kbps", reveal.sFileBitrate);
            Assert.Equal("2.0", reveal.sChannels);
            Assert.Equal("44100Hz", reveal.sSampleRate);
            Assert.Equal("16", reveal.sBitsPerSample);
            // A sound-only file gives an empty screen size and no frame rate.
            Assert.Equal("", reveal.sScreenSize);
            Assert.Null(reveal.sFramerate);
        }

        [Fact]
        public void MediaReveal_BurnListTitle_IsTheFilesTitleTag()
        {
            string file = Path.Combine(dir, "song.mp3");
            // A one-second sine tone encoded to MP3 with its title tag set.
            Ffmpeg("-f", "lavfi", "-i", "sine=duration=1", "-metadata", "title=Probe Song", file);
            MediaReveal reveal = Analyser();

            // As ucBurn lists an audio file: analysed, then its title asked for.
            reveal.AnalyzeFile(file);

            Assert.Equal("Probe Song", reveal.getTag(file));
        }

        [Fact]
        public void MediaReveal_FileThatCannotBeOpened_ClearsTheFacts()
        {
            MediaReveal reveal = Analyser();
            // A good file is analysed first, so the asserts below show that a failed analysis
            // clears the earlier facts rather than keeping them.
            reveal.AnalyzeFile(Wav("in.wav", 3.0));

            File.WriteAllText(Path.Combine(dir, "bad.wav"), "no sound");
            reveal.AnalyzeFile(Path.Combine(dir, "bad.wav"));

            Assert.Null(reveal.sFileDuration);
            Assert.Equal(0, reveal.lFileDuration);
            Assert.Equal(0, reveal.iChannels);
        }

        [Fact]
        public void MediaReveal_CdTrack_IsAChapterOfTheDisc()
        {
            // An audio CD read as one title whose chapters are the tracks; here a file holding two.
            string disc = Path.Combine(dir, "disc.mka");
            // Two chapters in milliseconds, 0 to 1000 and 1000 to 3000, standing for two tracks.
            File.WriteAllText(Path.Combine(dir, "chapters.txt"), ";FFMETADATA1\n[CHAPTER]\nTIMEBASE=1/1000\nSTART=0\nEND=1000\n[CHAPTER]\nTIMEBASE=1/1000\nSTART=1000\nEND=3000\n");
            // Copies the 3 s WAV into a Matroska file and takes its metadata, with the chapters,
            // from the second input.
            Ffmpeg("-i", Wav("in.wav", 3.0), "-i", Path.Combine(dir, "chapters.txt"), "-map_metadata", "1", "-c", "copy", disc);
            MediaReveal reveal = Analyser();

            // Index 1 is the second chapter, from 1 to 3 s, hence 2 s.
            reveal.AnalyzeCD(disc, 1);

            Assert.Equal(2, reveal.lFileDuration);
            Assert.Equal("2.0", reveal.sChannels);
            Assert.Equal("44100Hz", reveal.sSampleRate);
        }

        [Fact]
        public void MediaReveal_CssCheck_OpensTheDvdFolder()
        {
            string dvd = Dvd(new[] { 1.0 });
            MediaReveal reveal = Analyser();

            // An unprotected DVD folder gives false, whether the folder or a VOB file inside it is
            // named.
            Assert.False(reveal.IsCSS(dvd));
            Assert.False(reveal.IsCSS(Path.Combine(dvd, "VIDEO_TS", "VTS_01_1.VOB")));
            // A folder that cannot be opened counts as protected.
            Assert.True(reveal.IsCSS(Path.Combine(dir, "none")));
        }

        [Fact]
        public void MediaReveal_LicensedCreationStaysInForce()
        {
            // The public constructor refuses to run without the licensed component, which is why
            // Analyser bypasses it.
            Assert.Throws<Ralbevel.Exceptions.MissingComponentException>(() => new MediaReveal());
        }

        // ---- AudioRecorder with the device stand-in ----

        [Fact]
        public void Recorder_ListsDevicesAndLines_AndKeepsTheLevel()
        {
            AudioRecorder recorder = new AudioRecorder();

            // The test engine offers one capture device with a name.
            Assert.Equal(1, recorder.iNumberOfCaptureDevices);
            Assert.False(string.IsNullOrEmpty(recorder.sDeviceNames[0]));

            // Choosing a device fills its input lines, here one.
            recorder.DeviceSelectionChanged(0);
            Assert.Equal(1, recorder.iNumberOfInputLines);
            Assert.False(string.IsNullOrEmpty(recorder.sLineNames[0]));

            recorder.RecordLevelChanged(80);
            recorder.LineSelectionChanged(0);
            // The level set before the line change is kept after it.
            Assert.Equal(80, recorder.iRecordLevel);
        }

        [Fact]
        public void Recorder_EventsReachTheCaller_WithTheFreeOutputName()
        {
            // Start's capture runs cm_OnStart, whose Forms timers need a display, which Mono here
            // has not: the engine's events are driven one by one instead.
            File.WriteAllText(Path.Combine(dir, "take.wav"), "taken");
            // take.wav is taken, so the recorder must choose take-1.wav; it appends "-1", where
            // the converter appends "_1".
            AudioRecorder recorder = new AudioRecorder();
            AudioRecorderProgressEventArgs progress = null;
            AudioRecorderErrorEventArgs error = null;
            bool stopped = false;
            recorder.OnAudioRecorderProgress += (s, e) => progress = e;
            recorder.OnAudioRecorderError += (s, e) => error = e;
            recorder.OnAudioRecorderStop += (s, e) => stopped = true;

            recorder.AddFile(Wav("in.wav", 1.0), "take", dir, ".wav", Profile, "Artist", "Title", "Album", "Genre");
            // Called directly to raise the progress event, which must report 1 and the free output
            // name.
            recorder.OnRecordProgress(null, EventArgs.Empty);
            // Capture before Start has handed the output file on: the engine refuses.
            recorder.oHDX4AudioRecorder.StartCapture();
            // cm_OnStop must raise the stop event.
            recorder.cm_OnStop();

            Assert.Equal(1, progress.Progress);
            Assert.Equal(Path.Combine(dir, "take-1.wav"), progress.OutputFile);
            Assert.NotEqual(0, error.ErrorCode);
            Assert.True(stopped);
        }

        // ---- DeviceVolumeMonitor ----

        [Theory]
        [InlineData(true, 0x14)]    // media in C: and E:
        [InlineData(false, 0x08)]   // media out of D:
        public void VolumeMonitor_PassesTheDriveMaskOn(bool inserted, int mask)
        {
            // No window handle is given; the device map is refreshed by reflection instead of
            // through window messages.
            DeviceVolumeMonitor monitor = new DeviceVolumeMonitor(IntPtr.Zero);
            int insertedMask = 0, removedMask = 0;
            monitor.OnVolumeInserted += m => insertedMask = m;
            monitor.OnVolumeRemoved += m => removedMask = m;

            RefreshDeviceMap(monitor, inserted, mask);

            // Only the matching event fires, and it carries the mask unchanged: bit 2 and bit 4
            // are C: and E:, bit 3 is D:.
            Assert.Equal(inserted ? mask : 0, insertedMask);
            Assert.Equal(inserted ? 0 : mask, removedMask);
        }

        // ---- RegistryWrapper on Mono's registry ----

        [Fact]
        public void SystemSounds_SavedMutedAndRestored()
        {
            // A unique event name, so the test touches only a key it created itself and removes in
            // finally.
            string eventName = "FT4Test" + Guid.NewGuid().ToString("N");
            string key = @"AppEvents\Schemes\Apps\.Default\" + eventName + @"\.Current";
            string saved = Path.Combine(dir, "sounds.xml");
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key))
                k.SetValue("", "ding.wav");
            try
            {
                RegistryWrapper sounds = new RegistryWrapper();
                // The wrapper reads the sound, saves it to the file and mutes it; muting must
                // leave the value empty.
                sounds.GetSystemSound();
                sounds.SaveSystemSound(saved);
                sounds.MuteSystemSound();
                Assert.Equal("", Sound(key));

                // As a later start finds the saved file: a new wrapper restores from it.
                RegistryWrapper later = new RegistryWrapper();
                // A new wrapper loads the saved file and sets the sounds back.
                later.LoadSystemSound(saved);
                later.SetSystemSound();
                Assert.Equal("ding.wav", Sound(key));

                sounds.MuteSystemSound();
                // RestoreSystemSound does the load and the set in one call.
                new RegistryWrapper().RestoreSystemSound(saved);
                Assert.Equal("ding.wav", Sound(key));
            }
            finally
            {
                // false means no exception if the key is already gone.
                Registry.CurrentUser.DeleteSubKeyTree(@"AppEvents\Schemes\Apps\.Default\" + eventName, false);
            }
        }

        // ---- CDInfo ----

        [Fact]
        public void CDInfo_FillsATracksTagsFromTheCdEntry()
        {
            Directory.CreateDirectory(Path.Combine(dir, "xmcd", "rock"));
            // "What/Now?" must lose its '/', and DGENRE holds an escaped backslash, which the xmcd
            // reader turns into a single backslash.
            File.WriteAllText(Path.Combine(dir, "xmcd", "rock", "0b012a02"),
                "# xmcd\nDTITLE=The Band / Songs: One\nDYEAR=1999\nDGENRE=Rock\\\\Pop\nTTITLE0=Intro\nTTITLE1=What/Now?\n");
            CDEntry entry;
            // A separate server over this test's own folder. It is disposed right after the read,
            // since CDInfo only needs the read entry.
            using (CddbServer server = new CddbServer(Path.Combine(dir, "xmcd"), dir, 0))
                Assert.Equal("210", new FreedbHelper { CurrentSite = new Site(server.CddbUrl) }.Read(new QueryResult("rock 0b012a02 The Band / Songs: One"), out entry));
            object cd = NewCDInfo();
            // Setting the private entry directly lets ReadTrack run without a drive.
            SetField(cd, "cdEntry", entry);

            // Track index 1 is the second track; TrackNo below reports it as "2".
            Assert.True((bool)Call(cd, "ReadTrack", 1));

            // The expected album and title go through Clean with the platform's invalid file name
            // characters, so ':' and '?' become spaces only where the platform forbids them. The
            // '/' in the title and the backslash in the genre become spaces everywhere.
            string invalid = new string(Path.GetInvalidFileNameChars());
            Assert.Equal("The Band", Get(cd, "Artist"));
            Assert.Equal(Clean("Songs: One", invalid), Get(cd, "Album"));
            Assert.Equal(Clean("What Now?", invalid), Get(cd, "Title"));
            Assert.Equal("Rock Pop", Get(cd, "Genre"));
            Assert.Equal("1999", Get(cd, "Year"));
            Assert.Equal("2", Get(cd, "TrackNo"));
            // The xmcd text gives no composer, so it stays null.
            Assert.Null(Get(cd, "Composer"));
        }

        [Fact]
        public void CDInfo_FailedReadLeavesNoEntry_AndATrackPastTheEndThrows()
        {
            object cd = NewCDInfo();
            SetField(cd, "cdEntry", new CDEntry("rock", "0b012a02", new[] { "DTITLE=A / B", "TTITLE0=One" }));
            // The entry holds one track, so index 1 is past the end and throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => Call(cd, "ReadTrack", 1));

            // Opening a drive that does not exist must leave no entry behind.
            Call(cd, "Open", Path.Combine(dir, "no-drive"));

            // With no entry, ReadTrack reports failure instead of throwing.
            Assert.False((bool)Call(cd, "ReadTrack", 0));
        }

        // ---- helpers ----

        private sealed class ConverterEvents
        {
            private readonly List<string> order = new List<string>();
            /// <summary>
            /// Set by the stop event; Wait blocks on it.
            /// </summary>
            private readonly ManualResetEventSlim stopped = new ManualResetEventSlim();
            public MediaConverterProgressEventArgs LastProgress;
            public MediaConverterErrorEventArgs Error;
            /// <summary>
            /// -1 until a stop event arrives, so a run that never stops cannot pass for result code
            /// 0.
            /// </summary>
            public int StopCode = -1;

            public ConverterEvents(MediaConverter converter)
            {
                converter.OnMediaConverterStart += (s, e) => Add("start");
                converter.OnMediaConverterProgress += (s, e) => { LastProgress = e; Add("progress"); };
                converter.OnMediaConverterError += (s, e) => { Error = e; Add("error"); };
                converter.OnMediaConverterStop += (s, e) => { StopCode = e.ResultCode; Add("stop"); stopped.Set(); };
            }

            /// <summary>The events in order, a run of progress events as one.</summary>
            public string Order
            {
                // The converter raises its events on other threads, so order is read and written
                // under its own lock.
                get { lock (order) return string.Join(" ", order); }
            }

            public void Wait()
            {
                // A run that never stops fails after 60 s instead of hanging the test run.
                Assert.True(stopped.Wait(60000), "no stop event");
            }

            private void Add(string name)
            {
                // A name equal to the last one is dropped, so "progress progress stop" is kept as
                // "progress stop".
                lock (order)
                    if (order.Count == 0 || order[order.Count - 1] != name)
                        order.Add(name);
            }
        }

        /// <summary>A MediaReveal behind its licensed creation, handed the stand-in analyser.</summary>
        private static MediaReveal Analyser()
        {
            // GetUninitializedObject skips the constructor that throws MissingComponentException;
            // only the analyser field is set.
            MediaReveal reveal = (MediaReveal)FormatterServices.GetUninitializedObject(typeof(MediaReveal));
            SetField(reveal, "MediaReveal_objApp", new HDX4MediaRevealLib.MediaRevealClass());
            return reveal;
        }

        /// <summary>A 16-bit PCM WAV with a 440 Hz tone.</summary>
        private string Wav(string name, double seconds, int rate = 44100, int channels = 2)
        {
            string path = Path.Combine(dir, name);
            // For 1 s at 44100 Hz stereo: 44100 samples, 44100 × 2 × 2 = 176400 data bytes.
            int samples = (int)Math.Round(seconds * rate);
            int data = samples * channels * 2;
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                // RIFF size is everything after this field: 4 for "WAVE", 24 for the fmt chunk, 8
                // for the data header, then the data.
                w.Write(36 + data);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16);
                // Format 1 is PCM. The byte rate is rate × channels × 2 (176400 for the example),
                // and the block align is channels × 2 bytes.
                w.Write((short)1);
                w.Write((short)channels);
                w.Write(rate);
                w.Write(rate * channels * 2);
                w.Write((short)(channels * 2));
                w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(data);
                for (int i = 0; i < samples; i++)
                {
                    // The amplitude of 8000 stays well inside the 16-bit range; the same sample is
                    // written to every channel.
                    short v = (short)(8000 * Math.Sin(2 * Math.PI * 440 * i / rate));
                    for (int c = 0; c < channels; c++)
                        w.Write(v);
                }
            }
            return path;
        }

        /// <summary>A WAV's length in seconds, read from its fmt and data chunks.</summary>
        private static double WavSeconds(string path, out int channels, out int rate)
        {
            using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
            {
                // Skips "RIFF", the size field and "WAVE" to reach the first chunk.
                r.ReadBytes(12);
                int byteRate = 0;
                channels = rate = 0;
                while (true)
                {
                    string id = Encoding.ASCII.GetString(r.ReadBytes(4));
                    // A file without a data chunk makes ReadInt32 throw at the end of the stream,
                    // so the loop never runs forever.
                    int size = r.ReadInt32();
                    if (id == "fmt ")
                    {
                        byte[] fmt = r.ReadBytes(size);
                        // In the fmt body, channels are at offset 2, the sample rate at 4 and the
                        // byte rate at 8.
                        channels = BitConverter.ToInt16(fmt, 2);
                        rate = BitConverter.ToInt32(fmt, 4);
                        byteRate = BitConverter.ToInt32(fmt, 8);
                    }
                    else if (id == "data")
                        return (double)size / byteRate;
                    else
                        r.ReadBytes(size + (size & 1));
                }
            }
        }

        /// <summary>
        /// A DVD folder with one title set per title, one part per length: VIDEO_TS/VTS_nn_k.VOB,
        /// MPEG-2 video and AC-3 sound, each part's timestamps from 0.
        /// </summary>
        private string Dvd(params double[][] titles)
        {
            string dvd = Path.Combine(dir, "DVD");
            Directory.CreateDirectory(Path.Combine(dvd, "VIDEO_TS"));
            for (int i = 0; i < titles.Length; i++)
            {
                for (int k = 0; k < titles[i].Length; k++)
                {
                    // Invariant culture keeps the decimal point, so ffmpeg reads 1.5 and not 1,5
                    // whatever the machine's culture.
                    string seconds = titles[i][k].ToString(System.Globalization.CultureInfo.InvariantCulture);
                    // File names count titles from 01 and parts from 1, as VTS_02_2.VOB for the
                    // second part of the second title.
                    Ffmpeg("-f", "lavfi", "-i", "testsrc=size=160x120:rate=25:duration=" + seconds, "-f", "lavfi", "-i", "sine=duration=" + seconds,
                        "-c:v", "mpeg2video", "-c:a", "ac3", "-f", "vob", Path.Combine(dvd, "VIDEO_TS", string.Format("VTS_{0:00}_{1}.VOB", i + 1, k + 1)));
                }
            }
            return dvd;
        }

        internal static void Ffmpeg(params string[] args)
        {
            // Every argument is quoted, so paths with spaces pass as one argument. -y overwrites
            // outputs, -nostdin keeps ffmpeg from waiting on input, and only errors are printed.
            ProcessStartInfo info = new ProcessStartInfo("ffmpeg", "-hide_banner -loglevel error -nostdin -y \"" + string.Join("\" \"", args) + "\"");
            info.UseShellExecute = false;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                // A non-zero exit fails the calling test at once, before it works on a missing or
                // broken file.
                Assert.Equal(0, process.ExitCode);
            }
        }

        private static void RefreshDeviceMap(DeviceVolumeMonitor monitor, bool inserted, int mask)
        {
            // RefreshDeviceMap is private; invoking it passes the inserted flag and the mask as a
            // device message would.
            typeof(DeviceVolumeMonitor).GetMethod("RefreshDeviceMap", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(monitor, new object[] { inserted, mask });
        }

        private static string Sound(string key)
        {
            // Reads the key's default value, which holds the sound file name.
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key))
                return (string)k.GetValue("");
        }

        private static string Clean(string text, string invalid)
        {
            // Each invalid character becomes a space, mirroring the expectation for CDInfo's tag
            // texts.
            foreach (char c in invalid)
                text = text.Replace(c, ' ');
            return text;
        }

        private static object NewCDInfo()
        {
            // CDInfo is not public, so it is found in MediaConverter's assembly by name and made
            // with its parameterless constructor.
            return Activator.CreateInstance(typeof(MediaConverter).Assembly.GetType("FreeTunes4.AudioCD.CDInfo"));
        }

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        private static object Get(object target, string name)
        {
            // Public properties only; the private entry is set with SetField.
            return target.GetType().GetProperty(name).GetValue(target);
        }

        private static object Call(object target, string name, params object[] args)
        {
            try
            {
                // Finds the public method by name alone, so the called name must not be
                // overloaded.
                return target.GetType().GetMethod(name).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the method's own exception, so Assert.Throws sees
                // ArgumentOutOfRangeException and not the reflection wrapper.
                throw ex.InnerException;
            }
        }
    }
}
