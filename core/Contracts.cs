/*
 * Declares the navigation, notification, toast, application and keyboard contracts that view
 * models and platform code share. Every navigation call takes an optional inflateBundle, which
 * gets an IPageVMBundle to fill with string-keyed arguments, and an optional completion with the
 * same signature as IPageVMBundle.Completion. NavParams values are bit flags meant to be combined.
 */
using System;
using System.Threading.Tasks;

namespace SolmeTix.Extended.Core
{
    /// <summary> How a navigation is animated; the managers take it and ignore it </summary>
    public class TransitionStyle { }

    /// <summary>
    /// The two managers name the same flags differently: a page that stays in the back stack is Sticky or
    /// StrongView, a navigation that removes every other page is SingleTask or DestroyLast.
    /// </summary>
    [Flags]
    public enum NavParams
    {
        /// <summary>
        /// Zero sets no bit, so a test such as (value &amp; Weak) != 0 is always false; compare
        /// with == Weak instead.
        /// </summary>
        Weak = 0,
        Sticky = 1,
        /// <summary>
        /// An alias of Sticky with the same bit, so Sticky | SingleTop (3) also tests true for
        /// StrongView.
        /// </summary>
        StrongView = Sticky,
        SingleTop = 2,
        SingleTask = 4,
        DestroyLast = SingleTask,
        /// <summary>
        /// The fourth bit, so each of the four distinct flags can be combined freely, up to 15.
        /// </summary>
        KeepExistingView = 8,
    }

    /// <summary> One page of ShowViews </summary>
    public class ShowInfo
    {
        public Type ViewModelType { get; set; }
        /// <summary>
        /// Runs on that page's bundle, as inflateBundle does for a single navigation.
        /// </summary>
        public Action<IPageVMBundle> InflateBundleAction { get; set; }
    }

    public interface INavigationManager
    {
        INavigationManager CurrentManager { get; }
        INavigationManager ExternalManager { get; }
        ExtendedPageVM CurrentPageVM { get; }
        object CurrentView { get; }
        int ViewsCount { get; }
        bool HasAnyView { get; }

        void Close(Action<IPageVMBundle> inflateBundle = null);

        /// <summary>
        /// The new() constraint lets code create the view model with new T(); GoBackTo and
        /// BACK_TYPE do not require it.
        /// </summary>
        object FindView<T>(string vmTag = null) where T : ExtendedPageVM, new();

        void GoBack(Action<IPageVMBundle> inflateBundle = null, Action<ExtendedPageVM, IPageVMBundle> completion = null);

        void GoBackAndShowView<T>(bool addToBackStack, TransitionStyle transitionStyle = null, Action<IPageVMBundle> inflateBundle = null,
            Action<ExtendedPageVM, IPageVMBundle> completion = null) where T : ExtendedPageVM, new();

        void GoBackTo<T>(string vmTag = null, Action<IPageVMBundle> inflateBundle = null, Action<ExtendedPageVM, IPageVMBundle> completion = null)
            where T : ExtendedPageVM;

        void GoBackToAndShowView<BACK_TYPE, NEW_PAGE_TYPE>(bool addToBackStack, TransitionStyle transitionStyle = null, string vmTag = null,
            Action<IPageVMBundle> inflateBundle = null, Action<ExtendedPageVM, IPageVMBundle> completion = null)
            where BACK_TYPE : ExtendedPageVM
            where NEW_PAGE_TYPE : ExtendedPageVM, new();

        void GoBackToRoot(Action<IPageVMBundle> inflateBundle = null, Action<ExtendedPageVM, IPageVMBundle> completion = null);

        void ShowView<T>(NavParams navParameters = NavParams.Weak, TransitionStyle transitionStyle = null,
            Action<IPageVMBundle> inflateBundle = null, Action<ExtendedPageVM, IPageVMBundle> completion = null)
            where T : ExtendedPageVM, new();

        void ShowViews(ShowInfo[] viewInfos, NavParams navParameters = NavParams.Weak, TransitionStyle transitionStyle = null,
            Action<ExtendedPageVM, IPageVMBundle> completion = null);
    }

    /// <summary>
    /// AppContext.NavigationManager resolves this type from the composition, so a module must
    /// register it or that property returns null.
    /// </summary>
    public interface IGlobalNavigationManager : INavigationManager { }

    /// <summary> A question or message shown to the user, and its answer </summary>
    public interface INotification<T>
    {
        /// <summary>
        /// Program awaits this task to get the user's choice before navigating.
        /// </summary>
        Task<T> WaitForResult();
        void Close();
    }

    public enum NotificationResult { Ok, Denied, Cancel }

    public interface ISimpleInteractions
    {
        /// <summary>
        /// Program passes "No" as the cancel title and "Yes" as the accept title, then tests the
        /// result against Ok.
        /// </summary>
        INotification<NotificationResult> AskUser(string message, string title = null, string cancelButtonTitle = null, string acceptButtonTitle = null);
        INotification<bool?> ShowError(string message, string title = null, string acceptButtonTitle = null);
        /// <summary>
        /// Uses the Void struct as its result type, because this notification carries no value.
        /// </summary>
        INotification<Void> ShowFastNotification(string message, string title = null);
        INotification<bool?> ShowWarning(string message, string title = null, string acceptButtonTitle = null);
    }

    public interface IToastService
    {
        void ShowSimpleNotification(string message);
    }

    public interface IApplicationView
    {
        /// <summary>
        /// The tests expect a FormsDefaultKeyboardFrame here.
        /// </summary>
        IKeyboardFrame InitializeKeyboard();
    }

    public interface IApplicationManager
    {
        IApplicationView Application { get; }
    }

    /// <summary> The focused input frame and whether it is being edited </summary>
    public interface IKeyboardFrame : IFrame
    {
        IFrame FocusedFrame { get; set; }
        bool Editing { get; set; }
        event Action<ITextEditorFrame, EditorRequestType> ActionRequested;
    }

    public interface ITextEditorFrame : IFrame { }

    public enum EditorRequestType { }
}
