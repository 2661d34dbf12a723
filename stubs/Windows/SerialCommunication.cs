// Stand-in for the Windows device APIs (Windows.Devices.SerialCommunication), which Mono doesn't have.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.SerialCommunication
{
    public enum SerialParity { None, Odd, Even, Mark, Space }

    public enum SerialStopBitCount { One, OnePointFive, Two }

    public enum SerialHandshake { None, RequestToSend, XOnXOff, RequestToSendXOnXOff }

    public sealed class SerialDevice : IDisposable, IInputStream, IOutputStream
    {
        private IDeviceLink link;
        private readonly Queue<byte> received = new Queue<byte>();

        public string PortName { get; }
        /// <summary>
        /// The baud rate and the line settings below are only stored; Windows applies them to the
        /// port.
        /// </summary>
        public uint BaudRate { get; set; }
        public SerialParity Parity { get; set; }
        public ushort DataBits { get; set; }
        public SerialStopBitCount StopBits { get; set; }
        public SerialHandshake Handshake { get; set; }
        /// <summary>How long a read waits for the first byte; zero: until one comes.</summary>
        public TimeSpan ReadTimeout { get; set; }
        public IInputStream InputStream { get { return this; } }
        public IOutputStream OutputStream { get { return this; } }

        private SerialDevice(DeviceInformation device)
        {
            PortName = device.PortName;
            link = device.Link;
            link.Received += OnReceived;
        }

        /// <summary>
        /// Windows returns an Advanced Query Syntax string; here it is a plain key compared whole
        /// with each device's selectors.
        /// </summary>
        public static string GetDeviceSelector() { return "SERIAL"; }

        public static string GetDeviceSelector(string portName) { return "SERIAL " + portName; }

        public static IAsyncOperation<SerialDevice> FromIdAsync(string deviceId)
        {
            DeviceInformation device = DeviceInformation.Find(deviceId);
            return AsyncOperation<SerialDevice>.Done(device == null ? null : new SerialDevice(device));
        }

        private void OnReceived(byte[] data)
        {
            lock (received)
            {
                foreach (byte b in data) received.Enqueue(b);
                Monitor.PulseAll(received);
            }
        }

        IAsyncOperation<IBuffer> IInputStream.ReadAsync(IBuffer buffer, uint count, InputStreamOptions options)
        {
            // A thread of its own: a read may wait long, and must not hold one of the pool's few threads.
            return new AsyncOperation<IBuffer>(Task.Factory.StartNew(() =>
            {
                lock (received)
                {
                    if (received.Count == 0) Monitor.Wait(received, ReadTimeout == TimeSpan.Zero ? Timeout.Infinite : (int)ReadTimeout.TotalMilliseconds);
                    byte[] data = new byte[Math.Min(count, received.Count)];
                    for (int i = 0; i < data.Length; i++) data[i] = received.Dequeue();
                    return (IBuffer)new Storage.Streams.Buffer(data);
                }
            }, TaskCreationOptions.LongRunning));
        }

        IAsyncOperation<uint> IOutputStream.WriteAsync(IBuffer buffer)
        {
            if (link == null) throw new ObjectDisposedException(nameof(SerialDevice));
            byte[] data = ((Storage.Streams.Buffer)buffer).Bytes;
            link.Write(data);
            return AsyncOperation<uint>.Done((uint)data.Length);
        }

        public void Dispose()
        {
            if (link != null) link.Received -= OnReceived;
            link = null;
        }
    }
}
