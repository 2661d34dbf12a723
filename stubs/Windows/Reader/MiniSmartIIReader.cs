// Plain stand-in for the MiniSmart II card reader, for running the SDK without hardware: it attaches itself to the
// Windows device stand-in as a HID device (VID 0ACD, PID 3410) and as the serial port its settings name, reassembles
// the NGA frames written to it and answers each with one NGA frame. Its identity and card come from a key=value file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Windows.Devices.Enumeration;
using Windows.Devices.HumanInterfaceDevice;
using Windows.Devices.SerialCommunication;

namespace StandIn
{
    public static partial class MiniSmartIIReader
    {
        public const string SettingsVariable = "MINISMARTII_READER_SETTINGS";
        private const ushort Vid = 0x0ACD, Pid = 0x3410, UsagePage = 0x0002, UsageId = 0x0026;
        private const int ReplyDelayMs = 30;
        private static readonly object gate = new object();
        private static readonly List<Tuple<DateTime, Link, byte[]>> outbox = new List<Tuple<DateTime, Link, byte[]>>();
        private static DeviceInformation usb, serial;
        private static Link lastLink;

        private static readonly List<KeyValuePair<byte[], Func<byte[], byte[]>>> commands = typeof(MiniSmartIIReader)
            .GetMethods(BindingFlags.NonPublic | BindingFlags.Static)
            .SelectMany(m => m.GetCustomAttributes<CommandAttribute>().Select(a => new KeyValuePair<byte[], Func<byte[], byte[]>>(
                a.Prefix, (Func<byte[], byte[]>)m.CreateDelegate(typeof(Func<byte[], byte[]>)))))
            .OrderByDescending(c => c.Key.Length).ToList();

        static MiniSmartIIReader()
        {
            new Thread(Deliver) { IsBackground = true, Name = "MiniSmart II stand-in" }.Start();
            if (File.Exists(SettingsPath)) Attach();
        }

        /// <summary>The settings file: $MINISMARTII_READER_SETTINGS, else reader.settings beside the program.</summary>
        public static string SettingsPath
        {
            get { return Environment.GetEnvironmentVariable(SettingsVariable) ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reader.settings"); }
        }

        public static bool IsAttached { get { return usb != null; } }

        /// <summary>Plugs the reader in: USB, and the serial port named by the "port" setting (read now).</summary>
        public static void Attach()
        {
            DeviceInformation u, s;
            lock (gate)
            {
                if (usb != null) return;
                string port = Setting("port");
                u = usb = new DeviceInformation(@"\\?\HID#VID_0ACD&PID_3410#MiniSmartII", null, new UsbLink(),
                    HidDevice.GetDeviceSelector(UsagePage, UsageId), HidDevice.GetDeviceSelector(UsagePage, UsageId, Vid, Pid));
                s = serial = port.Length == 0 ? null : new DeviceInformation(@"\\?\SERIAL#MiniSmartII#" + port, port, new SerialLink(),
                    SerialDevice.GetDeviceSelector(), SerialDevice.GetDeviceSelector(port));
            }
            if (s != null) DeviceInformation.Attach(s);
            DeviceInformation.Attach(u);
        }

        /// <summary>Unplugs the reader; replies not yet delivered are lost.</summary>
        public static void Detach()
        {
            DeviceInformation u, s;
            lock (gate)
            {
                u = usb;
                s = serial;
                usb = serial = null;
                lastLink = null;
            }
            lock (outbox) outbox.Clear();
            if (s != null) DeviceInformation.Detach(s);
            if (u != null) DeviceInformation.Detach(u);
        }

        /// <summary>The value of key in the settings file, read afresh at each call; "" when absent.</summary>
        internal static string Setting(string key)
        {
            try
            {
                foreach (string line in File.ReadAllLines(SettingsPath))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && !line.StartsWith("#") && line.Substring(0, eq).Trim() == key) return line.Substring(eq + 1).Trim();
                }
            }
            catch (IOException) { }
            return "";
        }

        /// <summary>Sends an NGA frame holding data, after delayMs, through the link of the last command (else USB). Frames
        /// a command handler sends go out before its reply unless their delay is longer.</summary>
        internal static void Send(byte[] data, int delayMs = ReplyDelayMs)
        {
            Link link = lastLink ?? (Link)usb?.Link;
            if (link == null) return;
            DateTime due = DateTime.UtcNow.AddMilliseconds(delayMs);
            lock (outbox)
            {
                outbox.Insert(outbox.FindLastIndex(o => o.Item1 <= due) + 1, Tuple.Create(due, link, Frame(data)));
                Monitor.Pulse(outbox);
            }
        }

        private static void Answer(Link link, byte[] command)
        {
            lastLink = link;
            KeyValuePair<byte[], Func<byte[], byte[]>> handler = commands.FirstOrDefault(c => c.Key.Length <= command.Length && c.Key.SequenceEqual(command.Take(c.Key.Length)));
            Send(handler.Value == null ? Nak(UnknownCommand) : handler.Value(command));
        }

        private static void Deliver()
        {
            while (true)
            {
                Tuple<DateTime, Link, byte[]> next;
                lock (outbox)
                {
                    while (outbox.Count == 0 || outbox[0].Item1 > DateTime.UtcNow)
                        Monitor.Wait(outbox, outbox.Count == 0 ? Timeout.Infinite : Math.Max(1, (int)(outbox[0].Item1 - DateTime.UtcNow).TotalMilliseconds));
                    next = outbox[0];
                    outbox.RemoveAt(0);
                }
                next.Item2.Deliver(next.Item3);
            }
        }

        internal static byte[] Ack(params byte[] payload) { return new byte[] { 0x06 }.Concat(payload).ToArray(); }

        internal static byte[] Nak(ushort code) { return new byte[] { 0x15, (byte)(code >> 8), (byte)code }; }

        /// <summary>NGA frame: 02 | len lo | len hi | data | XOR(data) | sum(data) | 03.</summary>
        internal static byte[] Frame(byte[] data)
        {
            return new byte[] { 0x02, (byte)data.Length, (byte)(data.Length >> 8) }.Concat(data)
                .Concat(new byte[] { data.Aggregate((byte)0, (a, b) => (byte)(a ^ b)), data.Aggregate((byte)0, (a, b) => (byte)(a + b)), 0x03 }).ToArray();
        }

        [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
        private sealed class CommandAttribute : Attribute
        {
            internal readonly byte[] Prefix;

            internal CommandAttribute(string hex)
            {
                Prefix = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
            }
        }

        /// <summary>One way in: gathers the bytes it carries into NGA frames and answers each whole frame.</summary>
        private abstract class Link : IDeviceLink
        {
            private readonly List<byte> pending = new List<byte>();

            public abstract int ReportLength { get; }
            public event Action<byte[]> Received;

            protected abstract IEnumerable<byte> Unwrap(byte[] data);
            protected abstract byte[] Wrap(byte[] frame);

            public void Write(byte[] data)
            {
                lock (pending)
                {
                    pending.AddRange(Unwrap(data));
                    while (true)
                    {
                        int start = pending.IndexOf(0x02);
                        pending.RemoveRange(0, start < 0 ? pending.Count : start);
                        if (pending.Count < 3) return;
                        int n = pending[1] | pending[2] << 8;
                        if (pending.Count < n + 6) return;
                        byte[] frame = pending.GetRange(0, n + 6).ToArray();
                        byte[] command = frame.Skip(3).Take(n).ToArray();
                        bool whole = Frame(command).SequenceEqual(frame);
                        pending.RemoveRange(0, whole ? n + 6 : 1);
                        if (whole) Answer(this, command);
                    }
                }
            }

            internal void Deliver(byte[] frame) { Received?.Invoke(Wrap(frame)); }
        }

        /// <summary>Output reports: 00 | payload length | payload, zero padded. Input report: 00 | frame length | frame, at least 65 bytes.</summary>
        private sealed class UsbLink : Link
        {
            public override int ReportLength { get { return 65; } }

            protected override IEnumerable<byte> Unwrap(byte[] report) { return report.Skip(2).Take(Math.Min(report[1], report.Length - 2)); }

            protected override byte[] Wrap(byte[] frame)
            {
                byte[] report = new byte[Math.Max(ReportLength, frame.Length + 3)];
                report[1] = (byte)frame.Length;
                frame.CopyTo(report, 2);
                return report;
            }
        }

        private sealed class SerialLink : Link
        {
            public override int ReportLength { get { return 0; } }

            protected override IEnumerable<byte> Unwrap(byte[] data) { return data; }

            protected override byte[] Wrap(byte[] frame) { return frame; }
        }
    }
}
