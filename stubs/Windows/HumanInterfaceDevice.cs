// Stand-in for the Windows device APIs (Windows.Devices.HumanInterfaceDevice), which Mono doesn't have.
using System;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Windows.Devices.HumanInterfaceDevice
{
    public sealed class HidDevice : IDisposable
    {
        private IDeviceLink link;

        public event TypedEventHandler<HidDevice, HidInputReportReceivedEventArgs> InputReportReceived;

        private HidDevice(IDeviceLink link)
        {
            this.link = link;
            link.Received += OnReceived;
        }

        /// <summary>
        /// Windows returns an Advanced Query Syntax string; this selector is only a key that the
        /// stub's device lookup compares whole.
        /// </summary>
        public static string GetDeviceSelector(ushort usagePage, ushort usageId)
        {
            return string.Format("HID {0:X4}:{1:X4}", usagePage, usageId);
        }

        public static string GetDeviceSelector(ushort usagePage, ushort usageId, ushort vendorId, ushort productId)
        {
            return string.Format("HID {0:X4}:{1:X4} VID_{2:X4} PID_{3:X4}", usagePage, usageId, vendorId, productId);
        }

        public static IAsyncOperation<HidDevice> FromIdAsync(string deviceId, FileAccessMode accessMode)
        {
            DeviceInformation device = DeviceInformation.Find(deviceId);
            return AsyncOperation<HidDevice>.Done(device == null ? null : new HidDevice(device.Link));
        }

        private void OnReceived(byte[] report)
        {
            InputReportReceived?.Invoke(this, new HidInputReportReceivedEventArgs(new HidInputReport(new Storage.Streams.Buffer(report))));
        }

        public HidOutputReport CreateOutputReport(ushort reportId)
        {
            return new HidOutputReport(reportId, new Storage.Streams.Buffer(new byte[link.ReportLength]));
        }

        public IAsyncOperation<uint> SendOutputReportAsync(HidOutputReport outputReport)
        {
            if (link == null) throw new ObjectDisposedException(nameof(HidDevice));
            byte[] data = (byte[])((Storage.Streams.Buffer)outputReport.Data).Bytes.Clone();
            link.Write(data);
            return AsyncOperation<uint>.Done((uint)data.Length);
        }

        public void Dispose()
        {
            if (link != null) link.Received -= OnReceived;
            link = null;
        }
    }

    public sealed class HidOutputReport
    {
        public ushort Id { get; }
        public IBuffer Data { get; set; }

        internal HidOutputReport(ushort id, IBuffer data)
        {
            Id = id;
            Data = data;
        }
    }

    public sealed class HidInputReport
    {
        public IBuffer Data { get; }

        internal HidInputReport(IBuffer data) { Data = data; }
    }

    public sealed class HidInputReportReceivedEventArgs
    {
        public HidInputReport Report { get; }

        internal HidInputReportReceivedEventArgs(HidInputReport report) { Report = report; }
    }
}
