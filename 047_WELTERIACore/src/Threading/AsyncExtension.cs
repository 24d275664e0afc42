using System.Threading;
using System.Threading.Tasks;

namespace WELTERIA.Core.Threading
{
    public static class AsyncExtension
    {
        /// <summary>
        /// Completes, without throwing, once the token is cancelled.
        /// </summary>
        public static async Task WaitForCancelledSignalAsync(CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(() => tcs.TrySetResult(true)))
            {
                await tcs.Task;
            }
        }

        /// <summary>
        /// Waits for the task, or throws OperationCanceledException when the token is cancelled first.
        /// </summary>
        public static async Task WaitAsync(this Task task, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(() => tcs.TrySetCanceled(cancellationToken)))
            {
                await await Task.WhenAny(task, tcs.Task);
            }
        }

        /// <summary>
        /// Waits for the task, or throws OperationCanceledException when the token is cancelled first.
        /// </summary>
        public static async Task<T> WaitAsync<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<T>();
            using (cancellationToken.Register(() => tcs.TrySetCanceled(cancellationToken)))
            {
                return await await Task.WhenAny(task, tcs.Task);
            }
        }
    }
}
