/*
 * Wraps a TaskCompletionSource so callers can await the result of a user interaction.
 */
using SolmeTix.Extended.Core;
using System;
using System.Threading.Tasks;

namespace SolmeTix.Extended.XamarinForms
{
    /// <summary>
    /// Connects user interactions and async/await
    /// </summary>
    public class NotificationShell<T> : INotification<T>
    {
        T _closeResult;
        public Action CloseDelegate { get; set; }
        public readonly TaskCompletionSource<T> Awaiter = new TaskCompletionSource<T>();


        public NotificationShell(T closeResult) => _closeResult = closeResult;

        /// <summary>
        /// TrySetResult keeps the first result: if the interaction already completed, Close only
        /// runs CloseDelegate; otherwise waiters get the preset close result.
        /// </summary>
        public void Close()
        {
            Awaiter.TrySetResult(_closeResult);
            CloseDelegate?.Invoke();
        }

        public Task<T> WaitForResult() => Awaiter.Task;
    }
}
