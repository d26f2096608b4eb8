/*
 * Builds a navigation bundle. It returns null when neither an inflate action nor a completion is
 * given; otherwise it returns a new bundle filled by inflateBundle, with the completion stored for
 * later.
 */
using SolmeTix.Extended.Core;
using System;
using Xamarin.Forms;

namespace SolmeTix.Extended.XamarinForms
{
    public static class BundleHelper
    {
        public static IPageVMBundle CreateBundle(Action<IPageVMBundle> inflateBundle, Action<ExtendedPageVM, IPageVMBundle> completion)
        {
            if (inflateBundle == null && completion == null) return null;

            var bundle = PageHelper.CreateBundle();
            inflateBundle?.Invoke(bundle);
            bundle.SetCompletion(completion);
            return bundle;
        }
    }
}
