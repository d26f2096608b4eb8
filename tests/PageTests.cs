/*
 * Tests BindableContentPage and FormsPageHelper within a running TestApp: how a shown page creates
 * and binds its view model, passes it arguments, and runs the completion after that; how changing
 * the binding context moves the binding; how the back button defers to the view model; and how a
 * page is found for a view model type, first as a compiled page class, then as embedded XAML.
 * Navigation is the global manager, and each test restarts the app first.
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
    public class PageTests
    {
        static INavigationManager Navigation => AppContext.NavigationManager;

        [Fact]
        public void ShownPage_MakesItsViewModelOnce_PassesArguments_Binds_ThenCompletes()
        {
            TestApp.Start(typeof(HomeVM));
            var home = (HomeVM)Navigation.CurrentPageVM;
            string titleAtCompletion = null;

            // The completion reads the title of the bound page, showing that binding is finished
            // before completion runs.
            home.GetExtention<INavigationManager>().ShowView<DetailVM>(inflateBundle: bundle => bundle["id"] = 7,
                completion: (viewModel, bundle) => titleAtCompletion = ((Page)FrameBinder.GetBindedViews(viewModel).Single()).Title);

            var page = (BindableContentPage)Navigation.CurrentView;
            var detail = Assert.IsType<DetailVM>(page.ViewModel);
            Assert.Equal(7, detail.Passed["id"]);
            Assert.Equal("DetailVM", titleAtCompletion);
            Assert.NotNull(detail.SimpleInteractions);
            // Displaying the page writes its title in square brackets to the output.
            Assert.Contains("[DetailVM]", TestApp.Output.ToString());
            detail.Title.Text = "Renamed";
            Assert.Equal("Renamed", page.Title);
            Assert.True(detail.IsOnScreen);
            Assert.False(home.IsOnScreen);

            Navigation.GoBack();
            // Going back does not detach the view model from the page it was shown on.
            Assert.Same(detail, page.ViewModel);
            Assert.True(home.IsOnScreen);
            Assert.False(detail.IsOnScreen);
        }

        [Fact]
        public void NewBindingContext_ReleasesTheOldBinding_NullLeavesItUnbound()
        {
            TestApp.Start(typeof(HomeVM));
            var page = (BindableContentPage)Navigation.CurrentView;
            var old = page.ViewModel;

            var replacement = new HomeVM { Tag = "replacement" };
            page.ViewModel = replacement;
            // Setting a new view model removes the extensions from the old one.
            Assert.Null(old.GetExtention<INavigationManager>());
            Assert.NotNull(replacement.GetExtention<INavigationManager>());
            Assert.Same(replacement, FrameBinder.GetBindedFrame(page));

            // A null binding context unbinds the page and leaves it unbound.
            page.BindingContext = null;
            Assert.Null(FrameBinder.GetBindedFrame(page));
            Assert.Null(replacement.GetExtention<INavigationManager>());

            // A page class marked [IgnoreBindingInject] gets its view model but no binding.
            Navigation.ShowView<IgnoredVM>();
            var ignored = Assert.IsType<IgnoredPage>(Navigation.CurrentView);
            Assert.IsType<IgnoredVM>(ignored.ViewModel);
            Assert.Null(FrameBinder.GetBindedFrame(ignored));
        }

        [Fact]
        public void BackButton_AsksTheViewModel_WhoseAnswerDecides()
        {
            TestApp.Start(typeof(HomeVM));
            Navigation.ShowView<DetailVM>();
            var detail = (DetailVM)Navigation.CurrentPageVM;

            detail.HandlesBack = true;
            // A view model that handles the back press makes Back return true, and the page stays.
            Assert.True(FormsPlatform.Back());
            Assert.Same(detail, Navigation.CurrentPageVM);

            detail.HandlesBack = false;
            // When the view model declines, the press goes back to HomeVM.
            FormsPlatform.Back();
            Assert.IsType<HomeVM>(Navigation.CurrentPageVM);
        }

        [Fact]
        public void PageWithoutViewModelType_Throws()
        {
            TestApp.Start();
            var e = Assert.Throws<Exception>(() => new BindableContentPage().WrapInNavigation());
            Assert.Equal("You should set ProvidedViewModelType for your BindableContentPage", e.Message);
        }

        [Fact]
        public void InstantiatePage_TakesTheCompiledPage_ElseTheEmbeddedXamlOfThatName()
        {
            TestApp.Start();

            // A compiled page class is found for HomeVM and is given HomeVM as its view model
            // type.
            var home = FormsPageHelper.InstantiatePage<HomeVM>();
            Assert.IsType<HomePage>(home);
            Assert.Equal(typeof(HomeVM), home.ProvidedViewModelType);

            // DetailVM has no page class, so a plain BindableContentPage is built from
            // Detail.xaml: the name drops "VM" and adds ".xaml".
            var detail = FormsPageHelper.InstantiatePage(typeof(DetailVM));
            Assert.Equal(typeof(BindableContentPage), detail.GetType());
            Assert.Equal(typeof(DetailVM), detail.ProvidedViewModelType);
            Assert.Equal("Detail from xaml", ((Label)detail.Content).Text);
            Assert.Equal("Detail from xaml", ((Label)FormsPageHelper.InstantiatePage("Detail").Content).Text);

            // ListVM would need List.xaml; with neither that nor a page class, instantiation
            // throws.
            var e = Assert.Throws<Exception>(() => FormsPageHelper.InstantiatePage<ListVM>());
            Assert.Equal("There is no resource with name List.xaml", e.Message);
        }
    }
}
