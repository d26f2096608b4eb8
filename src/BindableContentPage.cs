/*
 * A Xamarin.Forms content page tied to an ExtendedPageVM. When its BindingContext changes, it
 * unbinds FrameBinder from the old model and binds the new one. When it is first attached to a
 * parent without a context, it builds its own model from ProvidedViewModelType, hands it the
 * navigation Bundle and fires the bundle's completion. Appearing, disappearing and the back button
 * are forwarded to the model.
 */
using SolmeTix.Extended.Core;
using System;
using Xamarin.Forms;

namespace SolmeTix.Extended.XamarinForms
{

    /// <summary> Base class of SolmeTix Extended Presentation Page </summary>
    public class BindableContentPage : ContentPage
    {
        /// <summary> Set this property to false in constructor to prevent binding on BindingContext changes </summary>
        public bool ShouldBindOnContextChanged { get; set; }

        // It is false when the page has [IgnoreBindingInject]
        public BindableContentPage()
        {
            // IsDefined with inherit false only sees the attribute on the concrete page type
            // itself, not on a base class.
            ShouldBindOnContextChanged = !GetType().IsDefined(typeof(IgnoreBindingInjectAttribute), false);
        }

        /// <summary> Presentation page supports VM binding in SetBindingContext method because there is PageFrameBinder in Composition</summary>
        public ExtendedPageVM ViewModel { get => this.GetViewModel(); set => BindingContext = value; }

        protected override void OnBindingContextChanged()
        {
            if (!ShouldBindOnContextChanged)
            {
                base.OnBindingContextChanged();
                return;
            }

            // Unbinding before base runs detaches controllers from the old model first; a non-null
            // new context must be an ExtendedPageVM or the cast below throws.
            FrameBinder.Unbind(this);

            base.OnBindingContextChanged();

            if (BindingContext != null)
                BindVM((ExtendedPageVM)BindingContext);
        }

        protected virtual void BindVM(ExtendedPageVM viewModel) => FrameBinder.Bind(this, viewModel);

        /// <summary> Can be null </summary>
        public Type ProvidedViewModelType { get; set; }

        internal IPageVMBundle Bundle { get; set; }
        public bool IsWeakPage { get; internal set; }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            if (BindingContext == null)
            {
                var viewModel = CreateViewModel();

                // Arguments are passed before ViewModel is assigned, since that assignment
                // triggers OnBindingContextChanged and with it the binding.
                if (Bundle != null)
                    viewModel?.PassArguments(Bundle);

                ViewModel = viewModel;

                Bundle.CallCompletionIfAvailable(viewModel);
            }
        }

        protected virtual ExtendedPageVM CreateViewModel()
        {
            if (ProvidedViewModelType == null)
                throw new Exception("You should set ProvidedViewModelType for your BindableContentPage");

            // ProvidedViewModelType needs a public parameterless constructor and must derive from
            // ExtendedPageVM.
            return (ExtendedPageVM)Activator.CreateInstance(ProvidedViewModelType);
        }

        protected override bool OnBackButtonPressed()
        {
            return ViewModel?.HandleBackPressed() ?? base.OnBackButtonPressed();
        }


        #region IPageController methods for updating ViewModel's IsOnScreen property
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel?.OnResume();
        }

        protected override void OnDisappearing()
        {
            ViewModel?.OnPause();
            base.OnDisappearing();
        }
        #endregion
    }
}
