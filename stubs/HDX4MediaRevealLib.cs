// Stands in for HDX4MediaRevealLib, the maker's media analyser (a COM server that cannot be had
// here). It hands each Open on to ffprobe (Debian package ffmpeg) and answers duration, bitrate and
// the title, stream and chapter facts from ffprobe's output. A DVD folder (the DVD, its VIDEO_TS
// folder or a file in it) answers one title per VTS_nn_k.VOB group that its VIDEO_TS files show;
// any other path opened as a disc is read as an audio CD through ffmpeg's libcdio input (one
// title, one chapter per track) or, when it is a file, as that file. ffprobe tells nothing about
// copy protection, so the DRM status is always EMR_DRM_STATUS_UNPROTECTABLE.
// Only the members the wrappers call, with the signatures they call them with.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace HDX4MediaRevealLib
{
    /// <summary>
    /// Open clears the stored titles first and stores the new list only after every probe has
    /// succeeded, so a failed Open leaves nothing open, and every later call on the analyser fails
    /// through Title with E_FAIL until an Open succeeds. MediaTools.Probe runs ffprobe with flat
    /// output and parses its key=value lines into a MediaTitle, with streams ordered by index and
    /// chapters kept as start and end seconds. The file-wide getters read title 0. StreamsInfo
    /// picks the nth stream of one codec_type, and StreamDescription serves all three description
    /// interfaces from that stream's values, with times converted to 100 ns units.
    /// </summary>
    public enum EMR_OPEN_MODE
    {
        EMR_OPEN_MODE_ANALYZE = 0,
        EMR_OPEN_MODE_VIDEO_DVD = 1
    }

    public enum EMR_OPEN_SPEED
    {
        EMR_OPEN_SPEED_FAST = 0
    }

    /// <summary>The wrapper reads the status as a number from 0 to 11.</summary>
    public enum EMR_DRM_STATUS
    {
        EMR_DRM_STATUS_UNPROTECTABLE = 0
    }

    public enum EMR_DVD_AUDIO_FORMAT
    {
        EMR_DVD_AUDIO_FORMAT_AC3 = 0,
        EMR_DVD_AUDIO_FORMAT_MPEG1 = 1,
        EMR_DVD_AUDIO_FORMAT_MPEG1_DRC = 2,
        EMR_DVD_AUDIO_FORMAT_MPEG2 = 3,
        EMR_DVD_AUDIO_FORMAT_LPCM = 4,
        EMR_DVD_AUDIO_FORMAT_DTS = 5,
        EMR_DVD_AUDIO_FORMAT_DTS_HD = 6,
        EMR_DVD_AUDIO_FORMAT_PCM = 7,
        EMR_DVD_AUDIO_FORMAT_SDDS = 8
    }

    /// <summary>Start and length of a chapter (a CD track on an audio CD), in 100 ns units.</summary>
    public struct MR_CHAPTER_DESCRIPTION
    {
        public long llStartTime;
        public long llDuration;
    }

    public interface IMediaReveal
    {
        void Open(string path, EMR_OPEN_MODE mode, EMR_OPEN_SPEED speed);
        void GetDRMStatus(out EMR_DRM_STATUS status);
        void GetDuration(out long duration);
        void GetAverageBitrate(out uint bitrate);
        void GetNumberOfTitles(out uint count);
        void GetTitleStreamsInfo(uint title, out IMediaRevealStreamsInfo info);
    }

    public interface IMediaRevealStreamsInfo
    {
        void GetVideoStreamInfo(uint index, out IMediaRevealVideoStreamDescription description);
        void GetAudioStreamsInfo(uint index, out IMediaRevealAudioStreamDescription description);
        void GetSubpictureStreamInfo(uint index, out IMediaRevealSubpictureStreamDescription description);
        void GetNumberOfAudioStreams(out uint count);
        void GetNumberOfSubpictureStreams(out uint count);
        void GetNumberOfChapters(out uint count);
        void GetChaptersInfo(uint chapter, out MR_CHAPTER_DESCRIPTION description);
    }

    public interface IMediaRevealVideoStreamDescription
    {
        void GetFarmeSize(out int width, out int height);
        void GetFramerate(out double framerate);
        void GetLength(out long length);
    }

    public interface IMediaRevealAudioStreamDescription
    {
        void GetNumberOfChannels(out uint channels);
        void GetSamplesPerSec(out uint samplesPerSec);
        void GetBitsPerSample(out uint bitsPerSample);
        void GetMSLocateID(out uint lcid);
        void GetStreamID(out uint id);
        void GetAudioFormat(out EMR_DVD_AUDIO_FORMAT format);
    }

    public interface IMediaRevealSubpictureStreamDescription
    {
        void GetMSLocateID(out uint lcid);
        void GetStreamID(out uint id);
    }

    /// <summary>The analyser. The wrapper creates it through its licensed class factory.</summary>
    [Guid("6F0C1E4A-3B1D-4C55-9A8E-2D7B5E1F0A11")]
    public class MediaRevealClass : IMediaReveal
    {
        private List<MediaTitle> titles;

        public void Open(string path, EMR_OPEN_MODE mode, EMR_OPEN_SPEED speed)
        {
            titles = null;
            List<MediaTitle> opened = new List<MediaTitle>();
            if (mode == EMR_OPEN_MODE.EMR_OPEN_MODE_VIDEO_DVD)
            {
                List<string[]> dvdTitles = MediaTools.DvdTitles(path);
                if (dvdTitles != null)
                {
                    foreach (string[] vobs in dvdTitles)
                        opened.Add(MediaTools.ProbeDvdTitle(vobs));
                }
                else if (File.Exists(path))
                    opened.Add(MediaTools.Probe(null, path));
                else
                    opened.Add(MediaTools.Probe("libcdio", MediaTools.CdDevice(path)));
            }
            else
            {
                if (!File.Exists(path))
                    throw new COMException("File not found: " + path, MediaTools.E_FILENOTFOUND);
                opened.Add(MediaTools.Probe(null, path));
            }
            titles = opened;
        }

        public void GetDRMStatus(out EMR_DRM_STATUS status)
        {
            Title(0);
            status = EMR_DRM_STATUS.EMR_DRM_STATUS_UNPROTECTABLE;
        }

        public void GetDuration(out long duration)
        {
            duration = MediaTools.ToUnits(Title(0).Duration);
        }

        /// <summary>
        /// The streams' bitrates added up; the container's average when a stream names none.
        /// </summary>
        public void GetAverageBitrate(out uint bitrate)
        {
            MediaTitle title = Title(0);
            double sum = title.Streams.Sum(s => s.Number("bit_rate"));
            bitrate = (uint)Math.Max(0, title.Streams.Count > 0 && title.Streams.All(s => s.Number("bit_rate") > 0) ? sum : title.BitRate);
        }

        public void GetNumberOfTitles(out uint count)
        {
            Title(0);
            count = (uint)titles.Count;
        }

        public void GetTitleStreamsInfo(uint title, out IMediaRevealStreamsInfo info)
        {
            info = new StreamsInfo(Title((int)title));
        }

        private MediaTitle Title(int index)
        {
            if (titles == null)
                throw new COMException("Nothing opened", MediaTools.E_FAIL);
            if (index < 0 || index >= titles.Count)
                throw new COMException("No title " + index, MediaTools.E_INVALIDARG);
            return titles[index];
        }

        private class StreamsInfo : IMediaRevealStreamsInfo
        {
            private readonly MediaTitle title;

            public StreamsInfo(MediaTitle title)
            {
                this.title = title;
            }

            public void GetVideoStreamInfo(uint index, out IMediaRevealVideoStreamDescription description)
            {
                description = new StreamDescription(title, Pick("video", index));
            }

            public void GetAudioStreamsInfo(uint index, out IMediaRevealAudioStreamDescription description)
            {
                description = new StreamDescription(title, Pick("audio", index));
            }

            public void GetSubpictureStreamInfo(uint index, out IMediaRevealSubpictureStreamDescription description)
            {
                description = new StreamDescription(title, Pick("subtitle", index));
            }

            public void GetNumberOfAudioStreams(out uint count)
            {
                count = (uint)title.Streams.Count(s => s.Type == "audio");
            }

            public void GetNumberOfSubpictureStreams(out uint count)
            {
                count = (uint)title.Streams.Count(s => s.Type == "subtitle");
            }

            public void GetNumberOfChapters(out uint count)
            {
                count = (uint)title.Chapters.Count;
            }

            public void GetChaptersInfo(uint chapter, out MR_CHAPTER_DESCRIPTION description)
            {
                if (chapter >= title.Chapters.Count)
                    throw new COMException("No chapter " + chapter, MediaTools.E_INVALIDARG);
                double[] c = title.Chapters[(int)chapter];
                description = new MR_CHAPTER_DESCRIPTION();
                description.llStartTime = MediaTools.ToUnits(c[0]);
                description.llDuration = MediaTools.ToUnits(c[1] - c[0]);
            }

            private MediaStream Pick(string type, uint index)
            {
                MediaStream[] streams = title.Streams.Where(s => s.Type == type).ToArray();
                if (index >= streams.Length)
                    throw new COMException("No " + type + " stream " + index, MediaTools.E_INVALIDARG);
                return streams[index];
            }
        }

        private class StreamDescription : IMediaRevealVideoStreamDescription, IMediaRevealAudioStreamDescription, IMediaRevealSubpictureStreamDescription
        {
            private readonly MediaTitle title;
            private readonly MediaStream stream;

            public StreamDescription(MediaTitle title, MediaStream stream)
            {
                this.title = title;
                this.stream = stream;
            }

            public void GetFarmeSize(out int width, out int height)
            {
                width = (int)stream.Number("width");
                height = (int)stream.Number("height");
            }

            public void GetFramerate(out double framerate)
            {
                framerate = MediaTools.Rate(stream.Text("avg_frame_rate"));
                if (framerate <= 0)
                    framerate = MediaTools.Rate(stream.Text("r_frame_rate"));
            }

            public void GetLength(out long length)
            {
                length = MediaTools.ToUnits(title.Duration);
            }

            public void GetNumberOfChannels(out uint channels)
            {
                channels = (uint)stream.Number("channels");
            }

            public void GetSamplesPerSec(out uint samplesPerSec)
            {
                samplesPerSec = (uint)stream.Number("sample_rate");
            }

            public void GetBitsPerSample(out uint bitsPerSample)
            {
                double bits = stream.Number("bits_per_sample");
                if (bits <= 0)
                    bits = stream.Number("bits_per_raw_sample");
                if (bits <= 0)
                {
                    // Compressed streams name their decoded sample format only, e.g. "s16p", "fltp".
                    string format = stream.Text("sample_fmt") ?? "";
                    string digits = new string(format.Where(char.IsDigit).ToArray());
                    if (digits.Length > 0)
                        bits = double.Parse(digits, CultureInfo.InvariantCulture);
                    else if (format.StartsWith("flt"))
                        bits = 32;
                    else if (format.StartsWith("dbl"))
                        bits = 64;
                }
                bitsPerSample = (uint)Math.Max(0, bits);
            }

            public void GetMSLocateID(out uint lcid)
            {
                lcid = 0;
                string language = stream.Text("tags.language");
                if (string.IsNullOrEmpty(language))
                    return;
                foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
                {
                    if (culture.LCID != 127 && (culture.ThreeLetterISOLanguageName == language || culture.TwoLetterISOLanguageName == language))
                    {
                        lcid = (uint)culture.LCID;
                        return;
                    }
                }
            }

            public void GetStreamID(out uint id)
            {
                string text = stream.Text("id");
                uint value;
                if (text != null && text.StartsWith("0x") && uint.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                    id = value;
                else
                    id = (uint)stream.Index;
            }

            public void GetAudioFormat(out EMR_DVD_AUDIO_FORMAT format)
            {
                string codec = stream.Text("codec_name") ?? "";
                string profile = stream.Text("profile") ?? "";
                if (codec == "ac3" || codec == "eac3")
                    format = EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_AC3;
                else if (codec == "mp1")
                    format = EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_MPEG1;
                else if (codec == "mp2")
                    format = EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_MPEG2;
                else if (codec == "pcm_dvd")
                    format = EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_LPCM;
                else if (codec == "dts")
                    format = profile.StartsWith("DTS-HD") ? EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_DTS_HD : EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_DTS;
                else if (codec.StartsWith("pcm_"))
                    format = EMR_DVD_AUDIO_FORMAT.EMR_DVD_AUDIO_FORMAT_PCM;
                else
                    // A format the engine does not name.
                    format = (EMR_DVD_AUDIO_FORMAT)(-1);
            }
        }
    }

    /// <summary>One stream of ffprobe's answer: its values under "streams.stream.N.".</summary>
    internal class MediaStream
    {
        public int Index;
        public string Type;
        public Dictionary<string, string> Values = new Dictionary<string, string>();

        public string Text(string key)
        {
            string value;
            return Values.TryGetValue(key, out value) && value != "N/A" ? value : null;
        }

        public double Number(string key)
        {
            double value;
            return double.TryParse(Text(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
    }

    /// <summary>One title: one input as ffprobe saw it.</summary>
    internal class MediaTitle
    {
        public double Duration;
        public long BitRate;
        public List<MediaStream> Streams = new List<MediaStream>();
        /// <summary>Start and end of each chapter, in seconds.</summary>
        public List<double[]> Chapters = new List<double[]>();
    }

    /// <summary>
    /// ffprobe and ffmpeg as both engine stand-ins use them: the probe of an input, the titles of a
    /// DVD folder, the device of an audio CD.
    /// </summary>
    internal static class MediaTools
    {
        public const int E_FAIL = unchecked((int)0x80004005);
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        public const int E_FILENOTFOUND = unchecked((int)0x80070002);

        public static long ToUnits(double seconds)
        {
            return (long)Math.Round(seconds * 10000000.0);
        }

        public static double Rate(string fraction)
        {
            if (string.IsNullOrEmpty(fraction))
                return 0;
            string[] parts = fraction.Split('/');
            double n, d = 1;
            if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out n))
                return 0;
            if (parts.Length > 1 && (!double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out d) || d == 0))
                return 0;
            return n / d;
        }

        /// <summary>
        /// The titles of a DVD given as the disc's folder, its VIDEO_TS folder or a file in either:
        /// the VOB files of each title set VTS_nn_1.VOB, VTS_nn_2.VOB, ... (VTS_nn_0.VOB is the menu),
        /// title sets in number order. Null when the path shows no VIDEO_TS files.
        /// </summary>
        public static List<string[]> DvdTitles(string path)
        {
            string folder = Directory.Exists(path) ? path : (File.Exists(path) ? Path.GetDirectoryName(path) : null);
            if (folder == null)
                return null;
            string videoTs = Directory.GetDirectories(folder).FirstOrDefault(d => string.Equals(Path.GetFileName(d), "VIDEO_TS", StringComparison.OrdinalIgnoreCase));
            if (videoTs != null)
                folder = videoTs;
            SortedDictionary<int, SortedDictionary<int, string>> sets = new SortedDictionary<int, SortedDictionary<int, string>>();
            foreach (string file in Directory.GetFiles(folder))
            {
                string name = Path.GetFileName(file).ToUpperInvariant();
                int set, part;
                if (name.Length == 12 && name.StartsWith("VTS_") && name.EndsWith(".VOB") && name[6] == '_'
                    && int.TryParse(name.Substring(4, 2), out set) && int.TryParse(name.Substring(7, 1), out part) && part > 0)
                {
                    if (!sets.ContainsKey(set))
                        sets[set] = new SortedDictionary<int, string>();
                    sets[set][part] = file;
                }
            }
            if (sets.Count == 0)
                return null;
            return sets.Values.Select(s => s.Values.ToArray()).ToList();
        }

        public static string ConcatInput(string[] files)
        {
            return files.Length == 1 ? files[0] : "concat:" + string.Join("|", files);
        }

        /// <summary>
        /// A DVD title: its VOB parts probed as one input, its length the sum of the parts' lengths
        /// (ffprobe gives the joined input the length of one part only).
        /// </summary>
        public static MediaTitle ProbeDvdTitle(string[] files)
        {
            MediaTitle title = Probe(null, ConcatInput(files));
            if (files.Length > 1)
                title.Duration = files.Sum(file => Probe(null, file).Duration);
            return title;
        }

        /// <summary>The drive of an audio CD path, e.g. "D:" for "D:\" or "D:\Track01.cda".</summary>
        public static string CdDevice(string path)
        {
            string root = Path.GetPathRoot(path);
            if (!string.IsNullOrEmpty(root) && root.Length <= 3 && root[0] != '/' && root[0] != '\\')
                return root.TrimEnd('\\', '/');
            return path;
        }

        public static MediaTitle Probe(string format, string input)
        {
            List<string> args = new List<string> { "-v", "error", "-of", "flat", "-show_format", "-show_streams", "-show_chapters" };
            if (format != null)
            {
                args.Add("-f");
                args.Add(format);
            }
            args.Add("-i");
            args.Add(input);
            string error;
            List<string> lines = Run("ffprobe", args, out error);
            if (lines == null)
                throw new COMException("Cannot open " + input + ": " + error, E_FAIL);

            MediaTitle title = new MediaTitle();
            Dictionary<int, MediaStream> streams = new Dictionary<int, MediaStream>();
            SortedDictionary<int, double[]> chapters = new SortedDictionary<int, double[]>();
            foreach (string line in lines)
            {
                int equals = line.IndexOf('=');
                if (equals < 0)
                    continue;
                string key = line.Substring(0, equals);
                string value = line.Substring(equals + 1).Trim('"');
                double number;
                bool isNumber = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
                if (key == "format.duration" && isNumber)
                    title.Duration = number;
                else if (key == "format.bit_rate" && isNumber)
                    title.BitRate = (long)number;
                else if (key.StartsWith("streams.stream."))
                {
                    string rest = key.Substring("streams.stream.".Length);
                    int dot = rest.IndexOf('.');
                    int index;
                    if (dot < 0 || !int.TryParse(rest.Substring(0, dot), out index))
                        continue;
                    MediaStream stream;
                    if (!streams.TryGetValue(index, out stream))
                        streams[index] = stream = new MediaStream { Index = index };
                    string name = rest.Substring(dot + 1);
                    stream.Values[name] = value;
                    if (name == "codec_type")
                        stream.Type = value;
                }
                else if (key.StartsWith("chapters.chapter."))
                {
                    string rest = key.Substring("chapters.chapter.".Length);
                    int dot = rest.IndexOf('.');
                    int index;
                    if (dot < 0 || !int.TryParse(rest.Substring(0, dot), out index) || !isNumber)
                        continue;
                    if (!chapters.ContainsKey(index))
                        chapters[index] = new double[2];
                    string name = rest.Substring(dot + 1);
                    if (name == "start_time")
                        chapters[index][0] = number;
                    else if (name == "end_time")
                        chapters[index][1] = number;
                }
            }
            title.Streams = streams.OrderBy(s => s.Key).Select(s => s.Value).ToList();
            title.Chapters = chapters.Values.ToList();
            if (title.Duration <= 0)
            {
                MediaStream first = title.Streams.FirstOrDefault(s => s.Number("duration") > 0);
                if (first != null)
                    title.Duration = first.Number("duration");
            }
            return title;
        }

        /// <summary>Runs a tool to its end; its output lines, or null (and the error text) when it fails.</summary>
        public static List<string> Run(string tool, IEnumerable<string> args, out string error)
        {
            List<string> output = new List<string>();
            StringBuilder errors = new StringBuilder();
            Process process = Start(tool, args);
            process.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e)
            {
                if (e.Data != null)
                    lock (errors) errors.AppendLine(e.Data);
            };
            process.BeginErrorReadLine();
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null)
                output.Add(line);
            process.WaitForExit();
            lock (errors) error = errors.ToString().Trim();
            int code = process.ExitCode;
            process.Dispose();
            return code == 0 ? output : null;
        }

        public static Process Start(string tool, IEnumerable<string> args)
        {
            ProcessStartInfo info = new ProcessStartInfo(tool, string.Join(" ", args.Select(Quote)));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.CreateNoWindow = true;
            return Process.Start(info);
        }

        private static string Quote(string arg)
        {
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"', '\'', '|', '&', ';' }) < 0)
                return arg;
            // The quoting that Windows' argument splitting undoes: backslashes are doubled only
            // before a quote and at the end.
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                quoted.Append('\\', c == '"' ? 2 * backslashes + 1 : backslashes);
                backslashes = 0;
                quoted.Append(c);
            }
            quoted.Append('\\', 2 * backslashes);
            return quoted.Append('"').ToString();
        }
    }
}
