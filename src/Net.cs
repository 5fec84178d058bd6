using System;
using System.Net.NetworkInformation;
using SharpPcap;
using SharpPcap.LibPcap;

namespace CallaFen
{
    /// <summary>
    /// The link to the LED controller card: raw Ethernet frames on the pcap device that the
    /// settings name. GDIDC writes each frame into buf (the Ethernet header, bytes 0-13, is filled
    /// here once) and queues its first nDataLen bytes; send transmits such a queue.
    /// </summary>
    public class Net
    {
        /// <summary>
        /// EtherType of the frames: 0x88B5, the IEEE 802 local experimental EtherType 1.
        /// </summary>
        public const ushort EtherType = 0x88B5;

        /// <summary>
        /// Largest frame GDIDC writes: a 24-byte header and 480 pixels of 3 bytes. The 16x16 tile
        /// form (21 + 1024 bytes) and the padded frames (600 bytes) fit too.
        /// </summary>
        public const int BufSize = 24 + 480 * 3;

        /// <summary>True once the device is open.</summary>
        public bool Active;
        /// <summary>Raised by GDIDC while a queue is being transmitted.</summary>
        public volatile bool sending;
        public byte[] buf = new byte[BufSize];
        public int nDataLen;

        public byte txBright;
        public bool LockDisplay;
        public bool ClrDisplay;
        public bool LedRot;
        public int HubWidth;
        public int HubHeight;

        private LibPcapLiveDevice device;

        public Net(LspConfig cfg)
        {
            txBright = cfg.TxBright;
            LockDisplay = cfg.LockDisplay;
            ClrDisplay = cfg.ClrDisplay;
            LedRot = cfg.LedRot;
            HubWidth = cfg.HubWidth;
            HubHeight = cfg.HubHeight;

            // Destination: broadcast.
            for (int i = 0; i < 6; i++)
                buf[i] = 0xFF;
            buf[12] = (byte)(EtherType >> 8);
            buf[13] = (byte)(EtherType & 0xFF);

            foreach (LibPcapLiveDevice dev in LibPcapLiveDeviceList.Instance)
            {
                if (dev.Name == cfg.NetDevice)
                {
                    device = dev;
                    break;
                }
            }
            if (device == null)
                return;
            try
            {
                device.Open();
            }
            catch (PcapException)
            {
                // Left inactive: nothing is sent.
                return;
            }
            // Source: the device's own address (lo has none: zeros stay).
            PhysicalAddress mac = device.MacAddress;
            if (mac != null)
                Array.Copy(mac.GetAddressBytes(), 0, buf, 6, 6);
            Active = true;
        }

        /// <summary>
        /// Transmits the queue's frames in order, each at the time its stamp gives counted from the
        /// first one. Called on a thread-pool thread while sending is raised.
        /// </summary>
        public void send(PcapSendQueue queue)
        {
            queue.Transmit(device, SendQueueTransmitModes.Synchronized);
        }
    }
}
