/*
 * Tests INavigationManager against the Xamarin.Forms navigation stack of a running TestApp. Start
 * opens the app on HomeVM's page and returns either the global manager or the one extended onto
 * that view model, so the theory tests run each case against both. Each RecordingVM titles itself
 * with its type name, which lets Stack print the whole navigation stack as one string to compare.
 * The tests cover bundles and completions passed in both directions, the NavParams flags that
 * decide which pages stay, and finding or returning to pages by type and tag.
 */
using System;
using System.Linq;
using SolmeTix.Extended.Core;
using Stubs;
using Xamarin.Forms;
using Xunit;
using AppContext = SolmeTix.Extended.Core.AppContext;

namespace SolmeTix.Extended.XamarinForms.Tests
{
    public class NavigationTests
    {
        /// <summary> Starts the app on HomeVM's page and gives that view model's navigation manager, or the global one </summary>
        static INavigationManager Start(bool global = false)
        {
            TestApp.Start(typeof(HomeVM));
            // The per-view-model manager is reached as an extension on the view model of the
            // current page.
            return global ? AppContext.NavigationManager : AppContext.NavigationManager.CurrentPageVM.GetExtention<INavigationManager>();
        }

        /// <summary>
        /// Page titles from bottom to top, such as "HomeVM AlphaVM".
        /// </summary>
        static string Stack => string.Join(" ", Application.Current.MainPage.Navigation.NavigationStack.Select(page => page.Title));

        /// <summary>
        /// Index 0 is the bottom page, so 1 is the first page shown above HomeVM.
        /// </summary>
        static RecordingVM ViewModelAt(int index) => (RecordingVM)Application.Current.MainPage.Navigation.NavigationStack[index].BindingContext;

        /// <summary>
        /// Stores number under "n", so each shown view model can be identified by what it was
        /// passed.
        /// </summary>
        static ShowInfo Info<T>(int number) => new ShowInfo { ViewModelType = typeof(T), InflateBundleAction = bundle => bundle["n"] = number };

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ShowView_ThenGoBack_CarriesArgumentsAndCompletionsBothWays(bool global)
        {
            var navigation = Start(global);
            var home = (HomeVM)navigation.CurrentPageVM;
            ExtendedPageVM shown = null, reached = null;

            navigation.ShowView<AlphaVM>(inflateBundle: bundle => bundle["question"] = "q", completion: (viewModel, bundle) => shown = viewModel);
            var alpha = (AlphaVM)navigation.CurrentPageVM;
            Assert.Same(alpha, shown);
            Assert.Equal("q", alpha.Passed["question"]);
            Assert.Equal("HomeVM AlphaVM", Stack);

            (global ? navigation : alpha.GetExtention<INavigationManager>()).GoBack(bundle => bundle["answer"] = 42, (viewModel, bundle) => reached = viewModel);
            Assert.Same(home, reached);
            Assert.Equal(42, home.Returned["answer"]);
            Assert.Equal("HomeVM", Stack);
        }

        [Fact]
        public void ShowView_DropsWeakPages_KeepsSticky_ReusesTheTop_UnlessSingleTop_SingleTaskLeavesOnlyTheNew()
        {
            var navigation = Start();
            navigation.ShowView<AlphaVM>();
            navigation.ShowView<BetaVM>(NavParams.Sticky);
            // AlphaVM, shown without Sticky, was dropped once BetaVM was shown over it.
            Assert.Equal("HomeVM BetaVM", Stack);

            var beta = (BetaVM)navigation.CurrentPageVM;
            // Showing the type already on top reuses that view model and passes it the new bundle.
            navigation.ShowView<BetaVM>(inflateBundle: bundle => bundle["again"] = true);
            Assert.Same(beta, navigation.CurrentPageVM);
            Assert.Equal(true, beta.Passed["again"]);
            // SingleTop forces a new page even though BetaVM is already on top.
            navigation.ShowView<BetaVM>(NavParams.SingleTop | NavParams.Sticky);
            Assert.Equal("HomeVM BetaVM BetaVM", Stack);

            // SingleTask clears every other page, the root included.
            navigation.ShowView<AlphaVM>(NavParams.SingleTask);
            Assert.Equal("AlphaVM", Stack);
        }

        [Fact]
        public void ShowViews_PushesTheLast_AndInsertsTheOthersBelowInOrder()
        {
            var navigation = Start();
            navigation.ShowViews(new[] { Info<AlphaVM>(1), Info<BetaVM>(2), Info<DetailVM>(3) });

            Assert.Equal("HomeVM AlphaVM BetaVM DetailVM", Stack);
            Assert.Equal(new object[] { 1, 2, 3 }, Enumerable.Range(1, 3).Select(i => ViewModelAt(i).Passed["n"]));
            // The lower pages are inserted without being displayed, so BetaVM's title is never
            // written to the output.
            Assert.DoesNotContain("[BetaVM]", TestApp.Output.ToString());
        }

        [Fact]
        public void GoBackTo_ByTagOrType_RemovesThePagesBetween_AndFindsViews()
        {
            var navigation = Start();
            navigation.ShowView<AlphaVM>(NavParams.Sticky);
            navigation.ShowView<BetaVM>(NavParams.Sticky);
            // The completion tags this second AlphaVM, which is how FindView and GoBackTo find it
            // later.
            navigation.ShowView<AlphaVM>(NavParams.Sticky | NavParams.SingleTop, completion: (viewModel, bundle) => viewModel.Tag = "second");
            navigation.ShowView<DetailVM>(NavParams.Sticky);
            Assert.Equal(5, navigation.ViewsCount);
            Assert.True(navigation.HasAnyView);
            Assert.Same(navigation.CurrentPageVM, ((Page)navigation.CurrentView).BindingContext);
            Assert.Same(ViewModelAt(3), ((Page)navigation.FindView<AlphaVM>("second")).BindingContext);
            // Without a tag, FindView returns the AlphaVM at index 1 rather than the one at index
            // 3.
            Assert.Same(ViewModelAt(1), ((Page)navigation.FindView<AlphaVM>()).BindingContext);

            ExtendedPageVM reached = null;
            navigation.GoBackTo<AlphaVM>("second", bundle => bundle["back"] = 1, (viewModel, bundle) => reached = viewModel);
            // Only the DetailVM page above the tagged AlphaVM is removed, and that view model gets
            // the returned bundle.
            Assert.Equal("HomeVM AlphaVM BetaVM AlphaVM", Stack);
            Assert.Equal("second", reached.Tag);
            Assert.Equal(1, ((AlphaVM)reached).Returned["back"]);

            navigation.GoBackTo<AlphaVM>();
            // Without a tag, this goes back to the AlphaVM at index 1 and removes BetaVM and the
            // tagged one.
            Assert.Equal("HomeVM AlphaVM", Stack);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GoBackAndShowView_ReplacesTheTop_GoBackToAndShowView_ThePagesAboveTheTarget(bool global)
        {
            var navigation = Start(global);
            navigation.ShowView<AlphaVM>(NavParams.Sticky);
            // The current AlphaVM is replaced, so the stack stays at two pages.
            navigation.GoBackAndShowView<BetaVM>(true);
            Assert.Equal("HomeVM BetaVM", Stack);

            navigation.ShowView<AlphaVM>(NavParams.Sticky);
            // Every page above HomeVM is removed before DetailVM is pushed.
            navigation.GoBackToAndShowView<HomeVM, DetailVM>(true);
            Assert.Equal("HomeVM DetailVM", Stack);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GoBackToRoot_ReturnsArgumentsOnlyWhenGiven(bool global)
        {
            var navigation = Start(global);
            var home = (HomeVM)navigation.CurrentPageVM;
            navigation.ShowView<AlphaVM>(NavParams.Sticky);
            navigation.ShowView<BetaVM>(NavParams.Sticky);
            navigation.GoBackToRoot();
            Assert.Equal("HomeVM", Stack);
            // With no inflate action, home receives no returned bundle.
            Assert.Null(home.Returned);

            ExtendedPageVM reached = null;
            navigation.ShowView<AlphaVM>(NavParams.Sticky);
            navigation.GoBackToRoot(bundle => bundle["root"] = true, (viewModel, bundle) => reached = viewModel);
            Assert.Same(home, reached);
            Assert.Equal(true, home.Returned["root"]);
        }

        [Fact]
        public void Close_QuitsTheApp()
        {
            Start().Close();
            // The platform records that the app quit.
            Assert.True(FormsPlatform.HasQuit);
        }

        [Fact]
        public void Global_StrongViewStays_KeepExistingViewReuses_DestroyLastLeavesOnlyTheNew()
        {
            var navigation = Start(global: true);
            navigation.ShowView<AlphaVM>(NavParams.StrongView);
            navigation.ShowView<AlphaVM>(NavParams.StrongView);
            // Both StrongView pages stay, even with the same type on top.
            Assert.Equal("HomeVM AlphaVM AlphaVM", Stack);

            var alpha = (AlphaVM)navigation.CurrentPageVM;
            // KeepExistingView reuses the current AlphaVM and passes it the bundle instead of
            // pushing a new page.
            navigation.ShowView<AlphaVM>(NavParams.KeepExistingView, inflateBundle: bundle => bundle["kept"] = 1);
            Assert.Same(alpha, navigation.CurrentPageVM);
            Assert.Equal(1, alpha.Passed["kept"]);

            navigation.ShowView<BetaVM>(NavParams.DestroyLast);
            // DestroyLast leaves only the new page.
            Assert.Equal("BetaVM", Stack);
        }

        [Fact]
        public void Global_CurrentPageVM_IsNullWithNoPageShown()
        {
            TestApp.Start();
            // With no root view model no page is shown, so the global manager has no current view
            // model.
            Assert.Null(AppContext.NavigationManager.CurrentPageVM);
        }
    }
}
