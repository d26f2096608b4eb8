using SolmeTix.Extended.Core;
using Xamarin.Forms;

namespace SolmeTix.Extended.XamarinForms
{
    /// <summary>
    /// Binds the Title of page and the Title of ExtendedPageVM
    /// </summary>
    public class ExtendedPageVMWithPageBinder : BindingController<Page, ExtendedPageVM>
    {
        /// <summary>
        /// Binding is skipped entirely when the frame has no Title object.
        /// </summary>
        protected override bool CanBind => Frame.Title != null; // include when no vm or no vm.title (it is not bindable otherwise)

        protected override void Bind()
        {
            // The page title follows every later change of Title.Text. The next call copies the
            // current value once.
            SubscribeOnPropertyChanged(Frame.Title, nameof(Frame.Title.Text), UpdateTitle);
            UpdateTitle();
        }

        void UpdateTitle() => View.Title = Frame.Title.Text;
    }
}
