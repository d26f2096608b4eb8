/*
 * Runs a two-page console example. App builds the Forms module and starts on the QuestionVM page
 * wrapped in navigation. On its first OnResume, QuestionVM asks the user, then either shows
 * AnswerVM with a question in the bundle or calls Close. AnswerVM puts the question in its title
 * and, on resume, goes back with an answer. QuestionVM's ReturnArguments shows that answer as a
 * toast and calls Close. Main starts the console platform and blocks until the app quits.
 */
using System;
using System.Collections.Generic;
using SolmeTix.Extended.Core;
using SolmeTix.Extended.XamarinForms;
using Stubs;
using Xamarin.Forms;

namespace Example
{
    public class App : BindableApplication
    {
        protected override IEnumerable<Module> CreateModules() => new Module[] { new SolmeTixExtendedXamarinFormsModule() };

        protected override void OnStart()
        {
            base.OnStart();
            MainPage = FormsPageHelper.InstantiatePage<QuestionVM>().WrapInNavigation();
        }
    }

    /// <summary> Shown by Question.xaml: asks whether to open the second page, then shows what it gave back </summary>
    public class QuestionVM : ExtendedPageVM
    {
        /// <summary>
        /// Ensures only the first OnResume asks the question, not any later one.
        /// </summary>
        bool _asked;

        public QuestionVM() => Title = new TextFrame { Text = "Question" };

        public override async void OnResume()
        {
            base.OnResume();
            if (_asked) return;
            _asked = true;

            var answer = await SimpleInteractions.AskUser("Open the second page?", "Example", "No", "Yes").WaitForResult();
            var navigation = GetExtention<INavigationManager>();
            if (answer == NotificationResult.Ok)
                navigation.ShowView<AnswerVM>(inflateBundle: bundle => bundle["question"] = "What is six times seven?");
            else
                navigation.Close();
        }

        public override void ReturnArguments(IPageVMBundle bundle)
        {
            SolmeTix.Extended.Core.AppContext.Resolve<IToastService>().ShowSimpleNotification($"The second page answered {bundle["answer"]}");
            GetExtention<INavigationManager>().Close();
        }
    }

    /// <summary> Answers the question it is given and goes back </summary>
    public class AnswerVM : ExtendedPageVM
    {
        public AnswerVM() => Title = new TextFrame { Text = "Answer" };

        public override void PassArguments(IPageVMBundle bundle) => Title.Text = $"Answer to: {bundle["question"]}";

        public override void OnResume()
        {
            base.OnResume();
            // Puts 6 * 7 = 42 in the bundle under "answer", the key QuestionVM.ReturnArguments
            // reads.
            GetExtention<INavigationManager>().GoBack(bundle => bundle["answer"] = 6 * 7);
        }
    }

    /// <summary>
    /// Its name is what PageHelper.FindPageViewType would find for "Answer" with "Page", ignoring
    /// case.
    /// </summary>
    public class AnswerPage : BindableContentPage
    {
        public AnswerPage() => Content = new Label { Text = "42" };
    }

    public static class Program
    {
        public static void Main()
        {
            // Alerts are written to Console.Out and answered from Console.In.
            FormsPlatform.Start(() => new App(), Console.In, Console.Out);
            FormsPlatform.WaitForQuit();
        }
    }
}
