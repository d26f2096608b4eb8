/*
 * Tests the user-facing services on a running app started through TestApp: alerts from
 * SimpleInteractions, toasts, the keyboard frame that follows the focused Entry, and list views
 * bound to item lists. Each test calls TestApp.Start again, which replaces the shared output
 * writer and feeds the alerts their answers from an input string. Results are checked through that
 * output, through the tasks that notifications return, and through the templates set on the list
 * view.
 */
using System;
using System.Collections.Generic;
using SolmeTix.Extended.Core;
using Xamarin.Forms;
using Xunit;
using AppContext = SolmeTix.Extended.Core.AppContext;

namespace SolmeTix.Extended.XamarinForms.Tests
{
    public class InteractionTests
    {
        /// <summary>
        /// Fails the test instead of hanging when no result arrives within ten seconds.
        /// </summary>
        static T Wait<T>(INotification<T> notification)
        {
            Assert.True(notification.WaitForResult().Wait(TimeSpan.FromSeconds(10)));
            return notification.WaitForResult().Result;
        }

        [Fact]
        public void SimpleInteractions_GiveTheAnswerOfTheAlert()
        {
            // Each alert reads one answer line in turn: 1 picks the first button of the first
            // question, giving Ok, and 2 the second button of the next one, giving Denied.
            TestApp.Start(typeof(HomeVM), "1\n2\n\n");
            var interactions = AppContext.NavigationManager.CurrentPageVM.SimpleInteractions;

            Assert.Equal(NotificationResult.Ok, Wait(interactions.AskUser("Go on?", "Question")));
            Assert.Equal(NotificationResult.Denied, Wait(interactions.AskUser("Go on?")));
            Assert.True(Wait(interactions.ShowError("Failed")));
            Assert.True(Wait(interactions.ShowWarning("Careful")));
            Wait(interactions.ShowFastNotification("Done"));
            // Alerts are written as the title in angle brackets, then the message, then numbered
            // buttons; stripping carriage returns makes the check independent of line endings.
            Assert.Contains("<Question> Go on?\n  1. Далее\n  2. Отмена", TestApp.Output.ToString().Replace("\r", ""));
            Assert.Contains("<> Failed\n  1. Ок", TestApp.Output.ToString().Replace("\r", ""));
        }

        [Fact]
        public void SimpleInteractions_ClosedBeforeAnAnswer_GiveTheCloseResult()
        {
            TestApp.Start(typeof(HomeVM));
            // The page is built directly, not navigated to, and setting its view model is enough
            // to give SimpleInteractions.
            var page = new BindableContentPage { ViewModel = new DetailVM() };
            var interactions = page.ViewModel.SimpleInteractions;

            var question = interactions.AskUser("Go on?");
            question.Close();
            // Closing before any answer yields Cancel for a question and false for an error.
            Assert.Equal(NotificationResult.Cancel, Wait(question));
            var error = interactions.ShowError("Failed");
            error.Close();
            Assert.False(Wait(error));
        }

        [Fact]
        public void Toast_ShowsTheMessageOnTheCurrentPage_AndNothingWithoutOne()
        {
            TestApp.Start(typeof(HomeVM));
            AppContext.Resolve<IToastService>().ShowSimpleNotification("Saved");
            Assert.Contains("<> Saved", TestApp.Output.ToString());

            // With no root view model there is no current page, so the toast is dropped; Start
            // also gave a new output writer, so only new output is searched.
            TestApp.Start();
            AppContext.Resolve<IToastService>().ShowSimpleNotification("Lost");
            Assert.DoesNotContain("Lost", TestApp.Output.ToString());
        }

        [Fact]
        public void KeyboardFrame_FollowsTheFocusedEntry_AndFocusesIt()
        {
            var app = TestApp.Start(typeof(HomeVM));
            // HomePage's content is an Entry, so this is the page's only input field.
            var entry = (Entry)((ContentPage)AppContext.NavigationManager.CurrentView).Content;
            var field = new TextFrame();
            FrameBinder.Bind(entry, field);
            var keyboard = app.InitializeKeyboard();
            var raised = new List<string>();
            ((Frame)keyboard).PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            entry.Focus();
            Assert.Same(field, keyboard.FocusedFrame);
            Assert.True(keyboard.Editing);
            keyboard.Editing = false;
            Assert.False(entry.IsFocused);
            entry.Focus();
            // The two focus events and the Editing change together must raise exactly these three
            // notifications, in this order.
            Assert.Equal(new[] { "FocusedFrame", "Editing", "Editing" }, raised);

            keyboard.Editing = false;
            keyboard.FocusedFrame = field;
            Assert.True(entry.IsFocused);

            FrameBinder.Bind(new Entry(), field);
            // Once the frame is bound to a second Entry, focusing it through the keyboard frame
            // throws.
            Assert.Throws<Exception>(() => keyboard.FocusedFrame = field);
        }

        [Fact]
        public void ListView_GetsTheSharedSelector_WithOneCellTemplatePerLayout()
        {
            TestApp.Start();
            var items = new ItemList { new NoteVM(), new PhotoVM(), new NoteVM() };
            var list = new ListView(ListViewCachingStrategy.RecycleElement);
            // Binding a list view to an item list sets the selector as its ItemTemplate.
            FrameBinder.Bind(list, items);

            var selector = Assert.IsType<ExtendedDataTemplateSelector>(list.ItemTemplate);
            var note = selector.SelectTemplate(items[0], list);
            // Items of the same view model type get the same template instance.
            Assert.Same(note, selector.SelectTemplate(items[2], list));
            // NoteVM's cell comes from the compiled Cell_Note class, while PhotoVM's below comes
            // from Cell_Photo.xaml.
            Assert.IsType<Cell_Note>(note.CreateContent());
            var photo = (ViewCell)selector.SelectTemplate(items[1], list).CreateContent();
            Assert.Equal("Photo from xaml", ((Label)photo.View).Text);

            var other = new ListView(ListViewCachingStrategy.RecycleElement);
            FrameBinder.Bind(other, new ItemList());
            // A second list view gets the very same selector object.
            Assert.Same(selector, other.ItemTemplate);
        }

        [Fact]
        public void ListView_KeepsItsOwnTemplate_AndRejectsRetainElement()
        {
            TestApp.Start();
            var template = new DataTemplate(typeof(TextCell));
            var list = new ListView(ListViewCachingStrategy.RecycleElement) { ItemTemplate = template };
            // A template already set on the list view is kept.
            FrameBinder.Bind(list, new ItemList());
            Assert.Same(template, list.ItemTemplate);

            // Only the RecycleElement caching strategy is accepted.
            var e = Assert.Throws<Exception>(() => FrameBinder.Bind(new ListView(ListViewCachingStrategy.RetainElement), new ItemList()));
            Assert.Equal("ListView must have CachingStrategy=\"RecycleElement\" in xaml", e.Message);
        }
    }
}
