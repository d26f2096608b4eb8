/*
 * Base page extension that holds the extended page from OnExtended until CleanUp clears it, so
 * subclasses reach it through Page.
 */
using SolmeTix.Extended.Core;
using Xamarin.Forms;

namespace SolmeTix.Extended.XamarinForms
{
    public abstract class PageExtention : IPageExtention
    {
        protected Page Page { get; private set; }

        public virtual void OnExtended(Page view, ExtendedPageVM viewModel) => Page = view;

        public virtual void CleanUp()
        {
            Page = null;
        }
    }
}
