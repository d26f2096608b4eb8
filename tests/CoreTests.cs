/*
 * Tests the core binding layer: FrameBinder attaching a view model to a view and running the
 * registered controllers and page extensions, lazy extensions, the service container behind
 * AppContext, and bundles that carry a completion. xUnit builds a new CoreTests for each test, and
 * its constructor rebuilds the container from ProbeModule. Probe keeps every extension it creates
 * in a static list and notes the title and view model it was given, so the tests can check
 * creation counts, run order and cleanup. That static state is why the assembly turns off parallel
 * test runs.
 */
using System.Collections.Generic;
using System.Linq;
using SolmeTix;
using SolmeTix.Extended.Core;
using SolmeTix.Extended.XamarinForms;
using Xamarin.Forms;
using Xunit;
using AppContext = SolmeTix.Extended.Core.AppContext;
using System;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolmeTix.Extended.XamarinForms.Tests
{
    public interface IEagerProbe { }
    public interface ILazyProbe { }

    /// <summary> A page extension that records how it was made and cleaned up </summary>
    public class Probe : PageExtention
    {
        /// <summary>
        /// Shared by all tests and cleared in the CoreTests constructor; counting the LazyProbe
        /// entries shows whether a lazy extension was made.
        /// </summary>
        public static readonly List<Probe> Made = new List<Probe>();
        public string TitleWhenExtended;
        public ExtendedPageVM ViewModel;
        public bool CleanedUp;

        public Probe() => Made.Add(this);

        public override void OnExtended(Page view, ExtendedPageVM viewModel)
        {
            base.OnExtended(view, viewModel);
            // Captures the page title at the moment the extension runs, which tells whether the
            // title binder had already copied the view model's title.
            TitleWhenExtended = view.Title;
            ViewModel = viewModel;
        }

        public override void CleanUp()
        {
            base.CleanUp();
            CleanedUp = true;
        }
    }

    public class EagerProbe : Probe, IEagerProbe { }
    public class LazyProbe : Probe, ILazyProbe { }

    /// <summary> The title binder is registered before the extensions, which run first all the same </summary>
    public class ProbeModule : Module
    {
        public override void RegisterServices(ICompositionBatch batch)
        {
            batch.RegisterController(() => new ExtendedPageVMWithPageBinder());
            batch.RegisterPageExtention<IEagerProbe, EagerProbe>();
            // Lazy: nothing is made at Bind time, only at the first GetExtention request.
            batch.RegisterPageExtention<ILazyProbe, LazyProbe>(isLazy: true);
            batch.Register<IToastService>(() => new FormsToastService());
        }
    }

    public class TitledVM : ExtendedPageVM
    {
        public TitledVM() { }
        /// <summary>
        /// Only this constructor sets Title; the parameterless one leaves it unset, so no title
        /// binding is made.
        /// </summary>
        public TitledVM(string title) => Title = new TextFrame { Text = title };
    }

    public class CoreTests
    {
        public CoreTests()
        {
            Probe.Made.Clear();
            // Replaces every registration, so each test starts with fresh services and
            // controllers.
            Bootstrapper.Run(new ProbeModule());
        }

        [Fact]
        public void Bind_RunsTheControllersThatFit_RunsBeforeAllFirst()
        {
            var page = new ContentPage();
            var viewModel = new TitledVM("Home");
            FrameBinder.Bind(page, viewModel);

            Assert.Equal("Home", page.Title);
            var eager = Assert.IsType<EagerProbe>(viewModel.GetExtention<IEagerProbe>());
            // Still null although the page later reads "Home": the eager extension ran before the
            // title binder.
            Assert.Null(eager.TitleWhenExtended);
            Assert.Same(viewModel, eager.ViewModel);
            // The binding stays live, so later changes to the frame's text reach the page.
            viewModel.Title.Text = "Changed";
            Assert.Equal("Changed", page.Title);

            // A view that is not a Page gets no page extension; a view model without Title no title binding.
            var other = new TitledVM("Other");
            FrameBinder.Bind(new Label(), other);
            Assert.Null(other.GetExtention<IEagerProbe>());
            var untitledPage = new ContentPage { Title = "Kept" };
            FrameBinder.Bind(untitledPage, new TitledVM());
            Assert.Equal("Kept", untitledPage.Title);
        }

        [Fact]
        public void Unbind_ReleasesTheControllersAndForgetsTheView()
        {
            var page = new ContentPage();
            var viewModel = new TitledVM("Home");
            FrameBinder.Bind(page, viewModel);
            var eager = (Probe)viewModel.GetExtention<IEagerProbe>();
            Assert.Same(viewModel, FrameBinder.GetBindedFrame(page));
            Assert.Equal(new object[] { page }, FrameBinder.GetBindedViews(viewModel));

            FrameBinder.Unbind(page);
            // The second Unbind on an already unbound page must not throw.
            FrameBinder.Unbind(page);

            Assert.True(eager.CleanedUp);
            Assert.Null(viewModel.GetExtention<IEagerProbe>());
            viewModel.Title.Text = "After";
            // The page keeps "Home" because the binding was released before the change.
            Assert.Equal("Home", page.Title);
            Assert.Null(FrameBinder.GetBindedFrame(page));
            Assert.Empty(FrameBinder.GetBindedViews(viewModel));
        }

        [Fact]
        public void LazyExtention_IsMadeAtTheFirstRequestOnly()
        {
            var viewModel = new TitledVM("Home");
            FrameBinder.Bind(new ContentPage(), viewModel);
            Assert.Empty(Probe.Made.OfType<LazyProbe>());

            var lazy = (Probe)viewModel.GetExtention<ILazyProbe>();
            Assert.Same(viewModel, lazy.ViewModel);
            // The second request returns the same instance instead of making another.
            Assert.Same(lazy, viewModel.GetExtention<ILazyProbe>());

            // Unbinding cleans up what was made and makes nothing that was not.
            var unused = new TitledVM("Unused");
            var unusedPage = new ContentPage();
            FrameBinder.Bind(unusedPage, unused);
            FrameBinder.Unbind(unusedPage);
            // Exactly one: the probe made at the request above; binding and unbinding the unused
            // view model made none.
            Assert.Single(Probe.Made.OfType<LazyProbe>());
        }

        [Fact]
        public void Resolve_GivesOneSharedInstance_UntilTheNextRun()
        {
            var toast = AppContext.Resolve<IToastService>();
            Assert.IsType<FormsToastService>(toast);
            Assert.Same(toast, AppContext.Resolve<IToastService>());
            // A service with no registration resolves to null instead of throwing.
            Assert.Null(AppContext.Resolve<IApplicationManager>());

            // Running with no modules clears the registrations, so the earlier toast service is
            // gone.
            Bootstrapper.Run();
            Assert.Null(AppContext.Resolve<IToastService>());
        }

        [Fact]
        public void Completion_RunsOnlyWithABundleThatHasOne()
        {
            var viewModel = new TitledVM("Home");
            var none = BundleHelper.CreateBundle(null, null);
            Assert.Null(none);
            // Without an inflate action or a completion there is no bundle, and this call on the
            // null bundle must return quietly.
            none.CallCompletionIfAvailable(viewModel);
            BundleHelper.CreateBundle(bundle => bundle["key"] = 1, null).CallCompletionIfAvailable(viewModel);

            (ExtendedPageVM, object) completed = default;
            BundleHelper.CreateBundle(bundle => bundle["key"] = 1, (vm, bundle) => completed = (vm, bundle["key"]))
                .CallCompletionIfAvailable(viewModel);
            // The completion received the same view model and the value that the inflate action
            // stored under "key".
            Assert.Equal((viewModel, 1), completed);
        }
    }
}
