using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.XamarinForms
{
    /// <summary>
    /// Activatable navigation extentions.
    /// It's useful if you need to do something global for application level.
    /// </summary>
    public interface IApplicationExtention : IExtention
    {
        /// <summary>
        /// Extends application view on it's loading.
        /// </summary>
        void OnExtended(BindableApplication view, ApplicationVM viewModel);
    }
}
