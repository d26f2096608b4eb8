using System;
using System.Collections.Generic;

namespace SolmeTix.Extended.Core
{
    /// <summary> A part of the application that registers its services and binding controllers </summary>
    public abstract class Module
    {
        public abstract void RegisterServices(ICompositionBatch batch);
    }

    /// <summary> The services and binding controllers that the modules registered </summary>
    internal class Composition : ICompositionBatch
    {
        readonly Dictionary<Type, Lazy<object>> _services = new Dictionary<Type, Lazy<object>>();

        internal List<Func<BindingController>> ControllerFactories { get; } = new List<Func<BindingController>>();

        public void Register<T>(Func<T> factory) where T : class => _services[typeof(T)] = new Lazy<object>(factory);

        public void RegisterController(Func<BindingController> factory) => ControllerFactories.Add(factory);

        internal T Resolve<T>() where T : class => _services.TryGetValue(typeof(T), out var service) ? (T)service.Value : null;
    }

    public static class Bootstrapper
    {
        /// <summary> The composition of the last Run, used by AppContext and FrameBinder </summary>
        internal static Composition Composition { get; private set; } = new Composition();

        /// <summary> Makes a new composition, every module registering into it in order </summary>
        public static void Run(params Module[] modules)
        {
            var composition = new Composition();
            foreach (var module in modules)
                module.RegisterServices(composition);

            Composition = composition;
        }
    }

    public static class AppContext
    {
        /// <summary> The shared instance of the service registered for T, or null when none is </summary>
        public static T Resolve<T>() where T : class => Bootstrapper.Composition.Resolve<T>();

        public static IGlobalNavigationManager NavigationManager => Resolve<IGlobalNavigationManager>();
    }
}
