using System;
using System.Net.Sockets;
using System.Threading;

namespace proc_func_const
{
    /// <summary>
    /// Asks the time server its caller names (Host; SNTP, UDP port 123) for the time on a worker thread and
    /// raises TimeReceived with the answer. No server named, or no answer within Timeout ms: nothing is raised.
    /// </summary>
    public class NtpClient
    {
        public class TimeReceivedEventArgs : EventArgs
        {
            public DateTime CurrentTime { get; set; }
        }

        public event EventHandler<TimeReceivedEventArgs> TimeReceived;
        public string Host;
        public int Timeout = 3000;

        public NtpClient(string host = null)
        {
            Host = host;
        }

        public void RequestTime()
        {
            if (string.IsNullOrEmpty(Host)) return;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    var data = new byte[48];
                    data[0] = 0x1B; // LI 0, version 3, mode 3 (client)
                    using (var udp = new UdpClient())
                    {
                        udp.Client.ReceiveTimeout = Timeout;
                        udp.Connect(Host, 123);
                        udp.Send(data, data.Length);
                        var ep = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
                        data = udp.Receive(ref ep);
                    }
                    TimeReceived?.Invoke(this, new TimeReceivedEventArgs { CurrentTime = FromNtp(data) });
                }
                catch (Exception) { }
            });
        }

        /// <summary>The transmit timestamp of an SNTP answer (bytes 40-47, seconds since 1900, big-endian) as local time.</summary>
        public static DateTime FromNtp(byte[] data)
        {
            ulong sec = (ulong)data[40] << 24 | (ulong)data[41] << 16 | (ulong)data[42] << 8 | data[43];
            ulong frac = (ulong)data[44] << 24 | (ulong)data[45] << 16 | (ulong)data[46] << 8 | data[47];
            double ms = sec * 1000.0 + frac * 1000.0 / 0x100000000L;
            return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(ms).ToLocalTime();
        }
    }
}
