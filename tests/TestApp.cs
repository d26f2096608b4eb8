using System;
using System.Collections.Generic;
using System.IO;
using SolmeTix.Extended.Core;
using Stubs;

namespace SolmeTix.Extended.XamarinForms.Tests
{
    public interface IEagerAppProbe { }
    public interface ILazyAppProbe { }

    /// <summary> An application extension that records what it extended </summary>
    public class AppProbe : IApplicationExtention
    {
        public BindableApplication View;
        public ApplicationVM ViewModel;

        public void OnExtended(BindableApplication view, ApplicationVM viewModel) => (View, ViewModel) = (view, viewModel);

        public void CleanUp() { }
    }

    public class EagerAppProbe : AppProbe, IEagerAppProbe { }
    public class LazyAppProbe : AppProbe, ILazyAppProbe { }

    public class TestModule : Module
    {
        public override void RegisterServices(ICompositionBatch batch)
        {
            batch.RegisterApplicationExtention<IEagerAppProbe, EagerAppProbe>();
            batch.RegisterApplicationExtention<ILazyAppProbe, LazyAppProbe>(isLazy: true);
        }
    }

    /// <summary> An app on the library, like the example's: its first page is made from rootViewModel </summary>
    public class TestApp : BindableApplication
    {
        readonly Type _rootViewModel;

        public TestApp(Type rootViewModel) => _rootViewModel = rootViewModel;

        /// <summary> What the stand-in showed: page titles and alerts </summary>
        public static StringWriter Output { get; private set; }

        protected override IEnumerable<Module> CreateModules() => new Module[] { new SolmeTixExtendedXamarinFormsModule(), new TestModule() };

        protected override void OnStart()
        {
            base.OnStart();
            if (_rootViewModel != null)
                MainPage = FormsPageHelper.InstantiatePage(_rootViewModel).WrapInNavigation();
        }

        /// <summary> Starts the app on the stand-in, which reads the alerts' answers from input </summary>
        public static TestApp Start(Type rootViewModel = null, string input = "")
        {
            Output = new StringWriter();
            return FormsPlatform.Start(() => new TestApp(rootViewModel), new StringReader(input), Output);
        }
    }
}

namespace SolmeTix.Extended.XamarinForms.Tests
{
    /// <summary> A page view model that records what it was given; its title is its type's name </summary>
    public abstract class RecordingVM : ExtendedPageVM
    {
        public IPageVMBundle Passed, Returned;
        public bool HandlesBack;

        protected RecordingVM() => Title = new TextFrame { Text = GetType().Name };

        public override void PassArguments(IPageVMBundle bundle) => Passed = bundle;
        public override void ReturnArguments(IPageVMBundle bundle) => Returned = bundle;
        public override bool HandleBackPressed() => HandlesBack;
    }

    public class HomeVM : RecordingVM { }
    public class HomePage : BindableContentPage
    {
        public HomePage() => Content = new Xamarin.Forms.Entry();
    }

    public class AlphaVM : RecordingVM { }
    public class AlphaPage : BindableContentPage { }
    public class BetaVM : RecordingVM { }
    public class BetaPage : BindableContentPage { }

    /// <summary> Shown by Views/Detail.xaml </summary>
    public class DetailVM : RecordingVM { }

    /// <summary> Has neither a page nor a List.xaml; ShoppingList.xaml is not its </summary>
    public class ListVM : RecordingVM { }

    public class IgnoredVM : RecordingVM { }
    [IgnoreBindingInject]
    public class IgnoredPage : BindableContentPage { }
}

namespace SolmeTix.Extended.XamarinForms.Tests
{
    public class ItemList : System.Collections.Generic.List<ExtendedItemVM>, IListFrameOut<ExtendedItemVM> { }

    /// <summary> Shown by the compiled Cell_Note </summary>
    public class NoteVM : ExtendedItemVM { }
    public class Cell_Note : Xamarin.Forms.ViewCell { }

    /// <summary> Shown by Cell_Photo.xaml </summary>
    public class PhotoVM : ExtendedItemVM { }
}
