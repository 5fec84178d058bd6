// A plain stand-in for the DirectShowLib interop library (DirectShow) on machines without DirectShow:
// the interfaces, enums and helpers that MyMediaBox calls, as C# types over the small managed engine in
// stubs/DirectShowGraph.cs. GUID values are the Windows SDK's.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public enum FilterState { Stopped = 0, Paused = 1, Running = 2 }
    public enum PinDirection { Input = 0, Output = 1 }
    public enum PinConnectedStatus { Unconnected = 0, Connected = 1 }
    public enum AMTunerSubChannel { NoTune = -2, Default = -1 }

    public enum PhysicalConnectorType
    {
        Video_Tuner = 1, Video_Composite, Video_SVideo, Video_RGB, Video_YRYBY, Video_SerialDigital,
        Video_ParallelDigital, Video_SCSI, Video_AUX, Video_1394, Video_USB, Video_VideoDecoder,
        Video_VideoEncoder, Video_SCART, Video_Black,
        Audio_Tuner = 0x1000, Audio_Line, Audio_Mic, Audio_AESDigital, Audio_SPDIFDigital, Audio_SCSI,
        Audio_AUX, Audio_1394, Audio_USB, Audio_AudioDecoder
    }

    public enum EventCode
    {
        Complete = 0x01,
        EndOfSegment = 0x1C,
        DvdButtonChange = 0x107,
        DvdError = 0x10C,
        DvdDiscEjected = 0x118,
    }

    [Flags]
    public enum AMSeekingSeekingCapabilities
    {
        None = 0, CanSeekAbsolute = 0x1, CanSeekForwards = 0x2, CanSeekBackwards = 0x4,
        CanGetCurrentPos = 0x8, CanGetStopPos = 0x10, CanGetDuration = 0x20,
    }

    [Flags]
    public enum AMSeekingSeekingFlags { NoPositioning = 0, AbsolutePositioning = 1 }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }
    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
        public static readonly Guid Audio = new Guid("73647561-0000-0010-8000-00AA00389B71");
        public static readonly Guid Interleaved = new Guid("73766169-0000-0010-8000-00AA00389B71");
    }
    public static class MediaSubType
    {
        public static readonly Guid Mpeg2Video = new Guid("e06d8026-db46-11cf-b4d1-00805f6cbbea");
        public static readonly Guid Mpeg2Audio = new Guid("e06d802b-db46-11cf-b4d1-00805f6cbbea");
        public static readonly Guid DolbyAC3 = new Guid("e06d802c-db46-11cf-b4d1-00805f6cbbea");
    }
    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
        public static readonly Guid Preview = new Guid("fb6c4282-0353-11d1-905f-0000c0cc16ba");
    }
    public static class FindDirection
    {
        public static readonly Guid UpstreamOnly = new Guid("ac798be0-98e3-11d1-b3f1-00aa003761c5");
    }
    public static class TimeFormat
    {
        public static readonly Guid MediaTime = new Guid("7b785574-8c82-11cf-bc0c-00aa00ac74f6");
    }

    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
    }

    /// <summary>A 64-bit position that may be left out (null), as IMediaSeeking.SetPositions takes it.</summary>
    public class DsLong
    {
        long value;
        public DsLong(long v) { value = v; }
        public long ToInt64() { return value; }
        public static implicit operator DsLong(long v) { return new DsLong(v); }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DsCAUUID
    {
        public int cElems;
        public IntPtr pElems;
    }

    public static class DsError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            // Every negative HRESULT becomes a COMException with one fixed message in this stub;
            // DirectShowLib uses the DirectShow error text for the message and otherwise calls
            // Marshal.ThrowExceptionForHR, which can throw other exception types.
            if (hr < 0)
                throw new COMException("DirectShow call failed", hr);
        }
    }

    public interface IBaseFilter
    {
        int JoinFilterGraph(IFilterGraph pGraph, string pName);
    }
    public interface IPin
    {
        int EnumMediaTypes(out IEnumMediaTypes ppEnum);
    }
    public interface IEnumMediaTypes
    {
        int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched);
        int Reset();
    }
    public interface IFilterGraph
    {
        int AddFilter(IBaseFilter pFilter, string pName);
        int RemoveFilter(IBaseFilter pFilter);
        int Connect(IPin ppinOut, IPin ppinIn);
    }
    public interface IGraphBuilder : IFilterGraph
    {
        int Render(IPin ppinOut);
    }
    public interface IFilterGraph2 : IGraphBuilder
    {
        int AddSourceFilterForMoniker(IMoniker pMoniker, object pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter);
    }
    public interface ICaptureGraphBuilder2
    {
        int SetFiltergraph(IGraphBuilder pfg);
        int FindInterface(Guid pCategory, Guid pType, IBaseFilter pbf, Guid riid, out object ppint);
        int RenderStream(Guid PinCategory, Guid MediaType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer);
    }
    public interface IMediaControl
    {
        int Run();
        int Pause();
        int Stop();
        int GetState(int msTimeout, out FilterState pfs);
        int RenderFile(string strFilename);
    }
    public interface IMediaEventEx
    {
        int GetEvent(out EventCode lEventCode, out IntPtr lParam1, out IntPtr lParam2, int msTimeout);
        int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData);
        int FreeEventParams(EventCode lEvCode, IntPtr lParam1, IntPtr lParam2);
    }
    public interface IMediaSeeking
    {
        int GetCapabilities(out AMSeekingSeekingCapabilities pCapabilities);
        int IsFormatSupported(Guid pFormat);
        int IsUsingTimeFormat(Guid pFormat);
        int SetTimeFormat(Guid pFormat);
        int GetDuration(out long pDuration);
        int GetCurrentPosition(out long pCurrent);
        int SetPositions(DsLong pCurrent, AMSeekingSeekingFlags dwCurrentFlags, DsLong pStop, AMSeekingSeekingFlags dwStopFlags);
    }
    public interface IBasicAudio
    {
        int put_Volume(int lVolume);
        int get_Volume(out int plVolume);
    }
    public interface IVMRWindowlessControl
    {
        int RepaintVideo(IntPtr hwnd, IntPtr hdc);
    }
    [Guid("C6E13380-30AC-11d0-A18C-00A0C9118956")]
    public interface IAMCrossbar
    {
        int get_PinCounts(out int OutputPinCount, out int InputPinCount);
        int Route(int OutputPinIndex, int InputPinIndex);
        int get_IsRoutedTo(int OutputPinIndex, out int InputPinIndex);
        int get_CrossbarPinInfo(bool IsInputPin, int PinIndex, out int PinIndexRelated, out PhysicalConnectorType PhysicalType);
    }
    /// <summary>Names a device; the graph binds it to the device's filter by its display name.</summary>
    public interface IMoniker
    {
        int GetDisplayName(object pbc, IMoniker pmkToLeft, out string ppszDisplayName);
    }
    [Guid("211A8766-03AC-11d1-8D13-00AA00BD8339")]
    public interface IAMTVTuner
    {
        int ChannelMinMax(out int lChannelMin, out int lChannelMax);
        int put_Channel(int lChannel, AMTunerSubChannel lVideoSubChannel, AMTunerSubChannel lAudioSubChannel);
    }
    public interface ISpecifyPropertyPages
    {
        int GetPages(out DsCAUUID pPages);
    }

    /// <summary>A device of a filter category, with the moniker that creates its filter.</summary>
    public class DsDevice
    {
        public IMoniker Mon { get; private set; }
        public string Name { get; private set; }

        DsDevice(IMoniker mon, string name) { Mon = mon; Name = name; }

        public static DsDevice[] GetDevicesOfCat(Guid FilterCategory)
        {
            List<DsDevice> list = new List<DsDevice>();
            // Only the video input category yields a device, and just one, named by
            // CaptureDevice.DeviceName; every other category gives an empty array, whereas
            // DirectShowLib lists the devices registered on the system for the given category.
            if (FilterCategory == DirectShowLib.FilterCategory.VideoInputDevice)
                list.Add(new DsDevice(new DeviceMoniker(CaptureDevice.DeviceName), CaptureDevice.DeviceName));
            return list.ToArray();
        }
    }

    public static class DsFindPin
    {
        public static IPin ByDirection(IBaseFilter vSource, PinDirection vDir, int iIndex)
        {
            return Find(vSource, p => p.Direction == vDir, iIndex);
        }
        public static IPin ByConnectionStatus(IBaseFilter vSource, PinConnectedStatus vStat, int iIndex)
        {
            return Find(vSource, p => (p.ConnectedTo != null) == (vStat == PinConnectedStatus.Connected), iIndex);
        }
        public static IPin ByName(IBaseFilter vSource, string vPinName)
        {
            return Find(vSource, p => p.Name == vPinName, 0);
        }
        static IPin Find(IBaseFilter filter, Predicate<DsPin> match, int index)
        {
            // Only filters of this stub's own DsFilter type are searched, and any other
            // IBaseFilter gives null, whereas DirectShowLib walks the pins of any filter through
            // EnumPins.
            DsFilter f = filter as DsFilter;
            if (f == null)
                return null;
            foreach (DsPin p in f.Pins)
                if (match(p) && index-- == 0)
                    return p;
            return null;
        }
    }
}

namespace DirectShowLib.Dvd
{
    public enum DvdOptionFlag { ResetOnStop = 1 }

    public interface IDvdControl2
    {
        int SetOption(DvdOptionFlag flag, bool fState);
        int SelectAndActivateButton(int ulButton);
        int ActivateButton();
    }
    public interface IDvdInfo2
    {
    }
}
