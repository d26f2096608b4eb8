/*
 * A binding controller that subscribes to a VisualElement's Focused event on Bind and publishes an
 * ElementFocusedGlobalMessage carrying that element each time it gains focus. Unbind removes the
 * handler before the base cleanup, so a detached view no longer publishes.
 */
using SolmeTix.Extended.Core;
using Xamarin.Forms;

namespace SolmeTix.Extended.XamarinForms
{
    struct ElementFocusedGlobalMessage
    {
        public VisualElement FocusedElement;
        public ElementFocusedGlobalMessage(VisualElement view) => FocusedElement = view;
    }

    /// <summary>
    /// Publishes ElementFocusedGlobalMessage when a VisualElement has been focused
    /// </summary>
    public class ElementFocusChangedController : BindingController<VisualElement, object>
    {
        protected override void Bind()
        {
            View.Focused += OnFocused;
        }

        void OnFocused(object sender, FocusEventArgs e)
        {
            Publish(new ElementFocusedGlobalMessage(View));
        }

        protected override void Unbind()
        {
            View.Focused -= OnFocused;
            base.Unbind();
        }
    }
}
