using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace System
{
    public static class TaskExtentionMethods
    {
        /// <summary>
        /// Runs the action once the task has completed: at once when it already has, otherwise on the
        /// SynchronizationContext current at the call or, with none, on the thread that completes the task.
        /// </summary>
        public static void OnCompletedOnUI(this Task task, Action action)
        {
            if (task.IsCompleted)
            {
                action();
                return;
            }

            var context = SynchronizationContext.Current;
            task.ContinueWith(_ =>
            {
                if (context == null) action();
                else context.Post(__ => action(), null);
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        public static void OnCompletedOnUI<T>(this Task<T> task, Action<T> action) => task.OnCompletedOnUI(() => action(task.Result));
    }

    public static class StringExtentionMethods
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);
    }

    public static class CollectionExtentionMethods
    {
        public static bool IsNullOrEmpty<T>(this ICollection<T> collection) => collection == null || collection.Count == 0;
    }
}
