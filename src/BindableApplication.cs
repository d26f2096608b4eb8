using SolmeTix.Extended.Core;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SolmeTix.Extended.XamarinForms
{

    /// <summary> Represents the Presentation Application, like delegate </summary>
    public abstract class BindableApplication : Application, IApplicationView
    {
        // A set of MVVM modules to init Composition constructor
        protected abstract IEnumerable<Module> CreateModules();

        public ApplicationVM Model { get; private set; }

        #region IApplicationBase
        public IDictionary LaunchOptions { get; }
        /// <summary>
        /// A null launchOptions becomes an empty dictionary, so LaunchOptions is never null.
        /// </summary>
        public BindableApplication(IDictionary launchOptions = null)
        {
            LaunchOptions = launchOptions ?? new Dictionary<string, string>();
        }

        /// <summary> Override to return ApplicationVM</summary>
        protected virtual ApplicationVM ProvideApplicationVM() => new ApplicationVM();

        protected override void OnStart() // In Mvx the same as "Startup()"
        {
            // Model is created before the modules run and the root binding happens. OnSleep and
            // OnResume use it directly, so they rely on OnStart having run first.
            Model = ProvideApplicationVM();

            // Run Bootstrapper
            Bootstrapper.Run(CreateModules().ToArray());

            // Bind VM to Root View
            FrameBinder.Bind(this, Model);

            base.OnStart();

        }
        #endregion

        #region IApplicationViewController
        /// <summary>
        /// Sleeping and resuming are reported only through the view model state.
        /// </summary>
        protected override void OnSleep()
        {
            Model.SetState(FrameState.Sleeping);
        }

        protected override void OnResume()
        {
            Model.SetState(FrameState.Started);
        }
        #endregion

        // Keyboard frame creation (could be overrided)
        public virtual IKeyboardFrame InitializeKeyboard() => new FormsDefaultKeyboardFrame();
    }
}
