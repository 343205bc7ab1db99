// Stands in for HDX4MediaConverter2, the maker's conversion engine (a COM server that cannot be
// had here). Every job added (a file, an audio-CD track, a DVD title; with its start/stop cut) is
// converted by running ffmpeg (Debian package ffmpeg) on the job's input to its destination, with
// the bitrate, channels and sample rate that the job's profile XML names (BitRate/Rates +
// BitRate/Value, Channels/Value, SampleRate/Rates + SampleRate/Value, as the program's audio
// profiles hold them). EncRun converts the queued jobs in order on a worker thread and raises
// OnStart, OnProgress (overall progress in per mille first, destination 8th, source 9th), then
// OnError(code, text) for a job that fails, and OnStop(disposition): 0 done, 1 stopped by EncStop,
// 2 failed. The video filter and processor objects only keep their settings. The older names
// that ucBurn calls (AddJob, Start, Cancel; the job's Init, ScriptString, SetOption) drive the
// same work. Only the members the code calls, with the signatures it calls them with.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using HDX4MediaRevealLib;

namespace HDX4MediaConverter2
{
    public delegate void CHDX4MediaConverterEvents_OnStartEventHandler();
    public delegate void CHDX4MediaConverterEvents_OnStopEventHandler(int disposition);
    public delegate void CHDX4MediaConverterEvents_OnProgressEventHandler(int lJobsProgress, int lJobProgress, int lSegmentProgress, int lJobNumber, int lJobsCount, long llDestFileSize, long llFullDestSize, string bstrDestFileName, string bstrSourceFileName, int bIsMediaFile, int bIsDVD, int lPassIndex, int lTotalPassNumber);
    public delegate void CHDX4MediaConverterEvents_OnErrorEventHandler(int errorCode, string errorText);

    public interface CHDX4MediaConverterImpl
    {
        event CHDX4MediaConverterEvents_OnStartEventHandler OnStart;
        event CHDX4MediaConverterEvents_OnStopEventHandler OnStop;
        event CHDX4MediaConverterEvents_OnProgressEventHandler OnProgress;
        event CHDX4MediaConverterEvents_OnErrorEventHandler OnError;
        void AddJob(CHDX4MediaConverterJobImpl job);
        void AddJobXML(string xml);
        void EncRun();
        void EncStop();
        void Start();
        void Cancel();
    }

    public interface CHDX4MediaConverterJobImpl
    {
        string ScriptString { set; }
        void SetProfile(string profile);
        void CreateFileJob(string destination, string source, double start, double stop);
        void CreateDVDJob(string destination, string dvd, int title, double start, double stop);
        void CreateAudioCDJob(string destination, string source, int track, double start, double stop);
        void AddVideoStream(int index, int id);
        void AddAudioStream(int index, int id);
        void AddSubpictureStream(int index, int id);
        void Init(string destination, string source, double start, double stop);
        void SetOption(int option, int value);
    }

    public enum EBEStreamIDType
    {
        EBEST_Default = 0,
        EBEST_Index = 1
    }

    public enum EBEStreamEditingMode
    {
        EBESEM_ProcessSpecifiedStream = 0
    }

    public enum EBEProcessingStreamType
    {
        EBEProcessingStreamType_Video = 0
    }

    public enum EBEProcessingFilterType
    {
        EBEFT_VideoEnhancement = 0,
        EBEFT_Video3DProcessor = 1,
        EBEFT_VideoStabilization = 2,
        EBEFT_VideoRotator = 3
    }

    public enum EBEPF3DMode
    {
    }

    public enum EBEPFStabilisationMode
    {
        EBEPFSM_MotionDetection = 0
    }

    public enum EBEPFStabilisationStrength
    {
    }

    public enum EBEPFRotationMode
    {
        EBEPFRM_Rotate90 = 1,
        EBEPFRM_Rotate180 = 2,
        EBEPFRM_Rotate270 = 3
    }

    public enum EBEPFRotationPlacingMode
    {
        EBEPFRPM_InPlace = 0
    }

    public interface IHDX4MediaConverterJob2
    {
        void CreateFileJob(string source);
        void CreateDVDJob(string dvd, int title);
        void LoadProfile(string profile);
        void SetTargetFileName(string destination);
        void SelectPart(double start, double stop);
        void AddVideoStream(uint index, EBEStreamIDType idType, EBEStreamEditingMode mode, IHDX4MediaConverterProcessorJob processor);
        void AddAudioStream(uint index, EBEStreamIDType idType, EBEStreamEditingMode mode, IHDX4MediaConverterProcessorJob processor);
        void AddSubpictureStream(uint index, EBEStreamIDType idType, EBEStreamEditingMode mode, IHDX4MediaConverterProcessorJob processor);
        void Get(out string xml);
    }

    public interface IHDX4MediaConverterProcessorManager
    {
        void CreateProcessor(EBEProcessingStreamType type, out IHDX4MediaConverterProcessorJob job);
        void CreateFilter(EBEProcessingFilterType type, out IHDX4MediaConverterFilter filter);
    }

    public interface IHDX4MediaConverterProcessorJob
    {
        void AddFilter(IHDX4MediaConverterFilter filter);
    }

    public interface IHDX4MediaConverterFilter
    {
        void GetDescription(out string name, out string description, out EBEProcessingFilterType type);
        void GetSettingsZones(out IHDX4MediaConverterFiltersSettingsZones zones);
    }

    public interface IHDX4MediaConverterFiltersSettingsZones
    {
        void AddZone(double start, double stop, out IHDX4MediaConverterFiltersSettings settings);
    }

    public interface IHDX4MediaConverterFiltersSettings
    {
        void GetID(out EBEProcessingFilterType type);
    }

    public interface IHDX4MCFVideoEnhancerSettings
    {
        void SetAutoColorBalance(bool on);
        void SetEnhancementStrength(uint strength);
    }

    public interface IHDX4MCFVideo3DSettings
    {
        void Set3DMode(EBEPF3DMode mode);
        void SetFlip(bool flip);
        void SetBrightness(int brightness);
        void SetDepthEffect(int depth);
        void SetFrameOffset(int frames);
        void SetFeatureCount(int count);
    }

    public interface IHDX4MCFVideoStabilisationSettings
    {
        void SetSecondPass(bool secondPass);
        void SetStabMode(EBEPFStabilisationMode mode);
        void SetLopassStrength(EBEPFStabilisationStrength strength);
        void SetFeatureCount(int count);
        void SetDrawMotion(bool draw);
        void SetResize(bool resize);
        void SetTempPath(string path);
    }

    public interface IHDX4MCFVideoRotarorSettings
    {
        void SetRotationMode(EBEPFRotationMode mode, EBEPFRotationPlacingMode placing);
    }

    /// <summary>What one job converts: its kind, input, destination, cut, streams and profile.</summary>
    internal class ConversionJob
    {
        public string Kind = "File";
        public string Source;
        public string Destination;
        public int Index;
        public double Start;
        public double Stop = -1;
        public bool Video;
        public List<int> AudioStreams = new List<int>();
        public List<int> SubpictureStreams = new List<int>();
        /// <summary>kbit/s, 0 = the format's default.</summary>
        public int Bitrate;
        public int Channels;
        public int SampleRate;
        public Dictionary<int, int> Options = new Dictionary<int, int>();

        /// <summary>
        /// Takes the output values from a profile: the rate lists' entries picked by their Value
        /// index, Channels Value "1" for stereo and any other for mono. Text that is no XML (or has
        /// none of these) leaves the format's defaults.
        /// </summary>
        public void SetProfile(string profile)
        {
            Bitrate = Channels = SampleRate = 0;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(profile);
            }
            catch (Exception)
            {
                return;
            }
            Bitrate = Pick(doc, "BitRate");
            SampleRate = Pick(doc, "SampleRate");
            XmlNode channels = doc.SelectSingleNode("//Channels/Value");
            if (channels != null)
                Channels = channels.InnerText.Trim() == "1" ? 2 : 1;
        }

        private static int Pick(XmlDocument doc, string name)
        {
            XmlNode rates = doc.SelectSingleNode("//" + name + "/Rates");
            XmlNode value = doc.SelectSingleNode("//" + name + "/Value");
            if (rates == null)
                return 0;
            MatchCollection numbers = Regex.Matches(rates.InnerText, "[0-9]+");
            if (numbers.Count == 0)
                return 0;
            int index;
            if (value == null || !int.TryParse(value.InnerText.Trim(), out index) || index < 0)
                index = numbers.Count - 1;
            return int.Parse(numbers[Math.Min(index, numbers.Count - 1)].Value, CultureInfo.InvariantCulture);
        }

        public string ToXml()
        {
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("HDX4MediaConverterJob");
                writer.WriteAttributeString("kind", Kind);
                writer.WriteAttributeString("source", Source ?? "");
                writer.WriteAttributeString("destination", Destination ?? "");
                writer.WriteAttributeString("index", Index.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("start", Start.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteAttributeString("stop", Stop.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteAttributeString("video", Video ? "1" : "0");
                writer.WriteAttributeString("bitrate", Bitrate.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("channels", Channels.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("samplerate", SampleRate.ToString(CultureInfo.InvariantCulture));
                foreach (int audio in AudioStreams)
                {
                    writer.WriteStartElement("AudioStream");
                    writer.WriteAttributeString("index", audio.ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
                foreach (int subpicture in SubpictureStreams)
                {
                    writer.WriteStartElement("SubpictureStream");
                    writer.WriteAttributeString("index", subpicture.ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            return text.ToString();
        }

        public static ConversionJob FromXml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException ex)
            {
                throw new COMException("Not a job: " + ex.Message, MediaTools.E_INVALIDARG);
            }
            XmlElement root = doc.DocumentElement;
            if (root.Name != "HDX4MediaConverterJob")
                throw new COMException("Not a job: " + root.Name, MediaTools.E_INVALIDARG);
            ConversionJob job = new ConversionJob();
            job.Kind = root.GetAttribute("kind");
            job.Source = root.GetAttribute("source");
            job.Destination = root.GetAttribute("destination");
            job.Index = int.Parse(root.GetAttribute("index"), CultureInfo.InvariantCulture);
            job.Start = double.Parse(root.GetAttribute("start"), CultureInfo.InvariantCulture);
            job.Stop = double.Parse(root.GetAttribute("stop"), CultureInfo.InvariantCulture);
            job.Video = root.GetAttribute("video") == "1";
            job.Bitrate = int.Parse(root.GetAttribute("bitrate"), CultureInfo.InvariantCulture);
            job.Channels = int.Parse(root.GetAttribute("channels"), CultureInfo.InvariantCulture);
            job.SampleRate = int.Parse(root.GetAttribute("samplerate"), CultureInfo.InvariantCulture);
            foreach (XmlElement audio in root.SelectNodes("AudioStream"))
                job.AudioStreams.Add(int.Parse(audio.GetAttribute("index"), CultureInfo.InvariantCulture));
            foreach (XmlElement subpicture in root.SelectNodes("SubpictureStream"))
                job.SubpictureStreams.Add(int.Parse(subpicture.GetAttribute("index"), CultureInfo.InvariantCulture));
            return job;
        }
    }

    public class CHDX4MediaConverterJobImplClass : CHDX4MediaConverterJobImpl
    {
        internal readonly ConversionJob Job = new ConversionJob();

        /// <summary>ucBurn's conversion script: taken as the job's profile.</summary>
        public string ScriptString
        {
            set { Job.SetProfile(value); }
        }

        public void SetProfile(string profile)
        {
            Job.SetProfile(profile);
        }

        public void CreateFileJob(string destination, string source, double start, double stop)
        {
            Set("File", destination, source, 0, start, stop);
        }

        public void CreateDVDJob(string destination, string dvd, int title, double start, double stop)
        {
            Set("DVD", destination, dvd, title, start, stop);
        }

        public void CreateAudioCDJob(string destination, string source, int track, double start, double stop)
        {
            Set("CD", destination, source, track, start, stop);
        }

        public void AddVideoStream(int index, int id)
        {
            Job.Video = true;
        }

        public void AddAudioStream(int index, int id)
        {
            Job.AudioStreams.Add(index);
        }

        public void AddSubpictureStream(int index, int id)
        {
            Job.SubpictureStreams.Add(index);
        }

        /// <summary>ucBurn's name for a file job.</summary>
        public void Init(string destination, string source, double start, double stop)
        {
            CreateFileJob(destination, source, start, stop);
        }

        public void SetOption(int option, int value)
        {
            Job.Options[option] = value;
        }

        private void Set(string kind, string destination, string source, int index, double start, double stop)
        {
            Job.Kind = kind;
            Job.Destination = destination;
            Job.Source = source;
            Job.Index = index;
            Job.Start = start;
            Job.Stop = stop;
        }
    }

    public class CHDX4MediaConverterJob2ImplClass : IHDX4MediaConverterJob2
    {
        private readonly ConversionJob job = new ConversionJob();

        public void CreateFileJob(string source)
        {
            job.Kind = "File";
            job.Source = source;
        }

        public void CreateDVDJob(string dvd, int title)
        {
            job.Kind = "DVD";
            job.Source = dvd;
            job.Index = title;
        }

        public void LoadProfile(string profile)
        {
            job.SetProfile(profile);
        }

        public void SetTargetFileName(string destination)
        {
            job.Destination = destination;
        }

        public void SelectPart(double start, double stop)
        {
            job.Start = start;
            job.Stop = stop;
        }

        public void AddVideoStream(uint index, EBEStreamIDType idType, EBEStreamEditingMode mode, IHDX4MediaConverterProcessorJob processor)
        {
            job.Video = true;
        }

        public void AddAudioStream(uint index, EBEStreamIDType idType, EBEStreamEditingMode mode, IHDX4MediaConverterProcessorJob processor)
        {
            job.AudioStreams.Add(idType == EBEStreamIDType.EBEST_Index ? (int)index : 0);
        }

        public void AddSubpictureStream(uint index, EBEStreamIDType idType, EBEStreamEditingMode mode, IHDX4MediaConverterProcessorJob processor)
        {
            job.SubpictureStreams.Add(idType == EBEStreamIDType.EBEST_Index ? (int)index : 0);
        }

        /// <summary>The job as the XML that the engine's AddJobXML takes.</summary>
        public void Get(out string xml)
        {
            xml = job.ToXml();
        }
    }

    public class HDX4MediaConverterProcessorManagerClass : IHDX4MediaConverterProcessorManager
    {
        public void CreateProcessor(EBEProcessingStreamType type, out IHDX4MediaConverterProcessorJob job)
        {
            job = new ProcessorJob();
        }

        public void CreateFilter(EBEProcessingFilterType type, out IHDX4MediaConverterFilter filter)
        {
            filter = new Filter(type);
        }

        private class ProcessorJob : IHDX4MediaConverterProcessorJob
        {
            public readonly List<IHDX4MediaConverterFilter> Filters = new List<IHDX4MediaConverterFilter>();

            public void AddFilter(IHDX4MediaConverterFilter filter)
            {
                Filters.Add(filter);
            }
        }

        private class Filter : IHDX4MediaConverterFilter, IHDX4MediaConverterFiltersSettingsZones
        {
            private readonly EBEProcessingFilterType type;
            public readonly List<FilterSettings> Zones = new List<FilterSettings>();

            public Filter(EBEProcessingFilterType type)
            {
                this.type = type;
            }

            public void GetDescription(out string name, out string description, out EBEProcessingFilterType type)
            {
                name = this.type.ToString();
                description = this.type.ToString();
                type = this.type;
            }

            public void GetSettingsZones(out IHDX4MediaConverterFiltersSettingsZones zones)
            {
                zones = this;
            }

            public void AddZone(double start, double stop, out IHDX4MediaConverterFiltersSettings settings)
            {
                FilterSettings zone = new FilterSettings(type, start, stop);
                Zones.Add(zone);
                settings = zone;
            }
        }

        /// <summary>The settings of one filter zone; they are kept, not applied.</summary>
        private class FilterSettings : IHDX4MediaConverterFiltersSettings, IHDX4MCFVideoEnhancerSettings, IHDX4MCFVideo3DSettings, IHDX4MCFVideoStabilisationSettings, IHDX4MCFVideoRotarorSettings
        {
            private readonly EBEProcessingFilterType type;
            public readonly double Start, Stop;
            public readonly Dictionary<string, object> Settings = new Dictionary<string, object>();

            public FilterSettings(EBEProcessingFilterType type, double start, double stop)
            {
                this.type = type;
                Start = start;
                Stop = stop;
            }

            public void GetID(out EBEProcessingFilterType type) { type = this.type; }
            public void SetAutoColorBalance(bool on) { Settings["AutoColorBalance"] = on; }
            public void SetEnhancementStrength(uint strength) { Settings["EnhancementStrength"] = strength; }
            public void Set3DMode(EBEPF3DMode mode) { Settings["3DMode"] = mode; }
            public void SetFlip(bool flip) { Settings["Flip"] = flip; }
            public void SetBrightness(int brightness) { Settings["Brightness"] = brightness; }
            public void SetDepthEffect(int depth) { Settings["DepthEffect"] = depth; }
            public void SetFrameOffset(int frames) { Settings["FrameOffset"] = frames; }
            public void SetFeatureCount(int count) { Settings["FeatureCount"] = count; }
            public void SetSecondPass(bool secondPass) { Settings["SecondPass"] = secondPass; }
            public void SetStabMode(EBEPFStabilisationMode mode) { Settings["StabMode"] = mode; }
            public void SetLopassStrength(EBEPFStabilisationStrength strength) { Settings["LopassStrength"] = strength; }
            public void SetDrawMotion(bool draw) { Settings["DrawMotion"] = draw; }
            public void SetResize(bool resize) { Settings["Resize"] = resize; }
            public void SetTempPath(string path) { Settings["TempPath"] = path; }
            public void SetRotationMode(EBEPFRotationMode mode, EBEPFRotationPlacingMode placing) { Settings["RotationMode"] = mode; Settings["RotationPlacing"] = placing; }
        }
    }

    public class CHDX4MediaConverterImplClass : CHDX4MediaConverterImpl
    {
        private const int DispositionDone = 0;
        private const int DispositionStopped = 1;
        private const int DispositionFailed = 2;

        private readonly object sync = new object();
        private readonly List<ConversionJob> queue = new List<ConversionJob>();
        private bool running;
        private bool stopRequested;
        private Process current;

        public event CHDX4MediaConverterEvents_OnStartEventHandler OnStart;
        public event CHDX4MediaConverterEvents_OnStopEventHandler OnStop;
        public event CHDX4MediaConverterEvents_OnProgressEventHandler OnProgress;
        public event CHDX4MediaConverterEvents_OnErrorEventHandler OnError;

        public void AddJob(CHDX4MediaConverterJobImpl job)
        {
            CHDX4MediaConverterJobImplClass own = job as CHDX4MediaConverterJobImplClass;
            if (own == null)
                throw new COMException("Unknown job", MediaTools.E_INVALIDARG);
            lock (sync)
                queue.Add(own.Job);
        }

        public void AddJobXML(string xml)
        {
            ConversionJob job = ConversionJob.FromXml(xml);
            lock (sync)
                queue.Add(job);
        }

        /// <summary>
        /// Converts the jobs queued so far, in order, on a worker thread; jobs added meanwhile wait
        /// for the next run. A run already going is left alone.
        /// </summary>
        public void EncRun()
        {
            List<ConversionJob> jobs;
            lock (sync)
            {
                if (running)
                    return;
                running = true;
                stopRequested = false;
                jobs = new List<ConversionJob>(queue);
                queue.Clear();
            }
            Thread worker = new Thread(() => Run(jobs));
            worker.IsBackground = true;
            worker.Start();
        }

        public void EncStop()
        {
            lock (sync)
            {
                if (!running)
                    return;
                stopRequested = true;
                try
                {
                    if (current != null && !current.HasExited)
                        current.Kill();
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        /// <summary>ucBurn's name for EncRun.</summary>
        public void Start()
        {
            EncRun();
        }

        /// <summary>ucBurn's name for EncStop.</summary>
        public void Cancel()
        {
            EncStop();
        }

        private void Run(List<ConversionJob> jobs)
        {
            int disposition = DispositionDone;
            try
            {
                OnStart?.Invoke();
                for (int i = 0; i < jobs.Count && disposition == DispositionDone; i++)
                {
                    int code;
                    string error = Convert(jobs[i], i, jobs.Count, out code);
                    if (StopRequested())
                    {
                        TryDelete(jobs[i].Destination);
                        disposition = DispositionStopped;
                    }
                    else if (error != null)
                    {
                        TryDelete(jobs[i].Destination);
                        OnError?.Invoke(code, error);
                        disposition = DispositionFailed;
                    }
                }
            }
            finally
            {
                lock (sync)
                    running = false;
                // Raised after the run is over, so a handler may queue and start the next job.
                OnStop?.Invoke(disposition);
            }
        }

        private bool StopRequested()
        {
            lock (sync)
                return stopRequested;
        }

        /// <summary>Converts one job with ffmpeg; null when done, else the error text and code.</summary>
        private string Convert(ConversionJob job, int number, int count, out int code)
        {
            code = MediaTools.E_FAIL;
            string format = null;
            string input = job.Source;
            string[] vobs = null;
            double offset = 0;
            double end = -1;
            bool isDvd = job.Kind == "DVD";
            try
            {
                if (string.IsNullOrEmpty(job.Destination))
                    return "No destination file";
                if (isDvd)
                {
                    List<string[]> titles = job.Source == null ? null : MediaTools.DvdTitles(job.Source);
                    if (titles == null)
                    {
                        code = MediaTools.E_FILENOTFOUND;
                        return "No DVD found at " + job.Source;
                    }
                    if (job.Index < 0 || job.Index >= titles.Count)
                    {
                        code = MediaTools.E_INVALIDARG;
                        return "The DVD has no title " + job.Index;
                    }
                    vobs = titles[job.Index];
                    input = MediaTools.ConcatInput(vobs);
                }
                else if (job.Kind == "CD")
                {
                    // A track read from the disc, or from a file that holds the disc's tracks as
                    // chapters.
                    if (job.Source == null || !File.Exists(job.Source) || string.Equals(Path.GetExtension(job.Source), ".cda", StringComparison.OrdinalIgnoreCase))
                    {
                        format = "libcdio";
                        input = MediaTools.CdDevice(job.Source ?? "");
                    }
                }
                else if (job.Source == null || !File.Exists(job.Source))
                {
                    code = MediaTools.E_FILENOTFOUND;
                    return "Input file not found: " + job.Source;
                }

                MediaTitle probe = vobs != null ? MediaTools.ProbeDvdTitle(vobs) : MediaTools.Probe(format, input);
                double length = probe.Duration;
                if (job.Kind == "CD" && probe.Chapters.Count > 0)
                {
                    if (job.Index < 0 || job.Index >= probe.Chapters.Count)
                    {
                        code = MediaTools.E_INVALIDARG;
                        return "The disc has no track " + (job.Index + 1);
                    }
                    offset = probe.Chapters[job.Index][0];
                    length = probe.Chapters[job.Index][1] - offset;
                }
                double start = Math.Max(0, job.Start);
                double stop = job.Stop > start ? (length > 0 ? Math.Min(job.Stop, length) : job.Stop) : length;
                if (length > 0 && start >= length)
                {
                    code = MediaTools.E_INVALIDARG;
                    return "The cut starts after the end";
                }
                double duration = stop - start;

                List<string> args = new List<string> { "-hide_banner", "-nostdin", "-y", "-loglevel", "error" };
                if (format != null)
                    args.AddRange(new[] { "-f", format });
                List<string> cut = new List<string>();
                if (offset + start > 0)
                    cut.AddRange(new[] { "-ss", Seconds(offset + start) });
                if (job.Stop > start || offset > 0)
                    cut.AddRange(new[] { "-t", Seconds(duration) });
                // A DVD title's parts each restart their timestamps, so a seek into the joined
                // input lands wrong: its cut is taken from the decoded sound instead.
                if (vobs == null)
                    args.AddRange(cut);
                args.AddRange(new[] { "-i", input });
                if (vobs != null)
                    args.AddRange(cut);
                int audioCount = probe.Streams.Count(s => s.Type == "audio");
                if (job.Video && probe.Streams.Any(s => s.Type == "video"))
                    args.AddRange(new[] { "-map", "0:v:0" });
                else
                    args.Add("-vn");
                if (audioCount > 0)
                {
                    int audio = job.AudioStreams.Count > 0 ? Math.Min(Math.Max(0, job.AudioStreams[0]), audioCount - 1) : 0;
                    args.AddRange(new[] { "-map", "0:a:" + audio });
                }
                args.Add("-sn");
                if (job.Bitrate > 0)
                    args.AddRange(new[] { "-b:a", job.Bitrate + "k" });
                if (job.Channels > 0)
                    args.AddRange(new[] { "-ac", job.Channels.ToString(CultureInfo.InvariantCulture) });
                if (job.SampleRate > 0)
                    args.AddRange(new[] { "-ar", job.SampleRate.ToString(CultureInfo.InvariantCulture) });
                args.AddRange(new[] { "-progress", "pipe:1", "-nostats", job.Destination });

                // The destination's folder is made first: a DVD chapter's output name holds its
                // title as a folder ("<disc> Title 1\Chapter 2").
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(job.Destination)));
                StringBuilder errors = new StringBuilder();
                Process process;
                lock (sync)
                {
                    if (stopRequested)
                        return null;
                    process = MediaTools.Start("ffmpeg", args);
                    current = process;
                }
                process.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e)
                {
                    if (e.Data != null)
                        lock (errors) errors.AppendLine(e.Data);
                };
                process.BeginErrorReadLine();
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    // "out_time_us=1234567" (microseconds written so far); "out_time_ms" holds the same.
                    long written;
                    if (line.StartsWith("out_time_us=") && long.TryParse(line.Substring(12), out written) && duration > 0)
                    {
                        int permille = (int)Math.Max(0, Math.Min(999, written / 1000.0 / duration));
                        Progress(job, number, count, permille, isDvd);
                    }
                }
                process.WaitForExit();
                lock (sync)
                    current = null;
                int exit = process.ExitCode;
                process.Dispose();
                if (StopRequested())
                    return null;
                if (exit != 0)
                {
                    string text;
                    lock (errors) text = errors.ToString().Trim();
                    return "ffmpeg failed (" + exit + "): " + text;
                }
                Progress(job, number, count, 1000, isDvd);
                return null;
            }
            catch (COMException ex)
            {
                code = ex.ErrorCode;
                return ex.Message;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private void Progress(ConversionJob job, int number, int count, int permille, bool isDvd)
        {
            long size = 0;
            try
            {
                FileInfo file = new FileInfo(job.Destination);
                if (file.Exists)
                    size = file.Length;
            }
            catch (Exception)
            {
            }
            long fullSize = permille > 0 ? size * 1000 / permille : 0;
            int overall = (number * 1000 + permille) / count;
            OnProgress?.Invoke(overall, permille, permille, number, count, size, fullSize, job.Destination, job.Source, 1, isDvd ? 1 : 0, 1, 1);
        }

        private static string Seconds(double seconds)
        {
            return seconds.ToString("0.######", CultureInfo.InvariantCulture);
        }

        private static void TryDelete(string file)
        {
            try
            {
                if (!string.IsNullOrEmpty(file) && File.Exists(file))
                    File.Delete(file);
            }
            catch (Exception)
            {
            }
        }
    }
}
