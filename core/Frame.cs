using SolmeTix.Extended.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SolmeTix
{
    /// <summary> Marks every frame: a view model, or a part of one, that a view can be bound to </summary>
    public interface IFrame { }

    /// <summary> Base of every frame and view model: property change notifications and extensions </summary>
    public abstract class Frame : IFrame, INotifyPropertyChanged
    {
        /// <summary> Providers of the extensions that ExtendControllers put on this frame, keyed by the extended type </summary>
        readonly Dictionary<Type, Func<object>> _extentions = new Dictionary<Type, Func<object>>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void FirePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary> The extension put on this frame for T (a lazy one is made now), or null </summary>
        public T GetExtention<T>() where T : class
            => _extentions.TryGetValue(typeof(T), out var provider) ? (T)provider() : null;

        internal void PutExtention(Type type, Func<object> provider) => _extentions[type] = provider;

        internal void TakeExtention(Type type) => _extentions.Remove(type);
    }

    /// <summary> The result of a notification that has no value </summary>
    public struct Void { }

    /// <summary> What a module registers its services and binding controllers into </summary>
    public interface ICompositionBatch
    {
        /// <summary> One shared instance of T, made by the factory on its first Resolve </summary>
        void Register<T>(Func<T> factory) where T : class;

        /// <summary> The factory makes a fresh controller for each binding </summary>
        void RegisterController(Func<BindingController> factory);
    }
}
