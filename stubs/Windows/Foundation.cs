// Stand-in for the Windows device APIs (Windows.Foundation), which Mono doesn't have.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    /// <summary>
    /// AsTask and GetAwaiter are interface members here; on Windows they are extension methods.
    /// </summary>
    public interface IAsyncOperation<TResult>
    {
        Task<TResult> AsTask();
        TaskAwaiter<TResult> GetAwaiter();
    }

    internal sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Task<TResult> task;

        internal AsyncOperation(Task<TResult> task) { this.task = task; }

        internal static AsyncOperation<TResult> Done(TResult result) { return new AsyncOperation<TResult>(Task.FromResult(result)); }

        public Task<TResult> AsTask() { return task; }

        public TaskAwaiter<TResult> GetAwaiter() { return task.GetAwaiter(); }
    }
}
