/*
 * Adapts the core application, toast and navigation abstractions to Xamarin.Forms. The navigation
 * manager works on the main page's Navigation: the current page is the top of the modal stack,
 * else of the navigation stack, and its binding context is the current view model. Pushes and pops
 * run asynchronously and finish stack cleanup and bundle delivery in OnCompletedOnUI
 * continuations. Most calls also remove pages flagged weak, other than the page being shown, and
 * BundleHelper bundles carry arguments to a new page or back to the one that becomes current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SolmeTix.Extended.Core;
using Xamarin.Forms;
using Application=Xamarin.Forms.Application;

namespace SolmeTix.Extended.XamarinForms
{
    public class FormsApplicationManager : IApplicationManager
    {
        /// <summary>
        /// The cast throws if the running Application does not implement IApplicationView.
        /// </summary>
        public IApplicationView Application => (IApplicationView)Xamarin.Forms.Application.Current;
    }

    public class FormsToastService : IToastService
    {
        public void ShowSimpleNotification(string message)
        {
            // When there is no page view model or no SimpleInteractions, the message is dropped.
            SolmeTix.Extended.Core.AppContext.NavigationManager.CurrentPageVM?.SimpleInteractions?.ShowFastNotification(message);
        }
    }

    public class GlobalNavigationManager : IGlobalNavigationManager
    {
        Page Main => Application.Current.MainPage;
        INavigation MainNavigation => Main?.Navigation;

        /// <summary>
        /// A shown modal page takes precedence over the navigation stack.
        /// </summary>
        Page CurrentPage => MainNavigation?.ModalStack?.LastOrDefault() ?? MainNavigation?.NavigationStack?.LastOrDefault();
        /// <summary>
        /// Modal pages come first, then the navigation stack, each from bottom to top. FindPage and
        /// the removal helpers depend on this order, and enumerating throws if any page is not a
        /// BindableContentPage.
        /// </summary>
        IEnumerable<BindableContentPage> AllViews => MainNavigation?.ModalStack?.Concat(MainNavigation?.NavigationStack)?.Cast<BindableContentPage>();
        public INavigationManager CurrentManager => this;
        public INavigationManager ExternalManager => null;
        public ExtendedPageVM CurrentPageVM => CurrentPage?.BindingContext as ExtendedPageVM; // null if no page is shown
        public object CurrentView => CurrentPage;
        public int ViewsCount => AllViews.Count();

        public bool HasAnyView => CurrentView != null;

        /// <summary>
        /// Quits the whole application; the bundle argument plays no part.
        /// </summary>
        public void Close(Action<IPageVMBundle> inflateBundle = null)
        {
            Application.Current.Quit();
        }

        /// <summary>
        /// The first match in AllViews order wins, so for [A tagged x, B, A tagged y] with no tag,
        /// the A tagged x is returned.
        /// </summary>
        private BindableContentPage FindPage<T>(string vmTag) 
            where T: ExtendedPageVM
        {
            return AllViews?.FirstOrDefault(p => Check<T>(p, vmTag));
        }

        public object FindView<T>(string vmTag = null) where T : ExtendedPageVM, new()
            => FindPage<T>(vmTag);

        /// <summary>
        /// With a blank tag, any view model castable to T matches, subclasses included; otherwise
        /// Tag must also be equal.
        /// </summary>
        private bool Check<T>(Page page, string vmTag) where T: ExtendedPageVM
        {
            var vm = page.BindingContext as T;
            if (vmTag.IsNullOrWhiteSpace())
                return vm != null;

            return vm != null && vm.Tag == vmTag;
        }

        /// <summary>
        /// Weak pages other than the current one go first, so PopAsync removes the visible page.
        /// The page below gets the bundle through ReturnArguments only when inflateBundle was
        /// given.
        /// </summary>
        public void GoBack(Action<IPageVMBundle> inflateBundle = null, Action<ExtendedPageVM, IPageVMBundle> completion = null)
        {
            RemoveWeakPagesExceptThis(CurrentPage as BindableContentPage);
            var bundle = BundleHelper.CreateBundle(inflateBundle, completion);

            MainNavigation.PopAsync().OnCompletedOnUI(page =>
            {
                var current = CurrentPage?.GetViewModel();
                if (current == null) 
                    return;
                
                if (inflateBundle != null) 
                    current.ReturnArguments(bundle);
                bundle?.CallCompletionIfAvailable(current);
            });
        }

        /// <summary>
        /// Captures the current page, pushes the new one, then removes the captured page, so [A, B]
        /// becomes [A, C]; addToBackStack false makes the new page weak.
        /// </summary>
        public void GoBackAndShowView<T>(bool addToBackStack, TransitionStyle transitionStyle = null,
            Action<IPageVMBundle> inflateBundle = null, Action<ExtendedPageVM, IPageVMBundle> completion = null)
            where T : ExtendedPageVM, new()
        {
            RemoveWeakPagesExceptThis(CurrentPage as BindableContentPage);
            var current = CurrentPage;
            var newPage = FormsPageHelper.InstantiatePage<T>();
            newPage.Bundle = BundleHelper.CreateBundle(inflateBundle, completion);
            newPage.IsWeakPage = !addToBackStack;

            MainNavigation.PushAsync(newPage)
                .OnCompletedOnUI(() =>
                {
                    MainNavigation.RemovePage(current);
                });
        }

        /// <summary>
        /// Does nothing when no page matches T and vmTag.
        /// </summary>
        public void GoBackTo<T>(string vmTag = null, Action<IPageVMBundle> inflateBundle = null, Action<ExtendedPageVM, IPageVMBundle> completion = null)
            where T : ExtendedPageVM
        {
            RemoveWeakPagesExceptThis(CurrentPage as BindableContentPage);
            var backPage = FindPage<T>(vmTag);
            if (backPage == null) return;

            var bundle = BundleHelper.CreateBundle(inflateBundle, completion);

            // Pages above the target: for [A, B, C, D] going back to B this gives [C, D].
            var pagesAfterBack = AllViews
                .SkipWhile(p => p != backPage)
                .Skip(1)
                .ToArray();

            // All but the last are removed silently and the last is popped, giving one back
            // transition: C is removed, D popped, B current. If the target is already on top, the
            // array is empty and no bundle or completion is delivered.
            for (var i = 0; i < pagesAfterBack.Length; i++)
            {
                if (i == pagesAfterBack.Length - 1)
                {
                    MainNavigation.PopAsync().OnCompletedOnUI(() =>
                    {
                        var current = CurrentPage?.GetViewModel();
                        if (current == null)
                            return;

                        if (inflateBundle != null)
                            current.ReturnArguments(bundle);
                        bundle?.CallCompletionIfAvailable(current);
                    });
                }
                else
                {
                    MainNavigation.RemovePage(pagesAfterBack[i]);
                }
            }
        }

        /// <summary>
        /// The back page is found before the push, and the pages between it and the new page are
        /// removed after it: going back to A from [A, B, C] with new page N gives [A, B, C, N],
        /// then [A, N]. With no match, only weak-page cleanup runs.
        /// </summary>
        public void GoBackToAndShowView<BACK_TYPE, NEW_PAGE_TYPE>(bool addToBackStack, TransitionStyle transitionStyle = null, string vmTag = null, Action<IPageVMBundle> inflateBundle = null, Action<ExtendedPageVM, IPageVMBundle> completion = null)
            where NEW_PAGE_TYPE : ExtendedPageVM, new() 
            where BACK_TYPE : ExtendedPageVM
        {
            var backPage = FindPage<BACK_TYPE>(vmTag);
            var page = FormsPageHelper.InstantiatePage<NEW_PAGE_TYPE>();
            page.Bundle = BundleHelper.CreateBundle(inflateBundle, completion);
            page.IsWeakPage = !addToBackStack;

            MainNavigation.PushAsync(page)
                .OnCompletedOnUI(() =>
                {
                    if (backPage != null)
                    {
                        var pagesAfterBack = AllViews
                            .SkipWhile(p => p != backPage)
                            .Skip(1)
                            .TakeWhile(p => p != page)
                            .ToArray();
                        foreach (var v in pagesAfterBack)
                            MainNavigation.RemovePage(v);
                    }

                    RemoveWeakPagesExceptThis(page);
                });
        }

        public void GoBackToRoot(Action<IPageVMBundle> inflateBundle = null, Action<ExtendedPageVM, IPageVMBundle> completion = null)
        {
            var bundle = BundleHelper.CreateBundle(inflateBundle, completion);
            // Pops everything above the navigation root, whose view model then gets the bundle; no
            // separate weak-page cleanup runs here.
            MainNavigation.PopToRootAsync()
                .OnCompletedOnUI(() =>
                {
                    var current = CurrentPage?.GetViewModel();
                    if (current == null) return;
                    if (inflateBundle != null) current.ReturnArguments(bundle);
                    // The bundle is null when nothing was given; CallCompletionIfAvailable is an
                    // extension method and then does nothing.
                    bundle.CallCompletionIfAvailable(current);
                });
        }

        /// <summary>
        /// Always throws NotSupportedException.
        /// </summary>
        public void ShowDialogView<T>(TransitionStyle transitionStyle = null, Action<IPageVMBundle> inflateBundle = null, Action<ExtendedPageVM, IPageVMBundle> completion = null)
            where T : ExtendedPageVM, new()
        {
            throw new NotSupportedException("Dialog views are not supported.");
        }

        /// <summary>
        /// With KeepExistingView and a current view model already of type T, nothing is pushed;
        /// that view model gets the arguments and completion.
        /// </summary>
        public void ShowView<T>(NavParams navParameters = NavParams.StrongView,
            TransitionStyle transitionStyle = null, Action<IPageVMBundle> inflateBundle = null, Action<ExtendedPageVM, IPageVMBundle> completion = null)
            where T : ExtendedPageVM, new()
        {
            var current = CurrentPage;
            if (navParameters.HasFlag(NavParams.KeepExistingView)
                && current.GetViewModel() is T vm)
            {
                var bundle = BundleHelper.CreateBundle(inflateBundle, completion);
                if (bundle != null) vm.PassArguments(bundle);
                bundle?.CallCompletionIfAvailable(vm);
                return;
            }

            var page = FormsPageHelper.InstantiatePage<T>();
            page.IsWeakPage = !navParameters.HasFlag(NavParams.StrongView);
            page.Bundle = BundleHelper.CreateBundle(inflateBundle, completion);

            MainNavigation.PushAsync(page)
                .OnCompletedOnUI(() =>
                {
                    // DestroyLast leaves the new page alone on both stacks; otherwise only weak
                    // pages other than it are removed.
                    if (navParameters.HasFlag(NavParams.DestroyLast))
                        RemovePagesExceptThis(page);
                    else
                        RemoveWeakPagesExceptThis(page);
                });
        }
        
        /// <summary>
        /// Builds a page per entry but pushes only the last, so the user sees one transition. Each
        /// page's bundle carries only its entry's inflate action, and the completion argument plays
        /// no part.
        /// </summary>
        public void ShowViews(ShowInfo[] viewInfos, NavParams navParameters = NavParams.StrongView, TransitionStyle transitionStyle = null, Action<ExtendedPageVM, IPageVMBundle> completion = null)
        {
            RemoveWeakPagesExceptThis(CurrentPage as BindableContentPage);
            if (viewInfos.IsNullOrEmpty()) return;

            var pages = viewInfos.Select(info =>
            {
                var page = FormsPageHelper.InstantiatePage(info.ViewModelType);
                page.IsWeakPage = !navParameters.HasFlag(NavParams.StrongView);
                page.Bundle = BundleHelper.CreateBundle(info.InflateBundleAction, null);
                return page;
            }).ToArray();

            var lastPage = pages.Last();

            MainNavigation.PushAsync(lastPage)
                .OnCompletedOnUI(() =>
                {
                    if (navParameters.HasFlag(NavParams.DestroyLast))
                        RemovePagesExceptThis(lastPage);
                    else
                        RemoveWeakPagesExceptThis(lastPage);

                    // Inserts backward: for [X, Y, Z], Z is pushed, Y goes before Z and X before
                    // Y, leaving Z on top.
                    for (var i = pages.Length - 2; i >= 0; i--)
                    {
                        MainNavigation.InsertPageBefore(pages[i], lastPage);
                        lastPage = pages[i];
                    }
                });
        }
        
        /// <summary>
        /// AllViews is copied to an array because RemovePage changes the stacks it enumerates. A
        /// null page removes every weak page.
        /// </summary>
        private void RemoveWeakPagesExceptThis(BindableContentPage page)
        {
            var allPages = AllViews.ToArray();

            foreach (var it in allPages)
            {
                if (page != it && it.IsWeakPage)
                    MainNavigation.RemovePage(it);
            }
        }

        /// <summary>
        /// Every other page is removed, weak or not.
        /// </summary>
        private void RemovePagesExceptThis(BindableContentPage page)
        {
            var allPages = AllViews.ToArray();

            foreach (var it in allPages)
            {
                if (page != it)
                    MainNavigation.RemovePage(it);
            }
        }
    }
}
