/*
 * Tracks the most recently focused visual element, reported over the global message bus, and
 * presents it as a keyboard frame. FocusedFrame maps that element to its bound frame, and Editing
 * reads and toggles the element's focus. The element is held by a weak reference so this frame
 * does not keep it alive, and the bus subscription made in the constructor is released in the
 * finalizer.
 */
using System;
using SolmeTix.Extended.Core;
using SolmeTix.Extended.XamarinForms;
using Xamarin.Forms;

namespace SolmeTix.Extended.XamarinForms
{
    public class FormsDefaultKeyboardFrame : Frame, IKeyboardFrame
    {
        /// <summary>
        /// Kept so the finalizer can unsubscribe the same handler.
        /// </summary>
        private readonly ISubscribtionToken _token;
        private WeakReference<VisualElement> _focusedElementRef = new WeakReference<VisualElement>(null);

        public FormsDefaultKeyboardFrame()
        {
            _token = GlobalMessageBus.SubscribeOn<ElementFocusedGlobalMessage>(OnElementFocused);
        }

        ~FormsDefaultKeyboardFrame()
        {
            GlobalMessageBus.Unsubscribe(_token);
        }

        private void OnElementFocused(ElementFocusedGlobalMessage message)
        {
            // When focus returns to the tracked element, only Editing changes. A new element
            // replaces the reference and both properties change.
            if (_focusedElementRef.TryGetTarget(out var currentTarget) && currentTarget == message.FocusedElement)
            {
                FirePropertyChanged(nameof(Editing));
                return;
            }

            _focusedElementRef.SetTarget(message.FocusedElement);
            FirePropertyChanged(nameof(FocusedFrame));
            FirePropertyChanged(nameof(Editing));
        }

        public IFrame FocusedFrame
        {
            get
            {
                if (_focusedElementRef.TryGetTarget(out var target))
                {
                    return FrameBinder.GetBindedFrame(target) as IFrame;
                }

                return null;
            }

            set
            {
                // Null drops focus from the tracked element. Otherwise focus moves to the single
                // view bound to the frame: more than one bound view throws, and no bound view
                // drops focus as with null.
                if (value == null)
                {
                    Editing = false;
                    return;
                }

                var views = FrameBinder.GetBindedViews(value);
                if (!views.IsNullOrEmpty())
                {
                    if (views.Length > 1)
                    {
                        throw new Exception(
                            $"Set FocusedFrame for KeyboardFrame allows only one binded view for frame {value}. It now has {views.Length} views.");
                    }

                    (views[0] as VisualElement)?.Focus();
                }
                else
                Editing = false;
            }
        }

        public bool Editing
        {
            get
            {
                // False when nothing was focused or the element has been collected.
                if (_focusedElementRef.TryGetTarget(out var target)
                    && target.IsFocused)
                    return true;

                return false;
            }
            set
            {
                if (!value)
                {
                    if (_focusedElementRef.TryGetTarget(out var target))
                        target.Unfocus();
                    return;
                }
                
                if (_focusedElementRef.TryGetTarget(out var t))
                    t.Focus();
            }
        }

        public event Action<ITextEditorFrame, EditorRequestType> ActionRequested;
    }
}
