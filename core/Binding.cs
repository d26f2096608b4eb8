using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SolmeTix.Extended.Core
{
    /// <summary> Binds views to frames through the controllers registered in the composition </summary>
    public static class FrameBinder
    {
        class Binding
        {
            public object Frame;
            public List<BindingController> Controllers;
        }

        static readonly Dictionary<object, Binding> _bindings = new Dictionary<object, Binding>();

        /// <summary>
        /// Every registered factory makes a controller; those that fit the view and the frame and can
        /// bind stay with the view. Controllers marked [RunsBeforeAll] bind first.
        /// </summary>
        public static void Bind(object view, object frame)
        {
            var controllers = Bootstrapper.Composition.ControllerFactories
                .Select(factory => factory())
                .OrderBy(controller => !controller.GetType().IsDefined(typeof(RunsBeforeAllAttribute), true))
                .ToList();

            _bindings[view] = new Binding { Frame = frame, Controllers = controllers.Where(controller => controller.BindTo(view, frame)).ToList() };
        }

        public static void Unbind(object view)
        {
            if (!_bindings.TryGetValue(view, out var binding)) return;

            foreach (var controller in binding.Controllers)
                controller.UnbindFromView();

            _bindings.Remove(view);
        }

        public static object GetBindedFrame(object view) => _bindings.TryGetValue(view, out var binding) ? binding.Frame : null;

        public static object[] GetBindedViews(object frame)
            => _bindings.Where(pair => ReferenceEquals(pair.Value.Frame, frame)).Select(pair => pair.Key).ToArray();
    }

    /// <summary> What a composition registers and FrameBinder drives </summary>
    public abstract class BindingController
    {
        /// <summary> Binds when the view and the frame fit and the controller can bind; tells whether it did </summary>
        internal abstract bool BindTo(object view, object frame);

        internal abstract void UnbindFromView();
    }

    public abstract class BindingController<TView, TFrame> : BindingController
        where TView : class
        where TFrame : class
    {
        readonly List<Action> _unsubscribtions = new List<Action>();

        protected TView View { get; private set; }
        protected TFrame Frame { get; private set; }

        /// <summary> Read after View and Frame are set </summary>
        protected virtual bool CanBind => true;

        protected abstract void Bind();

        /// <summary> Drops what SubscribeOnPropertyChanged subscribed </summary>
        protected virtual void Unbind()
        {
            foreach (var unsubscribe in _unsubscribtions)
                unsubscribe();

            _unsubscribtions.Clear();
        }

        protected void Publish<T>(T message) => GlobalMessageBus.Publish(message);

        /// <summary> onChanged runs each time source raises PropertyChanged for propertyName, until Unbind </summary>
        protected void SubscribeOnPropertyChanged(INotifyPropertyChanged source, string propertyName, Action onChanged)
        {
            PropertyChangedEventHandler handler = (sender, e) =>
            {
                if (e.PropertyName == propertyName) onChanged();
            };
            source.PropertyChanged += handler;
            _unsubscribtions.Add(() => source.PropertyChanged -= handler);
        }

        internal override bool BindTo(object view, object frame)
        {
            if (!(view is TView typedView) || !(frame is TFrame typedFrame)) return false;

            View = typedView;
            Frame = typedFrame;
            if (!CanBind) return false;

            Bind();
            return true;
        }

        internal override void UnbindFromView() => Unbind();
    }

    /// <summary>
    /// Puts an extension B for T on the bound frame: made at bind, or at the first GetExtention when lazy
    /// </summary>
    public abstract class ExtendController<TView, T, B> : BindingController<TView, Frame>
        where TView : class
        where T : class
        where B : T, IExtention, new()
    {
        readonly bool _isLazy;
        bool _isExtended;

        protected ExtendController(bool isLazy) => _isLazy = isLazy;

        protected B Extention { get; private set; }

        /// <summary> Runs right after the extension is made </summary>
        protected abstract void OnExtended();

        protected override void Bind()
        {
            Frame.PutExtention(typeof(T), ProvideExtention);
            if (!_isLazy) ProvideExtention();
        }

        object ProvideExtention()
        {
            if (!_isExtended)
            {
                Extention = new B();
                _isExtended = true;
                OnExtended();
            }

            return Extention;
        }

        protected override void Unbind()
        {
            Frame.TakeExtention(typeof(T));
            if (_isExtended) Extention.CleanUp();
            Extention = default(B);
            _isExtended = false;
            base.Unbind();
        }
    }

    /// <summary> Controllers of a class with this attribute bind before the others </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RunsBeforeAllAttribute : Attribute { }

    /// <summary> A page class with this attribute is not bound to its view model </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class IgnoreBindingInjectAttribute : Attribute { }

    public interface IExtention
    {
        void CleanUp();
    }

    public interface ISubscribtionToken { }

    /// <summary> Delivers messages to every handler subscribed for their type, in order </summary>
    public static class GlobalMessageBus
    {
        class Subscribtion : ISubscribtionToken
        {
            public Type MessageType;
            public Delegate Handler;
        }

        static readonly List<Subscribtion> _subscribtions = new List<Subscribtion>();

        public static ISubscribtionToken SubscribeOn<T>(Action<T> handler)
        {
            var subscribtion = new Subscribtion { MessageType = typeof(T), Handler = handler };
            lock (_subscribtions) _subscribtions.Add(subscribtion);
            return subscribtion;
        }

        /// <summary> Also called from finalizers, hence the lock </summary>
        public static void Unsubscribe(ISubscribtionToken token)
        {
            lock (_subscribtions) _subscribtions.Remove((Subscribtion)token);
        }

        public static void Publish<T>(T message)
        {
            Subscribtion[] handlers;
            lock (_subscribtions) handlers = _subscribtions.Where(s => s.MessageType == typeof(T)).ToArray();

            foreach (var subscribtion in handlers)
                ((Action<T>)subscribtion.Handler)(message);
        }
    }
}
