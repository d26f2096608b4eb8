/*
 * Chooses a cell template for each item by its view model's layout view name, building one
 * template per name and caching it in a static dictionary shared by every selector instance.
 */
using System.Collections.Generic;
using SolmeTix.Extended.Core;
using Xamarin.Forms;

namespace SolmeTix.Extended.XamarinForms
{
    public class ExtendedDataTemplateSelector : DataTemplateSelector
    {
        static readonly Dictionary<string, DataTemplate> _templates = new Dictionary<string, DataTemplate>();

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Each item must be an ExtendedItemVM, or the cast throws.
            var itemVm = (ExtendedItemVM)item;
            var layoutName = itemVm.GetLayoutViewName();

            if (_templates.TryGetValue(layoutName, out var template)) return template;
            return _templates[layoutName] = new DataTemplate(() => FormsPageHelper.InstantiateViewWithPrefix(layoutName, "Cell"));
        }
    }
}
