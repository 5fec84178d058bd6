/*
 * Builds and drives DirectShow filter graphs for three sources: a media file through Load(string),
 * a capture device picked by index from the cached device list through Load(int), or a DVD through
 * LoadDVD. Each loader makes a new graph holding the ffdshow filter and the renderer kept in vmr9,
 * points graph events at this control's window, and stores the IMediaControl that Play, Pause,
 * Stop and state work through. WndProc receives those events and handles range looping, DVD button
 * activation and stopping at endpos. Close releases or nulls every graph field, so after Stop a
 * new load is needed. Crossbar and tuner helpers route capture inputs and publish input names in
 * static lists that all instances share. GetCaptureDevice must run before Load(int), which returns
 * -1 while the device cache is empty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using DirectShowLib;

namespace CallaFen
{
    /// <summary>
    /// Takes part in MyDrawControl through Draw, DrawToDC and NextPage; DrawToDC does nothing and
    /// NextPage returns true, so the video reaches a surface only through Draw.
    /// </summary>
    public class MyMediaBox : Control, MyDrawControl
    {
        /// <summary>
        /// Message ID given to SetNotifyWindow in _load and LoadDVD and withdrawn in Close; when it
        /// arrives, WndProc drains the graph's event queue.
        /// </summary>
        const int WM_GRAPHNOTIFY = 0x0464;

        /// <summary>
        /// Cleared by each successful Load(string) and set by WndProc when playback ends or a
        /// segment restarts.
        /// </summary>
        public bool isLoop;
        IFilterGraph2 graph_builder;
        ICaptureGraphBuilder2 capture_builder;
        IBaseFilter vmr9;
        IBaseFilter ffdshow;
        IVMRWindowlessControl vmr_control;
        DirectShowLib.Dvd.IDvdInfo2 dvdInfo;
        DirectShowLib.Dvd.IDvdControl2 dvdCtrl;
        IBaseFilter dvdNav;
        public IMediaControl media_control;
        IMediaEventEx media_event_ex;
        public bool bKeepAspectRatio;
        public Color color_key;
        /// <summary>
        /// Position recorded by the previous Pause; the next Pause compares against it to see
        /// whether playback moved.
        /// </summary>
        long lastPos;
        /// <summary>
        /// Set by Stop and by failed loads; Pause does nothing while it is set, and Play or a
        /// successful load clears it.
        /// </summary>
        public bool bStop;
        /// <summary>
        /// Both arrays map a position in _lstAudioIn or _lstVideoIn to the real crossbar input pin
        /// index; GetCrossbarInPin fills them and RouteAPin and RouteVPin read them.
        /// </summary>
        int[] lstAIndex;
        int[] lstVIndex;
        /// <summary>
        /// Set by Load(int) when a tuner is found upstream of the capture filter; Close does not
        /// clear it.
        /// </summary>
        public bool VideoInputIsTv;

        IAMCrossbar xbar;
        IAMTVTuner tvtuner;
        IBaseFilter capture;
        /// <summary>
        /// Video input devices, enumerated once by GetCaptureDevice and shared by every instance;
        /// Load(int) indexes into this array.
        /// </summary>
        static DsDevice[] _devices = null;

        /// <summary>
        /// Static, so each crossbar enumeration overwrites the names seen by every instance.
        /// </summary>
        static List<string> _lstAudioIn = new List<string>();
        static List<string> _lstVideoIn = new List<string>();

        IMediaSeeking media_seeking;
        /// <summary>
        /// startpos and endpos bound the played range in the seek time format; an endpos of 0 means
        /// the whole file, and videolen holds the duration read by the last Load(string).
        /// </summary>
        public long startpos;
        public long endpos;
        public long videolen;
        public bool isMute;
        /// <summary>
        /// loop is how many times the range plays; nloop counts the plays left, reset from loop on
        /// each file load. With loop 3, the first Complete event makes nloop 2 and restarts, the
        /// second makes it 1 and restarts, the third makes it 0 and stops, giving three plays.
        /// </summary>
        public int loop = 1;
        int nloop = 1;
        /// <summary>
        /// Set once a file load finds IMediaSeeking; WndProc restarts loops only when it is set.
        /// </summary>
        bool isVideoFile;

        public enum VideoState
        {
            vsPlay = 0,
            vsPause = 1,
            vsStop = 2,
        }

        /// <summary>
        /// OLE call that shows a modal property sheet for the passed object's pages;
        /// ShowTunerPinDialog uses it.
        /// </summary>
        [DllImport("olepro32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        static extern int OleCreatePropertyFrame(IntPtr hwndOwner, int x, int y, string lpszCaption, int cObjects,
            [In, MarshalAs(UnmanagedType.Interface)] ref object ppUnk,
            int cPages, IntPtr pPageClsID, int lcid, int dwReserved, IntPtr pvReserved);

        public MyMediaBox() { }
        /// <summary>
        /// Lets COM references be released when the control is collected; Close swallows its own
        /// exceptions.
        /// </summary>
        ~MyMediaBox() { Close(); }

        [XmlIgnore]
        public VideoState state
        {
            get
            {
                if (media_control != null)
                {
                    FilterState t;
                    media_control.GetState(2000, out t);
                    if (t == FilterState.Running)
                        return VideoState.vsPlay;
                    else if (t == FilterState.Paused)
                        return VideoState.vsPause;
                    else
                        return VideoState.vsStop;
                }
                return VideoState.vsStop;
            }
        }

        /// <summary>
        /// Pauses, then steps forward when the position has not moved since the last Pause, so
        /// repeated pauses advance frame by frame. With lastPos 500000, the current position 500000
        /// and MainForm.pauseTime 10000, it seeks to 510000 and lastPos becomes 510000. Because
        /// lastPos starts at 0, a first Pause at position 0 also steps. Seek errors are swallowed.
        /// </summary>
        public void Pause()
        {
            if (bStop) return;
            if (media_control != null)
                media_control.Pause();
            try
            {
                if (GetCurrentPos() == lastPos)
                    SetCurrentPos(lastPos + MainForm.pauseTime);
            }
            catch
            {
            }
            lastPos = GetCurrentPos();
        }
        /// <summary>
        /// Clears bStop even when no graph is loaded.
        /// </summary>
        public void Play()
        {
            if (media_control != null)
                media_control.Run();
            bStop = false;
        }
        /// <summary>
        /// 关闭媒体，同时清空流
        /// </summary>
        public void Stop()
        {
            if (media_control != null)
                media_control.Stop();
            bStop = true;
            Close();
        }
        /// <summary>
        /// Releases the capture objects, restores DVD ResetOnStop before stopping the graph,
        /// detaches the event window so no further WM_GRAPHNOTIFY arrives, then releases the DVD,
        /// builder and filter objects, with the graph last. An exception inside leaves the later
        /// fields as they were.
        /// </summary>
        public void Close()
        {
            try
            {
                if (xbar != null)
                {
                    Marshal.ReleaseComObject(xbar); xbar = null;
                }
                if (tvtuner != null)
                {
                    Marshal.ReleaseComObject(tvtuner); tvtuner = null;
                }
                if (capture != null)
                {
                    Marshal.ReleaseComObject(capture); capture = null;
                }
                // LoadDVD turns this option off; it is turned back on before the Stop below.
                if (dvdCtrl != null)
                    dvdCtrl.SetOption(DirectShowLib.Dvd.DvdOptionFlag.ResetOnStop, true);
                if (media_control != null)
                {
                    media_control.Stop(); media_control = null;
                }
                if (media_event_ex != null)
                {
                    media_event_ex.SetNotifyWindow(IntPtr.Zero, WM_GRAPHNOTIFY, IntPtr.Zero); media_event_ex = null;
                }
                dvdCtrl = null;
                if (dvdInfo != null)
                {
                    Marshal.ReleaseComObject(dvdInfo); dvdInfo = null;
                }
                if (dvdNav != null)
                {
                    Marshal.ReleaseComObject(dvdNav); dvdNav = null;
                }
                if (capture_builder != null)
                {
                    Marshal.ReleaseComObject(capture_builder); capture_builder = null;
                }
                if (ffdshow != null)
                {
                    Marshal.ReleaseComObject(ffdshow); ffdshow = null;
                }
                if (vmr9 != null)
                {
                    Marshal.ReleaseComObject(vmr9); vmr9 = null;
                }
                if (vmr_control != null)
                {
                    Marshal.ReleaseComObject(vmr_control); vmr_control = null;
                }

                if (graph_builder != null)
                {
                    Marshal.ReleaseComObject(graph_builder); graph_builder = null;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Enumerates devices only on the first call; later calls return the same array, so devices
        /// attached afterwards are not listed.
        /// </summary>
        public static DsDevice[] GetCaptureDevice()
        {
            if (_devices == null)
            {
                _devices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            }
            return _devices;
        }
        /// <summary>
        /// Keeps the renderer in vmr9 so RenderStream, Draw and the DVD path can reach it.
        /// </summary>
        void AddVMRFilter(IGraphBuilder gb)
        {
            vmr9 = new MyRenderer() as IBaseFilter;
            gb.AddFilter(vmr9, "VMR9"); 
        }

        /// <summary>
        /// Setup shared by both Load overloads: a new graph, the ffdshow filter (a creation failure
        /// is ignored and the graph is built without it), graph events to this control's Handle,
        /// and the renderer.
        /// </summary>
        void _load()
        {
            graph_builder = new FilterGraph() as IFilterGraph2;
            try
            {
                ffdshow = new FFDShowFilter() as IBaseFilter;// 讲视频先转码
                graph_builder.AddFilter(ffdshow, "FFDShow");
            }
            catch (Exception ex)
            {
            }

            // 建立窗口消息响应
            media_event_ex = graph_builder as IMediaEventEx;
            media_event_ex.SetNotifyWindow(Handle, WM_GRAPHNOTIFY, new IntPtr(0));
            AddVMRFilter(graph_builder);
            bStop = false;
        }
        /// <summary>
        /// 查找输入源针脚
        /// </summary>
        /// <param name="pxbar">IAMCrossbar</param>
        /// <returns>0:有Pin，其他:无</returns>
        int FindCrossbarPin(IAMCrossbar pxbar, PhysicalConnectorType PhyType, PinDirection pindir, out int pinindex)
        {
            bool Input = pindir == PinDirection.Input;
            int count = 0;
            int count1 = 0;
            int err = pxbar.get_PinCounts(out count, out count1);
            if (err != 0)
            {
                pinindex = -1;
                return err;
            }

            int iCount = Input ? count1 : count;
            for (int pin = 0; pin < iCount; pin++)
            {
                int pinRelated = 0;
                PhysicalConnectorType pyPhysicalType;
                err = pxbar.get_CrossbarPinInfo(Input, pin, out pinRelated, out pyPhysicalType);
                if (err == 0)
                    if (pyPhysicalType == PhyType)
                    {
                        pinindex = pin;
                        return 0;
                    }
            }
            pinindex = -1;
            return -1;
        }
        /// <summary>
        /// RouteVPin compares list entries with "Video Tuner", so that string must stay in step
        /// with this table.
        /// </summary>
        string GetPhysicalPinName(PhysicalConnectorType lType)
        {
            switch (lType)
            {
                case PhysicalConnectorType.Video_1394:
                    return "Video 1394";
                case PhysicalConnectorType.Video_AUX:
                    return "Video AUX";
                case PhysicalConnectorType.Video_Black:
                    return "Video Black";
                case PhysicalConnectorType.Video_Composite:
                    return "Video Composite";
                case PhysicalConnectorType.Video_ParallelDigital:
                    return "Video Parallel Digital";
                case PhysicalConnectorType.Video_RGB:
                    return "Video RGB";
                case PhysicalConnectorType.Video_SCART:
                    return "Video SCART";
                case PhysicalConnectorType.Video_SCSI:
                    return "Video SCSI";
                case PhysicalConnectorType.Video_SerialDigital:
                    return "Video Serial Digital";
                case PhysicalConnectorType.Video_SVideo:
                    return "Video S-Video";
                case PhysicalConnectorType.Video_Tuner:
                    return "Video Tuner";
                case PhysicalConnectorType.Video_USB:
                    return "Video USB";
                case PhysicalConnectorType.Video_VideoDecoder:
                    return "Video Decoder";
                case PhysicalConnectorType.Video_VideoEncoder:
                    return "Video Encoder";
                case PhysicalConnectorType.Video_YRYBY:
                    return "Video YRYBY";
                case PhysicalConnectorType.Audio_1394:
                    return "Audio 1394";
                case PhysicalConnectorType.Audio_AESDigital:
                    return "Audio AES/EBU Digital";
                case PhysicalConnectorType.Audio_AudioDecoder:
                    return "Audio Decoder";
                case PhysicalConnectorType.Audio_AUX:
                    return "Audio AUX";
                case PhysicalConnectorType.Audio_Line:
                    return "Audio Line";
                case PhysicalConnectorType.Audio_Mic:
                    return "Audio Microphone";
                case PhysicalConnectorType.Audio_SCSI:
                    return "Audio SCSI";
                case PhysicalConnectorType.Audio_SPDIFDigital:
                    return "Audio S/PDIF";
                case PhysicalConnectorType.Audio_Tuner:
                    return "Audio Tuner";
                case PhysicalConnectorType.Audio_USB:
                    return "Audio USB";
                default:
                    return "Unknown Type";
            }
        }

        /// <summary>
        /// 获取输入源
        /// </summary>
        /// <param name="pxbar"></param>
        /// <returns></returns>
        int GetCrossbarInPin(IAMCrossbar pxbar)
        {
            if (pxbar == null)
                return -1;
            _lstVideoIn.Clear();
            _lstAudioIn.Clear();
            int OutputPinCount;
            int InputPinCount;
            int err = pxbar.get_PinCounts(out OutputPinCount, out InputPinCount);
            if (err != 0)
                return err;
            lstAIndex = new int[InputPinCount];
            lstVIndex = new int[InputPinCount];

            PhysicalConnectorType ePyType;
            int iPinRelated = 0;

            for (int pin = 0; pin < InputPinCount; pin++)
            {
                err = pxbar.get_CrossbarPinInfo(true, pin, out iPinRelated, out ePyType);
                // Returns with the lists filled only up to the failing pin.
                if (err != 0)
                    return -1;
                if ((int)ePyType < (int)PhysicalConnectorType.Audio_Tuner)
                {
                    _lstVideoIn.Add(GetPhysicalPinName(ePyType));
                    lstVIndex[_lstVideoIn.Count - 1] = pin;
                }
                else
                {
                    _lstAudioIn.Add(GetPhysicalPinName(ePyType));
                    lstAIndex[_lstAudioIn.Count - 1] = pin;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the live static list, so callers see later refills.
        /// </summary>
        public static List<string> GetVideoInSrcList(bool videolst)
        {
            if (videolst) return _lstVideoIn;
            return _lstAudioIn;
        }

        /// <summary>
        /// Builds a capture graph for device index: the device's moniker becomes the source filter,
        /// and a crossbar and TV tuner are looked up upstream of it. The tuner goes to channel 0,
        /// the crossbar is routed, and preview video is rendered into vmr9 before the graph runs.
        /// The return value comes from the last crossbar or FindInterface call; RenderStream
        /// results do not change it.
        /// </summary>
        public int Load(int index)
        {
            if (_devices == null || index >= _devices.Length)
                return -1;
            _load();

            capture_builder = new CaptureGraphBuilder2() as ICaptureGraphBuilder2;
            capture_builder.SetFiltergraph(graph_builder as IGraphBuilder);

            object dummy = null;

            int hr = 0;

            hr = graph_builder.AddSourceFilterForMoniker(_devices[index].Mon, null, _devices[index].Name, out capture);

            if (hr < 0 || capture == null)
                return hr;

            // The same out object is used for both lookups; each result is cast only when its
            // lookup succeeds.
            hr = capture_builder.FindInterface(FindDirection.UpstreamOnly,
                Guid.Empty, capture,
                typeof(IAMCrossbar).GUID, out dummy);
            if (hr >= 0)
                xbar = (IAMCrossbar)dummy;

            hr = capture_builder.FindInterface(FindDirection.UpstreamOnly,
                           Guid.Empty, capture,
                           typeof(IAMTVTuner).GUID, out dummy);
            if (hr >= 0)
                tvtuner = (IAMTVTuner)dummy;
            if (tvtuner != null)
                VideoInputIsTv = true;

            if (tvtuner != null)
            {
                unchecked
                {
                    tvtuner.put_Channel(0, AMTunerSubChannel.Default, AMTunerSubChannel.Default);
                }
            }

            if (xbar != null)
            {
                GetCrossbarInPin(xbar);
                int iVIn, iOut;
                int iAIn = -1, hrA;

                // An hr of 0 means the tuner video input exists.
                hr = FindCrossbarPin(xbar, PhysicalConnectorType.Video_Tuner, PinDirection.Input, out iVIn);
                // With a tuner present, tuner audio is routed to the audio decoder as well as
                // tuner video to the video decoder (the video whether or not the audio routes);
                // otherwise composite video is used and audio routing is left alone.
                if (hr == 0)//视频输入连接TUNER
                {
                    //音频输出连接Decordder
                    hrA = FindCrossbarPin(xbar, PhysicalConnectorType.Audio_AudioDecoder, PinDirection.Output, out iOut);
                    if (hrA == 0)//音频输入连接Tuner
                        hrA = FindCrossbarPin(xbar, PhysicalConnectorType.Audio_Tuner, PinDirection.Input, out iAIn);
                    if (hrA == 0)
                        hrA = xbar.Route(iOut, iAIn);
                }
                else//直接用复合输入
                {
                    hr = FindCrossbarPin(xbar, PhysicalConnectorType.Video_Composite, PinDirection.Input, out iVIn);
                }
                // An hr of 0 here means a tuner or composite input was found; it is routed to the
                // video decoder output, with Route taking the output index first.
                if (hr == 0)
                {
                    hr = FindCrossbarPin(xbar, PhysicalConnectorType.Video_VideoDecoder, PinDirection.Output, out iOut);//视频输出连接Decordder
                    if (hr == 0)
                        hr = xbar.Route(iOut, iVIn);
                }
            }

            capture_builder.RenderStream(PinCategory.Preview, MediaType.Video, capture, null, vmr9);
            // A null sink lets the capture builder pick the default renderer for preview audio.
            capture_builder.RenderStream(PinCategory.Preview, MediaType.Audio, capture, null, null);

            media_control = graph_builder as IMediaControl;
            media_control.Run();
            return hr;
        }

        /// <summary>
        /// iIn indexes _lstVideoIn and is translated through lstVIndex to the crossbar pin; with
        /// lstVIndex [0,1], iIn 1 routes input pin 1. When the chosen input is the tuner, tuner
        /// audio is routed as well, reusing OutVin for the audio output index. Returns 0 or the
        /// first failing code.
        /// </summary>
        public int RouteVPin(int iIn)
        {
            if (xbar == null || iIn < 0)
                return -1;
            int OutVin;
            int OutAin = -1;
            int err;
            err = FindCrossbarPin(xbar, PhysicalConnectorType.Video_VideoDecoder, PinDirection.Output, out OutVin);//视频输出连接Decordder
            if (err != 0)
                return err;
            err = xbar.Route(OutVin, lstVIndex[iIn]);//转接视频由iIn的值决定
            if (err == 0 && _lstVideoIn[iIn] == "Video Tuner")
            {
                err = FindCrossbarPin(xbar, PhysicalConnectorType.Audio_AudioDecoder, PinDirection.Output, out OutVin);//音频输出连接Decordder
                if (err == 0)
                    err = FindCrossbarPin(xbar, PhysicalConnectorType.Audio_Tuner, PinDirection.Input, out OutAin);
                if (err == 0)
                    err = xbar.Route(OutVin, OutAin);//转接音频由iIn的值决定

            }
            return err;
        }
        /// <summary>
        /// iIn indexes _lstAudioIn and goes through lstAIndex to the crossbar pin that feeds the
        /// audio decoder output.
        /// </summary>
        public int RouteAPin(int iIn)
        {
            if (xbar == null || iIn < 0)
                return -1;
            int OutAin;
            int err;
            err = FindCrossbarPin(xbar, PhysicalConnectorType.Audio_AudioDecoder, PinDirection.Output, out OutAin);//音频输出连接Decordder
            if (err != 0)
                return err;
            err = xbar.Route(OutAin, lstAIndex[iIn]);
            return err;
        }

        /// <summary>
        /// Finds the tuner interface on the capture pin, trying interleaved media and then video,
        /// and shows its property pages modally, owned by hwnd at (30,30). Returns true once the
        /// frame has been shown, whatever its result. The finally block frees the page CLSID array
        /// that GetPages allocates and releases the found object.
        /// </summary>
        public bool ShowTunerPinDialog(IntPtr hwnd)
        {
            if (capture_builder == null || capture == null)
                return false;

            int hr = 0;
            object capObj = null;
            ISpecifyPropertyPages pProp = null;
            DsCAUUID cauuid;
            cauuid = new DsCAUUID();
            try
            {
                Guid cat = PinCategory.Capture;
                Guid med = MediaType.Interleaved;
                Guid iid = typeof(IAMTVTuner).GUID;
                hr = capture_builder.FindInterface(cat, med, capture, iid, out capObj);
                if (hr != 0)
                {
                    med = MediaType.Video;
                    hr = capture_builder.FindInterface(cat, med, capture, iid, out capObj);
                    if (hr != 0)
                        return false;
                }

                pProp = capObj as ISpecifyPropertyPages;
                if (pProp == null)
                    return false;
                //Get the ISpecifyPropertyPages for the filter
                hr = pProp.GetPages(out cauuid);
                hr = OleCreatePropertyFrame(hwnd, 30, 30, null, 1,
                        ref capObj, cauuid.cElems, cauuid.pElems, 0, 0, IntPtr.Zero
                        );
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (cauuid.pElems != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(cauuid.pElems);
                }
                pProp = null;
                if (capObj != null)
                    Marshal.ReleaseComObject(capObj);
                capObj = null;
            }
        }
        /// <summary>
        /// Without a tuner, both bounds are 0 and the result is -1; otherwise it returns the
        /// tuner's HRESULT.
        /// </summary>
        public int GetMaxMinChannel(out int imin, out int imax)
        {
            if (tvtuner != null)
            {
                int hr = tvtuner.ChannelMinMax(out imin, out imax);
                return hr;
            }
            imin = 0;
            imax = 0;
            return -1;
        }
        public int SetChannel(int iChannel)
        {
            if (tvtuner != null)
            {
                unchecked
                {
                    int hr = tvtuner.put_Channel(iChannel, AMTunerSubChannel.Default, AMTunerSubChannel.Default);
                    return hr;
                }
            }
            return -1;
        }
        /// <summary>
        /// Builds the DVD graph by hand: the navigator's MPEG-2 video pin goes through ffdshow into
        /// the renderer, and its audio pin is rendered with the default chain. Events are
        /// registered only after the renderer has been rebuilt, just before the final Run.
        /// </summary>
        public void LoadDVD()
        {
            try
            {
                graph_builder = new FilterGraph() as IFilterGraph2;
                try
                {
                    ffdshow = new FFDShowFilter() as IBaseFilter;// 讲视频先转码
                    graph_builder.AddFilter(ffdshow, "FFDShow");
                }
                catch (Exception ex)
                {
                }

                dvdNav = (IBaseFilter)new DVDNavigator();
                dvdCtrl = dvdNav as DirectShowLib.Dvd.IDvdControl2;
                dvdInfo = dvdNav as DirectShowLib.Dvd.IDvdInfo2;

                // Stops the navigator from resetting when the graph stops, which the stop and
                // reconnect below depend on; Close sets it back.
                dvdCtrl.SetOption(DirectShowLib.Dvd.DvdOptionFlag.ResetOnStop, false);

                int hr = graph_builder.AddFilter(dvdNav, "DVD Navigator");
                DsError.ThrowExceptionForHR(hr);

                IPin vid = null, aud = null;
                int i = 0;
                IPin pinTest;
                // Walks the navigator's output pins by index until none is left; for each, the
                // first media type that is MPEG-2 video or AC-3/MPEG-2 audio classifies the pin.
                while ((pinTest = DsFindPin.ByDirection(dvdNav, PinDirection.Output, i)) != null)
                {
                    AMMediaType[] mediaTypes = new AMMediaType[1];
                    IntPtr f = IntPtr.Zero;
                    IEnumMediaTypes emt;
                    pinTest.EnumMediaTypes(out emt);
                    AMMediaType mt;
                    while (emt.Next(1, mediaTypes, f) == 0)
                    {
                        mt = mediaTypes[0];
                        if (mt.subType == MediaSubType.Mpeg2Video)
                        {
                            vid = pinTest;
                            break;
                        }
                        if (mt.subType == MediaSubType.DolbyAC3 || mt.subType == MediaSubType.Mpeg2Audio)
                        {
                            aud = pinTest;
                            break;
                        }
                    }
                    emt.Reset();
                    Marshal.ReleaseComObject(emt);
                    i++;
                }
                if (aud != null)
                {
                    graph_builder.Render(aud);
                }
                // The video pin goes into the first free ffdshow input, and ffdshow's pin named
                // "Out" feeds the renderer.
                IPin ptemp = DsFindPin.ByConnectionStatus(ffdshow, PinConnectedStatus.Unconnected, 0);
                //获取一个没有连接到FFDShow上的空闲引脚,如果vid中的引脚没有和FFDShow连接,把他们连接起来
                hr = graph_builder.Connect(vid, ptemp);
                IPin pIffdout = DsFindPin.ByName(ffdshow, "Out");
                //把HFShow的输出加到VMR9显示中
                vmr9 = new MyRenderer() as IBaseFilter;
                hr = graph_builder.AddFilter(vmr9, "VMR9");
                ptemp = DsFindPin.ByConnectionStatus(vmr9, PinConnectedStatus.Unconnected, 0);
                hr = graph_builder.Connect(pIffdout, ptemp);

                //开始运行
                media_control = graph_builder as IMediaControl;
                media_control.Run();
                //把流停到0,把VMR9重置一下,再运行.为了调整当DVD菜单出来时,VDM控件的大小,要不当缩放控件时,菜单图片会出现变形
                System.Threading.Thread.Sleep(100);
                media_control.Stop();
                hr = graph_builder.RemoveFilter(vmr9);
                hr = graph_builder.AddFilter(vmr9, "VMR9");
                ptemp = DsFindPin.ByConnectionStatus(vmr9, PinConnectedStatus.Unconnected, 0);
                hr = graph_builder.Connect(pIffdout, ptemp);
                //建立窗口消息响应
                media_event_ex = graph_builder as IMediaEventEx;
                media_event_ex.SetNotifyWindow(Handle, WM_GRAPHNOTIFY, new IntPtr(0));
                media_control.Run();
                bStop = false;
            }
            catch (Exception ex)
            {
                // The caller sees bStop set, as after Load(string); the half-built graph is released.
                Close();
                bStop = true;
            }
        }

        /// <summary>
        /// Renders the file, applies mute, then sets up seeking. With startpos 0 and endpos 0, the
        /// range becomes 0 to videolen. With startpos 100 and endpos 50, startpos &gt;= endpos, so
        /// the whole file is used. With startpos 100 and endpos 500, playback is limited to
        /// 100–500. Failure leaves bStop set without closing the graph.
        /// </summary>
        public void Load(string FileName)
        {
            try
            {
                _load();

                media_control = graph_builder as IMediaControl;
                int hr = media_control.RenderFile(FileName);

                // Besides 0, the four listed codes count as a successful render; anything else
                // goes to the catch.
                if (hr != 0x40258 && hr != 0x40257 && hr != 0x4022D && hr != 0x40242 && hr != 0)
                    throw new Exception();

                if (isMute)
                {
                    IBasicAudio ba = graph_builder as IBasicAudio;
                    if (ba != null)
                        ba.put_Volume(-10000);
                }
                media_seeking = graph_builder as IMediaSeeking;
                if (media_seeking != null)
                {
                    isVideoFile = true;
                    // 清零循环,否则设置播放位置出问题
                    nloop = loop;
                    // The last file's whole length (startpos 0, endpos = its videolen) is no set
                    // range: this file's whole length is taken below.
                    if (startpos == 0 && endpos == videolen)
                        endpos = 0;
                    AMSeekingSeekingCapabilities pCapabilities;
                    media_seeking.GetCapabilities(out pCapabilities);
                    int hrMediaTime = media_seeking.IsFormatSupported(TimeFormat.MediaTime);
                    if ((pCapabilities & AMSeekingSeekingCapabilities.CanGetDuration) == AMSeekingSeekingCapabilities.CanGetDuration)
                    {
                        // Switches to media time only when it is not already in use and the graph
                        // supports it. Without CanGetDuration, videolen keeps its previous value.
                        if (media_seeking.IsUsingTimeFormat(TimeFormat.MediaTime) != 0 && hrMediaTime == 0)
                        {
                            media_seeking.SetTimeFormat(TimeFormat.MediaTime);
                        }
                        media_seeking.GetDuration(out videolen);
                    }
                    if (endpos == 0 || startpos >= endpos)
                    {
                        startpos = 0;
                        endpos = videolen;
                    }
                    else media_seeking.SetPositions(startpos, AMSeekingSeekingFlags.AbsolutePositioning,
                        endpos, AMSeekingSeekingFlags.AbsolutePositioning);
                }
                isLoop = false;
            }
            catch
            {
                bStop = true;
            }
        }
        /// <summary>
        /// Acts only on a change; -10000 is the bottom of IBasicAudio's range, which silences the
        /// graph, and 0 is full volume. With no graph, isMute is still recorded, and the next
        /// Load(string) applies it.
        /// </summary>
        public void SetMute(bool bMute)
        {
            if (isMute != bMute)
            {
                isMute = bMute;
                IBasicAudio ba = graph_builder as IBasicAudio;
                if (ba != null)
                {
                    if (isMute)
                        ba.put_Volume(-10000);
                    else
                        ba.put_Volume(0);
                }
            }
        }
        /// <summary>
        /// Pauses first and moves only the current position, leaving the stop position alone; the
        /// graph stays paused afterwards.
        /// </summary>
        public void SetCurrentPos(long cpos)
        {
            if (media_control != null)
            {
                media_control.Pause();
                if (media_seeking != null)
                    media_seeking.SetPositions(cpos, AMSeekingSeekingFlags.AbsolutePositioning, null, AMSeekingSeekingFlags.NoPositioning);
            }
        }
        /// <summary>
        /// Returns 0 with no graph or seeking interface, or when the graph is not running or paused
        /// within 500 ms.
        /// </summary>
        public long GetCurrentPos()
        {
            long curpos = 0;
            if (media_control != null && media_seeking != null)
            {
                FilterState fs;
                media_control.GetState(500, out fs);
                if (fs == FilterState.Running || fs == FilterState.Paused)
                {
                    media_seeking.GetCurrentPosition(out curpos);
                    return curpos;
                }
                else
                    return 0;
            }
            return 0;
        }

        public void Draw(IntPtr hDC) //需要由Container控件来调用
        {
            if (Visible)
            {
                // Draws only when the renderer exposes IDrawVideo; Left and Top are parent
                // coordinates, so hDC is the container's surface.
                IDrawVideo d3d = vmr9 as IDrawVideo;
                if (d3d != null)
                    d3d.Draw(hDC, Left, Top, Width, Height);
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (m.Msg == 0x000F && vmr_control != null)
            {
                IntPtr hdc = GdiApi.GetDC(Handle);
                vmr_control.RepaintVideo(Handle, hdc);
            }

            EventCode evCode;
            if (m.Msg == WM_GRAPHNOTIFY)
            {
                if (media_event_ex == null) return;
                // Reads events with a zero timeout; an event code of 0 ends the loop, and handled
                // end or restart events leave earlier.
                do
                {
                    IntPtr param1, param2;
                    media_event_ex.GetEvent(out evCode, out param1, out param2, 0);
                    // No event handled below reads its parameters as memory, so they are freed at once.
                    media_event_ex.FreeEventParams(evCode, param1, param2);
                    //播放完毕
                    if (evCode == EventCode.Complete || evCode == EventCode.DvdDiscEjected || evCode == EventCode.DvdError)
                    {
                        // Completion, DVD eject and DVD error each seek back to the range and run
                        // again while plays remain. Otherwise Stop closes the graph, so the loop
                        // must break because media_event_ex is now null.
                        if (isVideoFile && media_seeking != null)
                            if (--nloop > 0)
                            {
                                media_seeking.SetPositions(startpos, AMSeekingSeekingFlags.AbsolutePositioning,
                                    endpos, AMSeekingSeekingFlags.AbsolutePositioning);
                                media_control.Run();
                                return;
                            }

                        Stop();
                        isLoop = true;
                        break;
                    }
                    // A segment end restarts the graph and marks isLoop.
                    if (evCode == EventCode.EndOfSegment)
                    {
                        media_control.Run();
                        isLoop = true;
                        break;
                    }
                    // param2 is read as a value, not memory: 0 selects and activates button 1, and
                    // 1 activates the current button. The next event is then read.
                    if (evCode == EventCode.DvdButtonChange)
                    {
                        if (param2 == (IntPtr)0)
                            dvdCtrl.SelectAndActivateButton(1);
                        else if (param2 == (IntPtr)1)
                            dvdCtrl.ActivateButton();
                        continue;
                    }

                    // Only for file playback (no capture device and no DVD): any other event stops
                    // playback once the position reaches endpos.
                    if (capture == null && dvdCtrl == null && GetCurrentPos() >= endpos)
                    {
                        Stop();
                        isLoop = true;
                        break;
                    }
                } while (evCode != 0);
            }
        }
        /// <summary>
        /// Empty; this control draws through Draw instead.
        /// </summary>
        public void DrawToDC(GDIDC dc)
        {
        }

        public bool NextPage()
        {
            return true;
        }
    }

}
