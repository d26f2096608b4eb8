/*
 * Registration shortcuts that turn an extension pair into a controller factory. Each call
 * registers a lambda that creates a PageExtendController or ApplicationExtendController for T and
 * B, passing isLazy through unchanged.
 */
using SolmeTix;
using SolmeTix.Extended.XamarinForms;

namespace System
{
    public static class FormsCompositionExtentionMethods
    {
        public static void RegisterPageExtention<T, B>(this ICompositionBatch batch, bool isLazy = false)
          where T : class
          where B : T, IPageExtention, new()
          => batch.RegisterController(() => new PageExtendController<T, B>(isLazy));

        public static void RegisterApplicationExtention<T, B>(this ICompositionBatch batch, bool isLazy = false)
          where T : class
          where B : T, IApplicationExtention, new()
        => batch.RegisterController(() => new ApplicationExtendController<T, B>(isLazy));

    }
}
