// Stand-in for the Windows device APIs (Windows.Storage and Windows.Storage.Streams), which Mono doesn't have.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage
{
    public enum FileAccessMode { Read, ReadWrite }
}

namespace Windows.Storage.Streams
{
    public enum InputStreamOptions { None, Partial, ReadAhead }

    public interface IBuffer
    {
        uint Length { get; }
    }

    internal sealed class Buffer : IBuffer
    {
        internal readonly byte[] Bytes;
        internal Buffer(byte[] bytes) { Bytes = bytes; }
        public uint Length { get { return (uint)Bytes.Length; } }
    }

    public interface IInputStream
    {
        IAsyncOperation<IBuffer> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options);
    }

    public interface IOutputStream
    {
        IAsyncOperation<uint> WriteAsync(IBuffer buffer);
    }

    public sealed class DataWriter : IDisposable
    {
        private IOutputStream stream;
        private readonly List<byte> pending = new List<byte>();

        public DataWriter() { }

        public DataWriter(IOutputStream outputStream) { stream = outputStream; }

        public void WriteBytes(byte[] value) { pending.AddRange(value); }

        public IBuffer DetachBuffer()
        {
            IBuffer buffer = new Buffer(pending.ToArray());
            pending.Clear();
            return buffer;
        }

        public IAsyncOperation<uint> StoreAsync() { return stream.WriteAsync(DetachBuffer()); }

        public IOutputStream DetachStream()
        {
            IOutputStream detached = stream;
            stream = null;
            return detached;
        }

        /// <summary>
        /// Windows closes the attached stream on Dispose unless DetachStream was called first; here
        /// the stream is only dropped and never closed.
        /// </summary>
        public void Dispose() { stream = null; }
    }

    public sealed class DataReader : IDisposable
    {
        private IInputStream stream;
        private readonly Queue<byte> loaded = new Queue<byte>();

        public InputStreamOptions InputStreamOptions { get; set; }

        public DataReader(IInputStream inputStream) { stream = inputStream; }

        private DataReader(IBuffer buffer)
        {
            foreach (byte b in ((Buffer)buffer).Bytes) loaded.Enqueue(b);
        }

        public static DataReader FromBuffer(IBuffer buffer) { return new DataReader(buffer); }

        public IAsyncOperation<uint> LoadAsync(uint count)
        {
            return new AsyncOperation<uint>(stream.ReadAsync(null, count, InputStreamOptions).AsTask().ContinueWith(read =>
            {
                foreach (byte b in ((Buffer)read.Result).Bytes) loaded.Enqueue(b);
                return read.Result.Length;
            }, TaskContinuationOptions.ExecuteSynchronously));
        }

        public void ReadBytes(byte[] value)
        {
            if (value.Length > loaded.Count) throw new InvalidOperationException("Not enough data loaded.");
            for (int i = 0; i < value.Length; i++) value[i] = loaded.Dequeue();
        }

        public IInputStream DetachStream()
        {
            IInputStream detached = stream;
            stream = null;
            return detached;
        }

        /// <summary>
        /// As with DataWriter, the stream is not closed on Dispose here.
        /// </summary>
        public void Dispose() { stream = null; }
    }
}
