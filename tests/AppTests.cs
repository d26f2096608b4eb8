/*
 * Starts the test app through the console platform, then checks two things. Startup must register
 * the application manager and the keyboard, and bind eager and lazy extensions to the app's model.
 * Sleep and resume must move the model's state.
 */
using SolmeTix.Extended.Core;
using Stubs;
using Xunit;
using AppContext = SolmeTix.Extended.Core.AppContext;

namespace SolmeTix.Extended.XamarinForms.Tests
{
    public class AppTests
    {
        [Fact]
        public void Start_MakesTheModel_RunsTheModules_AndBindsTheApp()
        {
            var app = TestApp.Start();

            Assert.NotNull(app.LaunchOptions);
            Assert.Same(app, AppContext.Resolve<IApplicationManager>().Application);
            Assert.IsType<FormsDefaultKeyboardFrame>(app.InitializeKeyboard());

            // The eager probe already exists after start and holds both the view and the model.
            var eager = (AppProbe)app.Model.GetExtention<IEagerAppProbe>();
            Assert.Same(app, eager.View);
            Assert.Same(app.Model, eager.ViewModel);
            var lazy = (AppProbe)app.Model.GetExtention<ILazyAppProbe>();
            Assert.Same(app.Model, lazy.ViewModel);
            // ProvideExtention makes the lazy one only once, so a second lookup returns the same
            // instance.
            Assert.Same(lazy, app.Model.GetExtention<ILazyAppProbe>());
        }

        [Fact]
        public void SleepAndResume_SetTheModelState()
        {
            var app = TestApp.Start();
            var changes = 0;
            app.Model.PropertyChanged += (sender, e) => changes++;

            FormsPlatform.Sleep();
            Assert.Equal(FrameState.Sleeping, app.Model.State);
            FormsPlatform.Resume();
            Assert.Equal(FrameState.Started, app.Model.State);
            // One PropertyChanged is expected for each state change, one for sleep and one for
            // resume.
            Assert.Equal(2, changes);
        }
    }
}
