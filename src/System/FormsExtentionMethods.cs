/*
 * Reads a page's BindingContext as a view model; the as cast yields null when the context is of
 * another type.
 */
using SolmeTix.Extended.Core;
using Xamarin.Forms;


namespace System
{
    public static class FormsExtentionMethods
    {
        public static ExtendedPageVM GetViewModel(this Page page) => page.BindingContext as ExtendedPageVM;
        public static T GetViewModel<T>(this Page page) where T : ExtendedPageVM => page.BindingContext as T;
    }
}
