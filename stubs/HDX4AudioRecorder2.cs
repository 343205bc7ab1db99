// Stands in for HDX4AudioRecorder2, the maker's sound-card capture engine (a COM server that
// cannot be had here). A plain device stand-in: one capture device with one input line and a
// record level; it records nothing. StartCapture and StopCapture raise the engine's OnStart and
// OnStop events on the calling thread; a start without an output file raises OnError instead.
// Only the members the code calls, with the signatures it calls them with.
using System;

namespace HDX4AudioRecorder2
{
    public delegate void CHDX4AudioRecorderEvents_OnStartEventHandler();
    public delegate void CHDX4AudioRecorderEvents_OnStopEventHandler();
    public delegate void CHDX4AudioRecorderEvents_OnErrorEventHandler(int hrCode, string strDescription);

    public class CHDX4AudioRecorderImpl
    {
        private const int E_INVALIDARG = unchecked((int)0x80070057);
        private static readonly string[] deviceNames = { "Capture device" };
        private static readonly string[] lineNames = { "Line in" };

        private int recordLevel = 50;
        private string outputFile;
        private bool capturing;

        public event CHDX4AudioRecorderEvents_OnStartEventHandler OnStart;
        public event CHDX4AudioRecorderEvents_OnStopEventHandler OnStop;
        public event CHDX4AudioRecorderEvents_OnErrorEventHandler OnError;

        public void GetNumberOfCaptureDevices(out int count)
        {
            count = deviceNames.Length;
        }

        public void GetCaptureDeviceInfo(int index, out string name)
        {
            name = deviceNames[Check(index, deviceNames.Length)];
        }

        public void SelectCaptureDevice(int index)
        {
            Check(index, deviceNames.Length);
        }

        public void GetNumberOfInputLines(out int count)
        {
            count = lineNames.Length;
        }

        public void GetInputLineInfo(int index, out string name)
        {
            name = lineNames[Check(index, lineNames.Length)];
        }

        public void SelectInputLine(int index)
        {
            Check(index, lineNames.Length);
        }

        public void GetRecordLevel(out int level)
        {
            level = recordLevel;
        }

        public void SetRecordLevel(int level)
        {
            recordLevel = Math.Max(0, Math.Min(100, level));
        }

        public void SetBitrate(int value)
        {
        }

        public void SetChannels(int value)
        {
        }

        public void SetSampleRate(int value)
        {
        }

        public void SetOutputFile(string file)
        {
            outputFile = file;
        }

        public void StartCapture()
        {
            if (capturing)
                return;
            if (string.IsNullOrEmpty(outputFile))
            {
                OnError?.Invoke(E_INVALIDARG, "No output file");
                return;
            }
            capturing = true;
            OnStart?.Invoke();
        }

        public void StopCapture()
        {
            if (!capturing)
                return;
            capturing = false;
            OnStop?.Invoke();
        }

        private static int Check(int index, int count)
        {
            if (index < 0 || index >= count)
                throw new ArgumentOutOfRangeException("index");
            return index;
        }
    }
}
