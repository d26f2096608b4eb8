using SolmeTix.Extended.Core;
using Xamarin.Forms;

namespace SolmeTix.Extended.XamarinForms
{
    /// <summary>
    /// Extends the type and all derived types of the type that was registered in composition.
    /// The system will create a new instance of the B class when the T class is requested
    /// </summary>
    /// <typeparam name="T">The type that you need to extend</typeparam>
    /// <typeparam name="B">The type implements T</typeparam>
    [RunsBeforeAll]
    public sealed class PageExtendController<T, B> : ExtendController<Page, T, B>
        where T : class
        where B : T, IPageExtention, new()
    {
        /// <summary>
        /// isLazy is handed unchanged to the base controller.
        /// </summary>
        public PageExtendController(bool isLazy = false) : base(isLazy) { }

        protected override void OnExtended()
        {
            // The frame is cast with as, so a view model of another type reaches the extension as
            // null.
            Extention.OnExtended(View, Frame as ExtendedPageVM);
        }
    }

    /// <summary>
    /// Extends the type and all derived types of the type that was registered in composition.
    /// The system will create a new instance of the B class when the T class is requested
    /// </summary>
    /// <typeparam name="T">The type that you need to extend</typeparam>
    /// <typeparam name="B">The type implements T</typeparam>
    [RunsBeforeAll]
    public class ApplicationExtendController<T, B> : ExtendController<BindableApplication, T, B>
        where T : class
        where B : T, IApplicationExtention, new()
    {

        public ApplicationExtendController(bool isLazy = false) : base(isLazy) { }

        protected override void OnExtended()
        {
            // Same as for pages: a frame that is not an ApplicationVM arrives as null.
            Extention.OnExtended(View, Frame as ApplicationVM);
        }
    }
}
