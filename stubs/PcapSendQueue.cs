// Adapter: the old SharpPcap name PcapSendQueue, which the code uses, over the served
// SharpPcap 6.3.1 SharpPcap.LibPcap.SendQueue (whose Transmit sends it; Dispose is inherited).
using SharpPcap.LibPcap;

namespace SharpPcap
{
    public class PcapSendQueue : SendQueue
    {
        /// <summary>size: bytes of the queue, the pcap headers included.</summary>
        public PcapSendQueue(int size) : base(size)
        {
        }

        /// <summary>
        /// Queues the first len bytes of buf, stamped sec seconds and usec microseconds. False when
        /// the queue is full.
        /// </summary>
        public bool Add(byte[] buf, int len, int sec, int usec)
        {
            return Add(new PcapHeader((uint)sec, (uint)usec, (uint)len, (uint)len), buf);
        }

        /// <summary>Queues the whole of buf.</summary>
        public bool Add(byte[] buf, int sec, int usec)
        {
            return Add(buf, buf.Length, sec, usec);
        }
    }
}
