using System;
using System.Collections.Generic;
using System.Linq;

namespace SolmeTix.Extended.Core
{
    public enum FrameState { Started, Sleeping }

    /// <summary> The view model of the application </summary>
    public class ApplicationVM : Frame
    {
        public FrameState State { get; private set; }

        public void SetState(FrameState state)
        {
            State = state;
            FirePropertyChanged(nameof(State));
        }
    }

    /// <summary> A frame holding a text, such as a page title </summary>
    public class TextFrame : Frame
    {
        string _text;

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                FirePropertyChanged(nameof(Text));
            }
        }
    }

    /// <summary> The view model of a page </summary>
    public abstract class ExtendedPageVM : Frame
    {
        public string Tag { get; set; }

        /// <summary> Null unless the view model sets it </summary>
        public TextFrame Title { get; protected set; }

        public bool IsOnScreen { get; private set; }

        public virtual void OnResume()
        {
            IsOnScreen = true;
            FirePropertyChanged(nameof(IsOnScreen));
        }

        public virtual void OnPause()
        {
            IsOnScreen = false;
            FirePropertyChanged(nameof(IsOnScreen));
        }

        public ISimpleInteractions SimpleInteractions => GetExtention<ISimpleInteractions>();

        /// <summary> Receives the arguments of the navigation that shows this view model </summary>
        public virtual void PassArguments(IPageVMBundle bundle) { }

        /// <summary> Receives the arguments of a page that went back to this view model </summary>
        public virtual void ReturnArguments(IPageVMBundle bundle) { }

        /// <summary> True when the view model handled the back button itself </summary>
        public virtual bool HandleBackPressed() => false;
    }

    /// <summary> The view model of a list item, shown by the cell of its layout </summary>
    public abstract class ExtendedItemVM : Frame
    {
        public virtual string GetLayoutViewName() => PageHelper.GetPageViewModelName(GetType());
    }

    public interface IListFrameOut<out T> : IEnumerable<T> { }

    /// <summary> The arguments of a navigation and the completion that runs after it </summary>
    public interface IPageVMBundle : IDictionary<string, object>
    {
        Action<ExtendedPageVM, IPageVMBundle> Completion { get; }

        void SetCompletion(Action<ExtendedPageVM, IPageVMBundle> completion);
    }

    public static class PageVMBundleExtentionMethods
    {
        /// <summary> Runs the completion when there are a bundle and a completion </summary>
        public static void CallCompletionIfAvailable(this IPageVMBundle bundle, ExtendedPageVM viewModel)
            => bundle?.Completion?.Invoke(viewModel, bundle);
    }

    class PageVMBundle : Dictionary<string, object>, IPageVMBundle
    {
        public Action<ExtendedPageVM, IPageVMBundle> Completion { get; private set; }

        public void SetCompletion(Action<ExtendedPageVM, IPageVMBundle> completion) => Completion = completion;
    }

    public static class PageHelper
    {
        public static IPageVMBundle CreateBundle() => new PageVMBundle();

        /// <summary> The type's name less a trailing "VM": LoginVM gives "Login" </summary>
        public static string GetPageViewModelName(Type viewModelType)
        {
            var name = viewModelType.Name;
            return name.EndsWith("VM") ? name.Substring(0, name.Length - 2) : name;
        }

        public static string GetPageViewModelName<T>() => GetPageViewModelName(typeof(T));

        /// <summary> The loaded type named name + signature, ignoring case: "Login" + "page" finds LoginPage </summary>
        public static Type FindPageViewType(string name, string signature) => FindType(name + signature);

        /// <summary> The loaded type named prefix + "_" + name, ignoring case: "Cell_Item" </summary>
        public static Type FindAbstractViewType(string name, string prefix) => FindType(prefix + "_" + name);

        static Type FindType(string typeName)
            => AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(assembly => assembly.GetTypes())
                .FirstOrDefault(type => string.Equals(type.Name, typeName, StringComparison.OrdinalIgnoreCase));
    }
}
