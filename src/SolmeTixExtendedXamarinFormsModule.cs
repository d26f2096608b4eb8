/*
 * Composition module that registers this layer's pieces in one batch. It adds three binding
 * controllers (focus publishing, page title and list template) and factories for the global
 * navigation manager, application manager and toast service. It also registers the navigation and
 * simple-interaction page extensions, each wrapped in a PageExtendController by
 * RegisterPageExtention.
 */
using SolmeTix.Extended.Core;
using System;

namespace SolmeTix.Extended.XamarinForms
{
    public class SolmeTixExtendedXamarinFormsModule : Module
    {
        public override void RegisterServices(ICompositionBatch batch)
        {
            batch.RegisterController(() => new ElementFocusChangedController());

            batch.RegisterController(() => new ExtendedPageVMWithPageBinder());

            batch.RegisterController(() => new ExtendedTemplateInjectingController());

            batch.Register<IGlobalNavigationManager>(() => new GlobalNavigationManager());

            batch.Register<IApplicationManager>(() => new FormsApplicationManager());

            batch.Register<IToastService>(() => new FormsToastService());

            batch.RegisterPageExtention<INavigationManager, PageNavigationManagerExtention>();

            batch.RegisterPageExtention<ISimpleInteractions, SimpleInteractionsExtention>();
        }
    }
}
