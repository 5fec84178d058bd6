// A plain stand-in for the DirectShow engine on machines without DirectShow: a filter graph that
// renders a RIFF WAVE or AVI file (its length from the header), runs by the clock, seeks, mutes and
// posts the graph's notify message to a WinForms control when the clip range ends; one capture device
// (TV tuner -> crossbar -> capture filter) and a DVD navigator with an MPEG-2 video and an AC-3 audio pin.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace DirectShowLib
{
    /// <summary>A filter: its pins and the graph it has joined. Under Mono another object reaches a
    /// filter through a proxy, which passes method calls but no field access, and a filter's own
    /// `this` is no COM object: so pins learn their filter from the graph it is added to.</summary>
    public class DsFilter : DsObject, IBaseFilter
    {
        List<DsPin> pins = new List<DsPin>();
        internal List<DsPin> Pins { get { return pins; } }
        internal FilterGraph Graph { get; private set; }

        public int JoinFilterGraph(IFilterGraph pGraph, string pName)
        {
            Graph = pGraph as FilterGraph;
            return 0;
        }

        protected void AddPin(string name, PinDirection dir, Guid category, Guid major, Guid sub)
        {
            pins.Add(new DsPin(name, dir, category, major, sub));
        }
    }

    public class DsPin : IPin
    {
        internal DsFilter Filter;
        internal string Name;
        internal PinDirection Direction;
        internal Guid Category;
        internal AMMediaType Type = new AMMediaType();
        internal DsPin ConnectedTo;

        internal DsPin(string name, PinDirection dir, Guid category, Guid major, Guid sub)
        {
            Name = name; Direction = dir; Category = category;
            Type.majorType = major; Type.subType = sub;
        }

        /// <summary>An input takes an output of its major type (and subtype, when it names one).</summary>
        internal bool Accepts(DsPin output)
        {
            return Direction == PinDirection.Input && ConnectedTo == null && output.Filter != Filter
                && Type.majorType == output.Type.majorType
                && (Type.subType == Guid.Empty || Type.subType == output.Type.subType);
        }

        public int EnumMediaTypes(out IEnumMediaTypes ppEnum)
        {
            ppEnum = new MediaTypeEnum(Type);
            return 0;
        }
    }

    class MediaTypeEnum : DsObject, IEnumMediaTypes
    {
        static MediaTypeEnum() { Register(); }
        AMMediaType[] types;
        int next;

        public MediaTypeEnum(params AMMediaType[] t) { types = t; }

        public int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched)
        {
            int n = 0;
            while (n < cMediaTypes && next < types.Length)
                ppMediaTypes[n++] = types[next++];
            if (pcFetched != IntPtr.Zero)
                Marshal.WriteInt32(pcFetched, n);
            return n == cMediaTypes ? 0 : 1;
        }

        public int Reset() { next = 0; return 0; }
    }

    /// <summary>Reads a RIFF file's header: a WAVE's length from "fmt " and "data", an AVI's from
    /// "avih", and an output pin for each stream.</summary>
    class FileSource : DsFilter
    {
        static FileSource() { Register(); }
        internal long Duration { get; private set; }

        public static FileSource Open(string fileName)
        {
            using (BinaryReader r = new BinaryReader(File.OpenRead(fileName)))
            {
                if (r.BaseStream.Length < 12 || Tag(r) != "RIFF")
                    return null;
                r.ReadInt32();
                string form = Tag(r);
                FileSource src = new FileSource();
                long avgBytes = 0, dataBytes = 0, usPerFrame = 0, frames = 0;
                List<string> streams = new List<string>();
                while (r.BaseStream.Length - r.BaseStream.Position >= 8)
                {
                    string id = Tag(r);
                    long size = r.ReadUInt32();
                    long end = r.BaseStream.Position + size + (size & 1);
                    if (id == "LIST")
                    {
                        if (Tag(r) != "movi")
                            continue;       // walk into the header lists
                    }
                    else if (id == "fmt " && size >= 12)
                    {
                        r.ReadBytes(8);
                        avgBytes = r.ReadUInt32();
                    }
                    else if (id == "data")
                        dataBytes = size;
                    else if (id == "avih" && size >= 20)
                    {
                        usPerFrame = r.ReadUInt32();
                        r.ReadBytes(12);
                        frames = r.ReadUInt32();
                    }
                    else if (id == "strh" && size >= 4)
                        streams.Add(Tag(r));
                    r.BaseStream.Position = end;
                }
                if (form == "WAVE" && avgBytes > 0)
                {
                    src.Duration = dataBytes * 10000000 / avgBytes;
                    src.AddPin("Output", PinDirection.Output, Guid.Empty, MediaType.Audio, Guid.Empty);
                }
                else if (form == "AVI " && usPerFrame > 0)
                {
                    src.Duration = usPerFrame * frames * 10;
                    for (int i = 0; i < streams.Count; i++)
                    {
                        if (streams[i] == "vids")
                            src.AddPin("Stream " + i, PinDirection.Output, Guid.Empty, MediaType.Video, Guid.Empty);
                        else if (streams[i] == "auds")
                            src.AddPin("Stream " + i, PinDirection.Output, Guid.Empty, MediaType.Audio, Guid.Empty);
                    }
                }
                return src.Pins.Count > 0 ? src : null;
            }
        }

        static string Tag(BinaryReader r)
        {
            return new string(r.ReadChars(4));
        }
    }

    /// <summary>The default audio renderer: takes any audio stream (these machines play no sound).</summary>
    class AudioRenderer : DsFilter
    {
        static AudioRenderer() { Register(); }
        public AudioRenderer()
        {
            AddPin("Audio Input pin (rendered)", PinDirection.Input, Guid.Empty, MediaType.Audio, Guid.Empty);
        }
    }

    public class FilterGraph : DsObject, IFilterGraph2, IMediaControl, IMediaEventEx, IMediaSeeking, IBasicAudio
    {
        static FilterGraph() { Register(); }
        const int E_ABORT = unchecked((int)0x80004004);
        const int E_INVALIDARG = unchecked((int)0x80070057);
        const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);
        const int VFW_E_CANNOT_RENDER = unchecked((int)0x80040218);
        const int VFW_E_UNSUPPORTED_STREAM = unchecked((int)0x80040265);

        List<DsFilter> filters = new List<DsFilter>();
        internal List<DsFilter> Filters { get { return filters; } }
        FilterState state = FilterState.Stopped;
        Stopwatch clock = new Stopwatch();
        long basePos;           // position when the clock was last started or stopped
        long stopPos;
        long duration;          // 0: a live source, no end
        bool completed;
        int volume;
        Queue<EventCode> events = new Queue<EventCode>();
        System.Threading.Timer endTimer;
        Control notifyCtl;
        int notifyMsg;
        IntPtr notifyData;

        public FilterGraph()
        {
            endTimer = new System.Threading.Timer(OnEndTimer);
        }

        public int AddFilter(IBaseFilter pFilter, string pName)
        {
            DsFilter f = pFilter as DsFilter;
            if (f == null)
                return E_INVALIDARG;
            filters.Add(f);
            foreach (DsPin p in f.Pins)
                p.Filter = f;
            return f.JoinFilterGraph(this, pName);
        }

        public int RemoveFilter(IBaseFilter pFilter)
        {
            DsFilter f = pFilter as DsFilter;
            if (f == null || !filters.Remove(f))
                return E_INVALIDARG;
            foreach (DsPin p in f.Pins)
                if (p.ConnectedTo != null)
                    p.ConnectedTo = p.ConnectedTo.ConnectedTo = null;
            return f.JoinFilterGraph(null, null);
        }

        public int Connect(IPin ppinOut, IPin ppinIn)
        {
            DsPin o = ppinOut as DsPin, i = ppinIn as DsPin;
            if (o == null || i == null || o.Direction != PinDirection.Output || o.ConnectedTo != null || !i.Accepts(o))
                return VFW_E_CANNOT_RENDER;
            o.ConnectedTo = i;
            i.ConnectedTo = o;
            return 0;
        }

        /// <summary>Connects the output to the first filter that takes it (a default audio renderer
        /// for audio), then renders that filter's outputs.</summary>
        public int Render(IPin ppinOut)
        {
            DsPin o = ppinOut as DsPin;
            if (o == null || o.ConnectedTo != null)
                return E_INVALIDARG;
            DsPin target = FindInput(o);
            if (target == null && o.Type.majorType == MediaType.Audio)
            {
                AddFilter(new AudioRenderer(), "Default DirectSound Device");
                target = FindInput(o);
            }
            if (target == null)
                return VFW_E_CANNOT_RENDER;
            Connect(o, target);
            foreach (DsPin next in target.Filter.Pins.ToArray())
                if (next.Direction == PinDirection.Output && next.ConnectedTo == null && Render(next) < 0)
                    return VFW_E_CANNOT_RENDER;
            return 0;
        }

        DsPin FindInput(DsPin o)
        {
            foreach (DsFilter f in filters)
                foreach (DsPin p in f.Pins)
                    if (p.Accepts(o))
                        return p;
            return null;
        }

        public int AddSourceFilterForMoniker(IMoniker pMoniker, object pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter)
        {
            string name;
            pMoniker.GetDisplayName(null, null, out name);
            ppFilter = null;
            // Only the stub's single capture device name is accepted. Any other moniker gives
            // E_INVALIDARG with a null filter, whereas DirectShow binds whatever device the
            // moniker names.
            if (name != CaptureDevice.DeviceName)
                return E_INVALIDARG;
            CaptureDevice capture = new CaptureDevice();
            TvTuner tuner = new TvTuner();
            Crossbar xbar = new Crossbar();
            AddFilter(tuner, "TV Tuner");
            AddFilter(xbar, "Crossbar");
            AddFilter(capture, lpcwstrFilterName);
            Connect(tuner.Pins[0], xbar.Pins[0]);
            Connect(tuner.Pins[1], xbar.Pins[3]);
            Connect(xbar.Pins[5], capture.Pins[0]);
            Connect(xbar.Pins[6], capture.Pins[1]);
            ppFilter = capture;
            return 0;
        }

        public int RenderFile(string strFilename)
        {
            if (!File.Exists(strFilename))
                return unchecked((int)0x80070002);
            // Only RIFF WAVE and AVI headers are read here, and any other file gives
            // VFW_E_UNSUPPORTED_STREAM, whereas DirectShow picks a source filter for many more
            // formats.
            FileSource src = FileSource.Open(strFilename);
            if (src == null)
                return VFW_E_UNSUPPORTED_STREAM;
            AddFilter(src, strFilename);
            foreach (DsPin p in src.Pins)
                if (Render(p) < 0)
                    return VFW_E_CANNOT_RENDER;
            lock (this)
            {
                duration = stopPos = src.Duration;
                basePos = 0;
            }
            return 0;
        }

        /// <summary>The stream time now: clock time while running, held while paused or stopped, and
        /// never past the stop position of a clip.</summary>
        internal long Position
        {
            get
            {
                lock (this)
                {
                    long pos = basePos + (state == FilterState.Running ? clock.Elapsed.Ticks : 0);
                    return duration > 0 && pos > stopPos ? stopPos : pos;
                }
            }
        }

        internal long Duration { get { return duration; } }

        void SetState(FilterState s)
        {
            lock (this)
            {
                if (s == state)
                    return;
                basePos = Position;
                state = s;
                clock.Restart();
                Schedule();
            }
        }

        /// <summary>Sets the timer for the moment the running clip reaches its stop position.</summary>
        void Schedule()
        {
            if (state == FilterState.Running && duration > 0 && !completed)
                endTimer.Change((stopPos - Position) / 10000 + 1, Timeout.Infinite);
            else
                endTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        void OnEndTimer(object o)
        {
            lock (this)
            {
                if (state != FilterState.Running || completed || duration == 0)
                    return;
                if (Position < stopPos)
                {
                    Schedule();
                    return;
                }
                completed = true;
                events.Enqueue(EventCode.Complete);
            }
            Notify();
        }

        /// <summary>Posts the notify message: the control's WndProc gets it on its own thread.</summary>
        void Notify()
        {
            Control c = notifyCtl;
            if (c == null || !c.IsHandleCreated)
                return;
            Message m = Message.Create(c.Handle, notifyMsg, IntPtr.Zero, notifyData);
            c.BeginInvoke((MethodInvoker)delegate { c.WindowTarget.OnMessage(ref m); });
        }

        public int Run() { SetState(FilterState.Running); return 0; }
        public int Pause() { SetState(FilterState.Paused); return 0; }
        public int Stop() { SetState(FilterState.Stopped); return 0; }

        /// <summary>
        /// msTimeout is ignored and the state comes back at once; because a state change here is
        /// immediate, no intermediate-state result is ever returned as DirectShow can.
        /// </summary>
        public int GetState(int msTimeout, out FilterState pfs)
        {
            pfs = state;
            return 0;
        }

        /// <summary>
        /// msTimeout is ignored: with no event queued this returns E_ABORT at once, whereas
        /// DirectShow waits up to that many milliseconds for an event to arrive.
        /// </summary>
        public int GetEvent(out EventCode lEventCode, out IntPtr lParam1, out IntPtr lParam2, int msTimeout)
        {
            lParam1 = lParam2 = IntPtr.Zero;
            lock (this)
            {
                if (events.Count == 0)
                {
                    lEventCode = 0;
                    return E_ABORT;
                }
                lEventCode = events.Dequeue();
            }
            return 0;
        }

        /// <summary>GetEvent gives no parameter that holds memory here, so there is nothing to free.</summary>
        public int FreeEventParams(EventCode lEvCode, IntPtr lParam1, IntPtr lParam2)
        {
            return 0;
        }

        public int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData)
        {
            // Control.FromHandle finds only WinForms controls of this process, so any other window
            // handle gets no notifications here, unlike DirectShow, which posts to any window.
            notifyCtl = hwnd == IntPtr.Zero ? null : Control.FromHandle(hwnd);
            notifyMsg = lMsg;
            notifyData = lInstanceData;
            return 0;
        }

        public int GetCapabilities(out AMSeekingSeekingCapabilities pCapabilities)
        {
            pCapabilities = duration > 0
                ? AMSeekingSeekingCapabilities.CanSeekAbsolute | AMSeekingSeekingCapabilities.CanSeekForwards
                  | AMSeekingSeekingCapabilities.CanSeekBackwards | AMSeekingSeekingCapabilities.CanGetCurrentPos
                  | AMSeekingSeekingCapabilities.CanGetStopPos | AMSeekingSeekingCapabilities.CanGetDuration
                : AMSeekingSeekingCapabilities.CanGetCurrentPos;
            return 0;
        }

        public int IsFormatSupported(Guid pFormat) { return pFormat == TimeFormat.MediaTime ? 0 : 1; }
        public int IsUsingTimeFormat(Guid pFormat) { return pFormat == TimeFormat.MediaTime ? 0 : 1; }
        public int SetTimeFormat(Guid pFormat) { return pFormat == TimeFormat.MediaTime ? 0 : E_INVALIDARG; }

        public int GetDuration(out long pDuration)
        {
            pDuration = duration;
            return 0;
        }

        public int GetCurrentPosition(out long pCurrent)
        {
            pCurrent = Position;
            return 0;
        }

        public int SetPositions(DsLong pCurrent, AMSeekingSeekingFlags dwCurrentFlags, DsLong pStop, AMSeekingSeekingFlags dwStopFlags)
        {
            if (duration == 0)
                return VFW_E_NOT_CONNECTED;
            lock (this)
            {
                if (pStop != null && dwStopFlags != AMSeekingSeekingFlags.NoPositioning)
                    stopPos = Math.Max(0, Math.Min(pStop.ToInt64(), duration));
                if (pCurrent != null && dwCurrentFlags != AMSeekingSeekingFlags.NoPositioning)
                    basePos = Math.Max(0, Math.Min(pCurrent.ToInt64(), duration));
                else
                    basePos = Position;
                clock.Restart();
                completed = false;
                Schedule();
            }
            return 0;
        }

        /// <summary>-10000 (silent) to 0 (full), in hundredths of a decibel.</summary>
        public int put_Volume(int lVolume)
        {
            if (lVolume < -10000 || lVolume > 0)
                return E_INVALIDARG;
            // The level is only stored for get_Volume; nothing is played, so it changes no sound,
            // unlike DirectShow's audio renderer.
            volume = lVolume;
            return 0;
        }

        public int get_Volume(out int plVolume)
        {
            plVolume = volume;
            return 0;
        }
    }

    public class CaptureGraphBuilder2 : DsObject, ICaptureGraphBuilder2
    {
        static CaptureGraphBuilder2() { Register(); }
        const int E_FAIL = unchecked((int)0x80004005);
        const int E_NOINTERFACE = unchecked((int)0x80004002);
        FilterGraph graph;

        public int SetFiltergraph(IGraphBuilder pfg)
        {
            graph = pfg as FilterGraph;
            return graph == null ? E_FAIL : 0;
        }

        /// <summary>Looks on the filter, then upstream (only upstream for FindDirection.UpstreamOnly);
        /// a pin category asks first for an output pin of that category and media type.</summary>
        public int FindInterface(Guid pCategory, Guid pType, IBaseFilter pbf, Guid riid, out object ppint)
        {
            ppint = null;
            DsFilter f = pbf as DsFilter;
            if (f == null)
                return E_FAIL;
            if (pCategory != Guid.Empty && pCategory != FindDirection.UpstreamOnly && FindOutput(f, pCategory, pType) == null)
                return E_FAIL;
            for (DsFilter up = f; up != null; up = Upstream(up, riid))
                if (Implements(up, riid))
                {
                    ppint = up;
                    return 0;
                }
            return E_NOINTERFACE;
        }

        static bool Implements(object o, Guid riid)
        {
            foreach (Type t in o.GetType().GetInterfaces())
                if (t.GUID == riid)
                    return true;
            return false;
        }

        /// <summary>The filter feeding one of f's inputs, preferring one that has the interface.</summary>
        static DsFilter Upstream(DsFilter f, Guid riid)
        {
            DsFilter found = null;
            foreach (DsPin p in f.Pins)
                if (p.Direction == PinDirection.Input && p.ConnectedTo != null)
                {
                    if (Implements(p.ConnectedTo.Filter, riid))
                        return p.ConnectedTo.Filter;
                    if (found == null)
                        found = p.ConnectedTo.Filter;
                }
            return found;
        }

        static DsPin FindOutput(DsFilter f, Guid category, Guid type)
        {
            foreach (DsPin p in f.Pins)
                if (p.Direction == PinDirection.Output && p.Category == category
                    && (type == Guid.Empty || p.Type.majorType == type))
                    return p;
            return null;
        }

        /// <summary>Connects the source's output pin of that category and type to the renderer, or
        /// renders it the default way when no renderer is given.</summary>
        public int RenderStream(Guid PinCategory, Guid MediaType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer)
        {
            DsFilter src = pSource as DsFilter;
            DsPin o = src == null || graph == null ? null : FindOutput(src, PinCategory, MediaType);
            if (o == null || o.ConnectedTo != null)
                return E_FAIL;
            // pfCompressor is ignored: the output goes straight to the renderer, whereas
            // DirectShow puts a given compressor between the two.
            DsFilter r = pfRenderer as DsFilter;
            if (r == null)
                return graph.Render(o);
            if (!graph.Filters.Contains(r))
                graph.AddFilter(r, "Renderer");
            foreach (DsPin p in r.Pins)
                if (p.Accepts(o))
                    return graph.Connect(o, p);
            return E_FAIL;
        }
    }

    /// <summary>The one stand-in analogue capture card: composite/S-Video/tuner video and tuner/line
    /// audio in, through its crossbar; a capture and a preview video pin and an audio pin out.</summary>
    class CaptureDevice : DsFilter
    {
        static CaptureDevice() { Register(); }
        public const string DeviceName = "Analog TV Capture (stand-in)";

        public CaptureDevice()
        {
            AddPin("Analog Video In", PinDirection.Input, Guid.Empty, MediaType.Video, Guid.Empty);
            AddPin("Analog Audio In", PinDirection.Input, Guid.Empty, MediaType.Audio, Guid.Empty);
            AddPin("Capture", PinDirection.Output, PinCategory.Capture, MediaType.Video, Guid.Empty);
            AddPin("Preview", PinDirection.Output, PinCategory.Preview, MediaType.Video, Guid.Empty);
            AddPin("Audio", PinDirection.Output, PinCategory.Preview, MediaType.Audio, Guid.Empty);
        }
    }

    class DeviceMoniker : IMoniker
    {
        string name;
        public DeviceMoniker(string deviceName) { name = deviceName; }

        public int GetDisplayName(object pbc, IMoniker pmkToLeft, out string ppszDisplayName)
        {
            ppszDisplayName = name;
            return 0;
        }
    }

    /// <summary>Crossbar pins: outputs 0 video decoder, 1 audio decoder; inputs 0 video tuner,
    /// 1 composite, 2 S-Video, 3 audio tuner, 4 audio line. Each input's related pin is its
    /// audio/video partner.</summary>
    class Crossbar : DsFilter, IAMCrossbar
    {
        static Crossbar() { Register(); }
        const int E_INVALIDARG = unchecked((int)0x80070057);
        const int S_FALSE = 1;
        static readonly PhysicalConnectorType[] outputs = {
            PhysicalConnectorType.Video_VideoDecoder, PhysicalConnectorType.Audio_AudioDecoder };
        static readonly PhysicalConnectorType[] inputs = {
            PhysicalConnectorType.Video_Tuner, PhysicalConnectorType.Video_Composite, PhysicalConnectorType.Video_SVideo,
            PhysicalConnectorType.Audio_Tuner, PhysicalConnectorType.Audio_Line };
        static readonly int[] inputRelated = { 3, 4, 4, 0, 1 };
        int[] routes = { 1, 4 };

        public Crossbar()
        {
            AddPin("0: Video Tuner In", PinDirection.Input, Guid.Empty, MediaType.Video, Guid.Empty);
            AddPin("1: Video Composite In", PinDirection.Input, Guid.Empty, MediaType.Video, Guid.Empty);
            AddPin("2: S-Video In", PinDirection.Input, Guid.Empty, MediaType.Video, Guid.Empty);
            AddPin("3: Audio Tuner In", PinDirection.Input, Guid.Empty, MediaType.Audio, Guid.Empty);
            AddPin("4: Audio Line In", PinDirection.Input, Guid.Empty, MediaType.Audio, Guid.Empty);
            AddPin("0: Video Decoder Out", PinDirection.Output, Guid.Empty, MediaType.Video, Guid.Empty);
            AddPin("1: Audio Decoder Out", PinDirection.Output, Guid.Empty, MediaType.Audio, Guid.Empty);
        }

        static bool IsVideo(PhysicalConnectorType t) { return t < PhysicalConnectorType.Audio_Tuner; }

        public int get_PinCounts(out int OutputPinCount, out int InputPinCount)
        {
            OutputPinCount = outputs.Length;
            InputPinCount = inputs.Length;
            return 0;
        }

        public int get_CrossbarPinInfo(bool IsInputPin, int PinIndex, out int PinIndexRelated, out PhysicalConnectorType PhysicalType)
        {
            PhysicalConnectorType[] pins = IsInputPin ? inputs : outputs;
            PinIndexRelated = -1;
            PhysicalType = 0;
            if (PinIndex < 0 || PinIndex >= pins.Length)
                return E_INVALIDARG;
            PinIndexRelated = IsInputPin ? inputRelated[PinIndex] : 1 - PinIndex;
            PhysicalType = pins[PinIndex];
            return 0;
        }

        /// <summary>An output takes an input of its own kind (video or audio) only.</summary>
        public int Route(int OutputPinIndex, int InputPinIndex)
        {
            if (OutputPinIndex < 0 || OutputPinIndex >= outputs.Length || InputPinIndex < 0 || InputPinIndex >= inputs.Length)
                return E_INVALIDARG;
            if (IsVideo(outputs[OutputPinIndex]) != IsVideo(inputs[InputPinIndex]))
                return S_FALSE;
            routes[OutputPinIndex] = InputPinIndex;
            return 0;
        }

        public int get_IsRoutedTo(int OutputPinIndex, out int InputPinIndex)
        {
            InputPinIndex = -1;
            if (OutputPinIndex < 0 || OutputPinIndex >= outputs.Length)
                return E_INVALIDARG;
            InputPinIndex = routes[OutputPinIndex];
            return 0;
        }
    }

    /// <summary>An analogue TV tuner for channels 0 to 99, with one property page.</summary>
    class TvTuner : DsFilter, IAMTVTuner, ISpecifyPropertyPages
    {
        static TvTuner() { Register(); }
        public const int MinChannel = 0, MaxChannel = 99;
        static readonly Guid TunerPage = new Guid("266EEE41-6C63-11cf-8A03-00AA006ECB65");
        int channel = MinChannel;

        public TvTuner()
        {
            AddPin("Analog Video", PinDirection.Output, Guid.Empty, MediaType.Video, Guid.Empty);
            AddPin("Analog Audio", PinDirection.Output, Guid.Empty, MediaType.Audio, Guid.Empty);
        }

        public int ChannelMinMax(out int lChannelMin, out int lChannelMax)
        {
            lChannelMin = MinChannel;
            lChannelMax = MaxChannel;
            return 0;
        }

        public int put_Channel(int lChannel, AMTunerSubChannel lVideoSubChannel, AMTunerSubChannel lAudioSubChannel)
        {
            if (lChannel < MinChannel || lChannel > MaxChannel)
                return unchecked((int)0x80070057);
            // Only the number is kept: nothing is tuned and both subchannel arguments are ignored,
            // unlike a real tuner filter.
            channel = lChannel;
            return 0;
        }

        /// <summary>The page list is CoTaskMem memory that the caller frees.</summary>
        public int GetPages(out DsCAUUID pPages)
        {
            pPages.cElems = 1;
            pPages.pElems = Marshal.AllocCoTaskMem(16);
            Marshal.Copy(TunerPage.ToByteArray(), 0, pPages.pElems, 16);
            return 0;
        }
    }

    /// <summary>The DVD navigator: an MPEG-2 video and an AC-3 audio output; its menu buttons are
    /// numbered from 1.</summary>
    public class DVDNavigator : DsFilter, Dvd.IDvdControl2, Dvd.IDvdInfo2
    {
        static DVDNavigator() { Register(); }
        bool resetOnStop = true;
        int button;

        public DVDNavigator()
        {
            AddPin("Video", PinDirection.Output, Guid.Empty, MediaType.Video, MediaSubType.Mpeg2Video);
            AddPin("AC3", PinDirection.Output, Guid.Empty, MediaType.Audio, MediaSubType.DolbyAC3);
        }

        public int SetOption(Dvd.DvdOptionFlag flag, bool fState)
        {
            // Every option but ResetOnStop is refused with E_INVALIDARG, whereas DirectShow's
            // navigator accepts its other option flags too; here the flag is only stored.
            if (flag != Dvd.DvdOptionFlag.ResetOnStop)
                return unchecked((int)0x80070057);
            resetOnStop = fState;
            return 0;
        }

        public int SelectAndActivateButton(int ulButton)
        {
            if (ulButton < 1)
                return unchecked((int)0x80070057);
            // The button number is only stored, and no menu action runs, unlike DirectShow's
            // navigator.
            button = ulButton;
            return 0;
        }

        public int ActivateButton()
        {
            // This only reports whether a button was selected before; nothing is activated.
            return button > 0 ? 0 : unchecked((int)0x80004005);
        }
    }
}
