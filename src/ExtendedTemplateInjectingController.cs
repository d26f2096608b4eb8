/*
 * Gives a ListView that is bound to an item-list frame a template selector as its ItemTemplate.
 */
using SolmeTix.Extended.Core;
using System;
using Xamarin.Forms;

namespace SolmeTix.Extended.XamarinForms
{
    /// <summary>
    /// Binds ItemsSourceFrame.ItemTemplate and the ItemTemplate of ListView (with RecycledElement caching).
    /// </summary>
    [RunsBeforeAll]
    public class ExtendedTemplateInjectingController : BindingController<ListView, IListFrameOut<ExtendedItemVM>>
    {

        /// <summary>
        /// One selector instance is shared by every ListView this controller binds.
        /// </summary>
        static readonly ExtendedDataTemplateSelector TemplateSelector = new ExtendedDataTemplateSelector();

        /// <summary>
        /// Binding is skipped when the ListView already has an ItemTemplate, so a template set in
        /// XAML is kept.
        /// </summary>
        protected override bool CanBind => View.ItemTemplate == null;

        protected override void Bind()
        {
            // Only the RetainElement strategy is refused; binding then throws instead of setting
            // the selector.
            if (View.CachingStrategy == ListViewCachingStrategy.RetainElement)
            {
                throw new Exception("ListView must have CachingStrategy=\"RecycleElement\" in xaml");
            }

            View.ItemTemplate = TemplateSelector;
        }
    }
}
