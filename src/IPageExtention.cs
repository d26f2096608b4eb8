using SolmeTix.Extended.Core;
using Xamarin.Forms;


namespace SolmeTix.Extended.XamarinForms
{
    /// <summary>
    /// Activatable navigation extentions.
    /// It's useful if you need to do something global for some kind of screens that shares out a part of application.
    /// </summary>
    public interface IPageExtention : IExtention
    {
        /// <summary>
        /// Extends view on it's loading.
        /// </summary>
        void OnExtended(Page view, ExtendedPageVM viewModel);
    }
}
