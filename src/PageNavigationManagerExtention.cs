/*
 * Implements INavigationManager on top of the Xamarin.Forms navigation of the extended page.
 * Operations work on AllViews, the modal stack followed by the navigation stack. Most navigation
 * operations begin or end by dropping weak pages, those flagged IsWeakPage when pushed, so only
 * sticky pages survive the next navigation. New pages carry their arguments in a Bundle that the
 * page consumes when parented. Backward moves instead deliver the bundle, once the pop completes,
 * to the model that ends up on top, through ReturnArguments and the bundle's completion.
 */
using SolmeTix.Extended.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SolmeTix.Extended.XamarinForms
{
    /// <summary> 
    /// The Presentation Navigation Manager intercepts forms pages and their responses to ensure consistency of navigation.
    /// </summary>
    public class PageNavigationManagerExtention : PageExtention, INavigationManager
    {

        #region Private
        Page Main => Application.Current.MainPage;
        /// <summary>
        /// The navigation of the extended page; once the page has left it (popped), the main page's,
        /// so a pop's continuation still sees the pages that stay.
        /// </summary>
        INavigation Navigation => (Page?.Parent == null ? Main : Page)?.Navigation;
        /// <summary>
        /// Modal pages sit above the navigation stack, so the top modal page wins; the navigation
        /// stack's top is used only when no modal page exists.
        /// </summary>
        Page CurrentPage => Navigation?.ModalStack?.LastOrDefault() ?? Navigation?.NavigationStack?.LastOrDefault();
        /// <summary>
        /// Cast requires every page in both stacks to be a BindableContentPage; enumeration throws
        /// InvalidCastException otherwise.
        /// </summary>
        IEnumerable<BindableContentPage> AllViews => Navigation?.ModalStack?.Concat(Navigation?.NavigationStack)
                .Cast<BindableContentPage>();
        #endregion

        #region INavigationManager
        public INavigationManager CurrentManager => this;
        public INavigationManager ExternalManager => null;
        public ExtendedPageVM CurrentPageVM => CurrentPage?.BindingContext as ExtendedPageVM; // null if the binding context is another type
        public object CurrentView => CurrentPage;
        public int ViewsCount => AllViews.Count();
        public bool HasAnyView => CurrentView != null;
        #endregion

        #region Close()
        /// <summary>
        /// Quits the whole application; inflateBundle is not used.
        /// </summary>
        public void Close(Action<IPageVMBundle> inflateBundle = null) => Application.Current.Quit();

        #endregion

        #region FindView()
        BindableContentPage FindPage<T>(string vmTag) where T : ExtendedPageVM => AllViews?.FirstOrDefault(p => Check<T>(p, vmTag));

        public object FindView<T>(string vmTag = null) where T : ExtendedPageVM, new()
        {
            return FindPage<T>(vmTag);
        }

        /// <summary>
        /// A blank tag matches any page whose model is a T; otherwise the model's Tag must also
        /// equal vmTag. For pages with T models tagged "a" and "b", vmTag "b" finds the second one.
        /// FindPage returns the first match in AllViews order.
        /// </summary>
        bool Check<T>(Page page, string vmTag) where T : ExtendedPageVM
        {
            var viewModel = page.BindingContext as T;

            if (vmTag.IsNullOrWhiteSpace())
                return viewModel != null;

            return viewModel != null && viewModel.Tag == vmTag;
        }

        #endregion

        #region GoBack()
        public void GoBack(Action<IPageVMBundle> inflateBundle = null, Action<ExtendedPageVM, IPageVMBundle> completion = null)
        {
            // Weak pages other than the one being left are dropped first, so the pop lands on the
            // nearest remaining page.
            RemoveWeakPagesExceptThis(CurrentPage as BindableContentPage);

            var bundle = BundleHelper.CreateBundle(inflateBundle, completion);

            // After the pop the former parent is CurrentPage. It receives ReturnArguments only
            // when an inflate action was given, and the completion runs on the bundle, which is
            // null when neither action was supplied.
            Navigation.PopAsync().OnCompletedOnUI(page =>
            {
                var parentViewModel = CurrentPage?.GetViewModel();
                if (parentViewModel == null) return;

                if (inflateBundle != null) parentViewModel.ReturnArguments(bundle);

                bundle?.CallCompletionIfAvailable(parentViewModel);
            });
        }
        #endregion

        #region GoBackAndShowView()
        public void GoBackAndShowView<T>(bool addToBackStack, TransitionStyle transitionStyle = null, Action<IPageVMBundle> inflateBundle = null,
            Action<ExtendedPageVM, IPageVMBundle> completion = null) where T : ExtendedPageVM, new()
        {
            RemoveWeakPagesExceptThis(CurrentPage as BindableContentPage);

            // The old top page is captured before pushing so it can be removed afterwards, leaving
            // the new page in its place.
            var oldTopPage = CurrentPage;

            var newPage = FormsPageHelper.InstantiatePage<T>();
            newPage.Bundle = BundleHelper.CreateBundle(inflateBundle, completion);
            // Without addToBackStack the new page is weak, and the next navigation will remove it.
            newPage.IsWeakPage = !addToBackStack;

            Navigation.PushAsync(newPage).OnCompletedOnUI(() => Navigation.RemovePage(oldTopPage));
        }
        #endregion

        #region GoBackTo()
        public void GoBackTo<T>(string vmTag = null, Action<IPageVMBundle> inflateBundle = null, Action<ExtendedPageVM, IPageVMBundle> completion = null)
            where T : ExtendedPageVM
        {
            RemoveWeakPagesExceptThis(CurrentPage as BindableContentPage);

            var backPage = FindPage<T>(vmTag);
            if (backPage == null) return;

            var bundle = BundleHelper.CreateBundle(inflateBundle, completion);

            // Takes every page above backPage in AllViews order. For a stack A, B, C, D going back
            // to B, this is C, D: C is removed directly and only D is popped, so a single animated
            // pop reaches B. When backPage is already on top, the array is empty and neither
            // arguments nor completion are delivered.
            BindableContentPage[] pagesForRemove = AllViews?
                .SkipWhile(p => p != backPage)
                .Skip(1)
                .ToArray();

            for (int i = 0; i < pagesForRemove.Length; i++)
            {
                if (i == pagesForRemove.Length - 1)
                {
                    Navigation.PopAsync().OnCompletedOnUI(() =>
                    {
                        var parentViewModel = CurrentPage?.GetViewModel();
                        if (parentViewModel == null) return;

                        if (inflateBundle != null) parentViewModel.ReturnArguments(bundle);

                        bundle?.CallCompletionIfAvailable(parentViewModel);
                    });
                }
                else
                    Navigation.RemovePage(pagesForRemove[i]);
            }

        }
        #endregion

        #region GoBackToAndShowView()
        public void GoBackToAndShowView<BACK_TYPE, NEW_PAGE_TYPE>(bool addToBackStack, TransitionStyle transitionStyle = null, string vmTag = null, Action<IPageVMBundle> inflateBundle = null,
            Action<ExtendedPageVM, IPageVMBundle> completion = null)
          where BACK_TYPE : ExtendedPageVM
          where NEW_PAGE_TYPE : ExtendedPageVM, new()

          {
            // The target is looked up before pushing, and the pages above it up to the new page
            // are removed only after the push completes. For A, B, C going back to A with new page
            // D, the stack becomes A, B, C, D and then A, D.
            var backPage = FindPage<BACK_TYPE>(vmTag);

            var page = FormsPageHelper.InstantiatePage<NEW_PAGE_TYPE>();
            page.Bundle = BundleHelper.CreateBundle(inflateBundle, completion);
            page.IsWeakPage = !addToBackStack;

            Navigation.PushAsync(page).OnCompletedOnUI(() =>
            {
                if (backPage != null)
                    foreach (var other in AllViews.SkipWhile(p => p != backPage).Skip(1).TakeWhile(p => p != page).ToArray())
                        Navigation.RemovePage(other);

                RemoveWeakPagesExceptThis(page);
            });
        }
        #endregion

        #region GoBackToRoot()
        public void GoBackToRoot(Action<IPageVMBundle> inflateBundle = null, Action<ExtendedPageVM, IPageVMBundle> completion = null)
        {
            var bundle = BundleHelper.CreateBundle(inflateBundle, completion);

            // After popping to root, the root page's model gets the returned arguments and the
            // completion.
            Navigation.PopToRootAsync().OnCompletedOnUI(() =>
            {
                var parentViewModel = CurrentPage?.GetViewModel();
                if (parentViewModel == null) return;

                if (inflateBundle != null)  parentViewModel.ReturnArguments(bundle);

                bundle.CallCompletionIfAvailable(parentViewModel);
            });
        }
        #endregion

        #region ShowView()
        public void ShowView<T>(NavParams navParameters = NavParams.Weak, TransitionStyle transitionStyle = null,
            Action<IPageVMBundle> inflateBundle = null, Action<ExtendedPageVM, IPageVMBundle> completion = null)
            where T : ExtendedPageVM, new()
        {
            // Without the SingleTop flag, a top page whose model is already a T is reused: it gets
            // the arguments and completion, and nothing is pushed.
            var currentPage = CurrentPage;

            // if does not cointain SingleTopFlag
            if (!navParameters.HasFlag(NavParams.SingleTop))
            {
                // Trying to provide required T-type ViewModel from TopPage
                if (currentPage.GetViewModel() is T topViewModel)
                {
                    var bundle = BundleHelper.CreateBundle(inflateBundle, completion);

                    if (bundle != null) topViewModel.PassArguments(bundle);
                    if (bundle != null) bundle.CallCompletionIfAvailable(topViewModel);

                    return;
                }
            }

            // New page for return its VM
            var page = FormsPageHelper.InstantiatePage<T>();
            // bundle for arguments and completion
            page.IsWeakPage = !navParameters.HasFlag(NavParams.Sticky);
            // The page consumes this bundle itself in OnParentSet, after it is pushed.
            page.Bundle = BundleHelper.CreateBundle(inflateBundle, completion);

            // Push page and remove if there is Single flag
            Navigation.PushAsync(page).OnCompletedOnUI(() =>
            {
                // SingleTask clears every other page once the push completes; otherwise only weak
                // pages other than the new one are removed.
                if (navParameters.HasFlag(NavParams.SingleTask))
                    RemovePagesExceptThis(page);
                else
                    RemoveWeakPagesExceptThis(page);
            });
        }
        #endregion

        #region ShowViews()
        public void ShowViews(ShowInfo[] viewInfos, NavParams navParameters = NavParams.Weak, TransitionStyle transitionStyle = null, Action<ExtendedPageVM, IPageVMBundle> completion = null)
        {
            RemoveWeakPagesExceptThis(CurrentPage as BindableContentPage);

            // The weak-page cleanup above runs even when viewInfos is null or empty.
            if (viewInfos.IsNullOrEmpty()) return;

            var pages = viewInfos.Select(info =>
            {
                var page = FormsPageHelper.InstantiatePage(info.ViewModelType);
                page.IsWeakPage = !navParameters.HasFlag(NavParams.Sticky);
                // Each page gets its own bundle, which holds only that page's arguments.
                page.Bundle = BundleHelper.CreateBundle(info.InflateBundleAction, null);
                return page;
            }).ToArray();

            var lastPage = pages.Last();

            Navigation.PushAsync(lastPage).OnCompletedOnUI(() =>
            {
                if (navParameters.HasFlag(NavParams.SingleTask))
                    RemovePagesExceptThis(lastPage);
                else
                    RemoveWeakPagesExceptThis(lastPage);

                // Only the last page is pushed; the others are inserted beneath it in reverse so
                // the stack keeps array order. For P0, P1, P2: push P2, insert P1 before P2, then
                // P0 before P1. The cleanup runs before the insertions, so the inserted pages stay
                // until a later navigation.
                for (int i = pages.Length - 2; i >= 0; i--)
                {
                    Navigation.InsertPageBefore(pages[i], lastPage);
                    lastPage = pages[i];
                }
            });
        }
        #endregion

        // Remove weak pages with or without this page (tricky)
        #region RemovePages...()
        void RemoveWeakPagesExceptThis(BindableContentPage page)
        {
            // The stacks are copied first because RemovePage changes them during the loop. When
            // page is null, as when the current page is not a BindableContentPage, every weak page
            // is removed.
            foreach (var other in AllViews.ToArray()) // create a copy of views
                if (page != other)
                    if (other.IsWeakPage)
                        Navigation.RemovePage(other);
        }
        void RemovePagesExceptThis(BindableContentPage page)
        {
            // Removes every page except the given one, whether weak or sticky.
            foreach (var other in AllViews.ToArray())
                if (page != other)
                    Navigation.RemovePage(other);
        }
        #endregion
    }
}
