// Stand-in for the Windows device APIs (Windows.Devices.Enumeration), which Mono doesn't have.
// Enumeration lists the devices attached to this stand-in; none is attached unless a stand-in device attaches itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    /// <summary>What sits behind an attached device: bytes written to it, and the bytes or reports it sends back.</summary>
    internal interface IDeviceLink
    {
        int ReportLength { get; }
        void Write(byte[] data);
        event Action<byte[]> Received;
    }

    public sealed class DeviceInformation
    {
        private static readonly List<DeviceInformation> attached = new List<DeviceInformation>();

        public string Id { get; }
        internal readonly string[] Selectors;
        internal readonly IDeviceLink Link;
        internal readonly string PortName;

        // Starts the MiniSmart II reader stand-in, which plugs itself in when its settings file exists.
        static DeviceInformation() { RuntimeHelpers.RunClassConstructor(typeof(StandIn.MiniSmartIIReader).TypeHandle); }

        internal DeviceInformation(string id, string portName, IDeviceLink link, params string[] selectors)
        {
            Id = id;
            PortName = portName;
            Link = link;
            Selectors = selectors;
        }

        internal static void Attach(DeviceInformation device)
        {
            lock (attached) attached.Add(device);
            DeviceWatcher.Notify(device, true);
        }

        internal static void Detach(DeviceInformation device)
        {
            lock (attached) attached.Remove(device);
            DeviceWatcher.Notify(device, false);
        }

        internal static DeviceInformation Find(string id)
        {
            lock (attached) return attached.FirstOrDefault(d => d.Id == id);
        }

        internal static List<DeviceInformation> Matching(string selector)
        {
            lock (attached) return attached.Where(d => d.Selectors.Contains(selector)).ToList();
        }

        /// <summary>
        /// Windows parses the filter as an Advanced Query Syntax query; here it is only compared
        /// whole against each attached device's selector strings.
        /// </summary>
        public static IAsyncOperation<DeviceInformationCollection> FindAllAsync(string aqsFilter)
        {
            return AsyncOperation<DeviceInformationCollection>.Done(new DeviceInformationCollection(Matching(aqsFilter)));
        }

        public static DeviceWatcher CreateWatcher(string aqsFilter)
        {
            return new DeviceWatcher(aqsFilter);
        }
    }

    public sealed class DeviceInformationCollection : IReadOnlyList<DeviceInformation>
    {
        private readonly List<DeviceInformation> devices;

        internal DeviceInformationCollection(List<DeviceInformation> devices) { this.devices = devices; }

        public int Count { get { return devices.Count; } }

        public DeviceInformation this[int index] { get { return devices[index]; } }

        public IEnumerator<DeviceInformation> GetEnumerator() { return devices.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class DeviceInformationUpdate
    {
        public string Id { get; }

        internal DeviceInformationUpdate(string id) { Id = id; }
    }

    public sealed class DeviceWatcher
    {
        private static readonly List<DeviceWatcher> started = new List<DeviceWatcher>();
        private readonly string selector;

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        /// <summary>
        /// Updated is never raised in this stub.
        /// </summary>
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;

        internal DeviceWatcher(string selector) { this.selector = selector; }

        public void Start()
        {
            lock (started) started.Add(this);
            // Existing devices are reported synchronously inside Start, on the caller's thread,
            // with no EnumerationCompleted event afterwards; Windows raises these events later on
            // its own threads.
            foreach (DeviceInformation device in DeviceInformation.Matching(selector))
                Added?.Invoke(this, device);
        }

        public void Stop()
        {
            lock (started) started.Remove(this);
        }

        internal static void Notify(DeviceInformation device, bool added)
        {
            List<DeviceWatcher> watchers;
            lock (started) watchers = started.Where(w => device.Selectors.Contains(w.selector)).ToList();
            foreach (DeviceWatcher watcher in watchers)
            {
                if (added)
                    watcher.Added?.Invoke(watcher, device);
                else
                    watcher.Removed?.Invoke(watcher, new DeviceInformationUpdate(device.Id));
            }
        }
    }
}
