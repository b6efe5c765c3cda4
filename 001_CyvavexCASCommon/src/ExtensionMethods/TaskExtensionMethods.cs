/*
 * Extension methods that race a task against a CancellationToken. WithCancellation lets an
 * awaiting caller stop waiting for a Task<T> once the token is cancelled. WhenCanceled turns a
 * token into a Task that completes on cancellation. Neither method stops the underlying operation:
 * the wrapped task keeps running after the caller has given up on it. CancelAndWait cancels a
 * source that its loop may be disposing of at the same moment.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cyvavex.CAS.Common.ExtensionMethods
{
    public static class TaskExtensionMethods
    {
        /// <summary>
        /// Causes a Task returned by a method to be cancellable by a CancellationToken
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="task"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <example>
        /// var result = await SomeNetworkOperation().WithCancellation(token);
        /// </example>
        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            // The registration completes tcs when the token is cancelled. If the token is already
            // cancelled, Register runs the callback at once, so cancellation wins the race below.
            // The using disposes the registration once the race is decided, so a later
            // cancellation no longer touches tcs.
            using (cancellationToken.Register(o => ((TaskCompletionSource<bool>)o).TrySetResult(true), tcs))
            {
                var firstFinished = await Task.WhenAny(task, tcs.Task);
                // WhenAny returns whichever task finished first. If that is not the original task,
                // cancellation won and the caller gets OperationCanceledException carrying the
                // token.
                if (firstFinished != task)
                    throw new OperationCanceledException(cancellationToken);
            }

            // The task has already completed here, so this await returns its result at once or
            // rethrows its own exception.
            return await task;
        }

        /// <summary>
        /// Cancels the source and waits on its token, unless its loop has ended and disposed of it
        /// at the same moment, or set it to null.
        /// </summary>
        public static void CancelAndWait(this CancellationTokenSource source)
        {
            try
            {
                source?.Cancel();
                source?.Token.WaitHandle.WaitOne();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Causes a Task to be cancellable by a CancellationToken
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns>A Task that completes when the provided CancellationToken is cancelled</returns>
        public static Task WhenCanceled(this CancellationToken cancellationToken)
        {
            // RunContinuationsAsynchronously stops awaiting code from running inline on the thread
            // that calls Cancel.
            var completionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            void Action(object s) => ((TaskCompletionSource<bool>)s).SetResult(true);
            cancellationToken.Register(Action, completionSource);
            return completionSource.Task;
        }
    }
}
