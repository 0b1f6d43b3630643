/*
 * Blocks the calling thread until an async delegate finishes, starting it on the thread pool so
 * its awaits don't resume on the blocked caller's context, and rethrows its exception without an
 * AggregateException wrapper.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NorsaLix.BaseKit.Views.OnBoarding
{
    public static class AsyncHelper
    {
        private static readonly TaskFactory _taskFactory = new
            TaskFactory(CancellationToken.None,
                TaskCreationOptions.None,
                TaskContinuationOptions.None,
                TaskScheduler.Default);

        public static TResult RunSync<TResult>(Func<Task<TResult>> func) =>
            _taskFactory.StartNew<Task<TResult>>(func).Unwrap<TResult>().GetAwaiter().GetResult();

        public static void RunSync(Func<Task> func) =>
            _taskFactory.StartNew<Task>(func).Unwrap().GetAwaiter().GetResult();
    }
}
