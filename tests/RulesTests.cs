/*
 * Checks the library's core behaviour: how sync modes choose local or remote REST caching, how
 * per-model data is cached and read back, how child view models follow their parent's load, unload
 * and back handling, how action dialogs confirm and close, how the child container switches views,
 * and how the sized layout-bounds markup extension resolves. The sync test drives SyncLogicImpl
 * against RecordingRestService. The view model tests share a list with every Probe so that the
 * order of calls across parent and children can be asserted. Each test except the sync test runs
 * inside a LibraryDriver or AppDriver using block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CalvaVio;
using CalvaVio.Model.Implementation.Pexeso;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xunit;
using static Brararen.Tests.AppDriver;

namespace Brararen.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: sync modes, per-model data, view model children, dialogs and
    /// the container that switches views.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// Records which caching each call asks for; a mode in failing fails.
        /// </summary>
        private class RecordingRestService : IRestService
        {
            /// <summary>
            /// Caching modes in the order GetModelStubs received them; tests clear it between steps
            /// so each assertion covers only its own loads.
            /// </summary>
            public readonly List<RestCaching> Calls = new List<RestCaching>();
            /// <summary>
            /// Modes listed here make GetModelStubs fault instead of returning an empty list.
            /// </summary>
            public readonly HashSet<RestCaching> Failing = new HashSet<RestCaching>();

            public Task<List<T>> GetModelStubs<T>(List<string> tags, RestCaching caching = RestCaching.Default) where T : BaseModel
            {
                Calls.Add(caching);
                // The exception message is the mode's name, and a success always yields an empty
                // list, so only the number of emissions tells loads apart.
                return Failing.Contains(caching) ? Task.FromException<List<T>>(new Exception(caching.ToString())) : Task.FromResult(new List<T>());
            }

            public Task<T> GetModel<T>(RestCaching caching = RestCaching.Default) where T : BaseModel => Task.FromResult<T>(null);
            /// <summary>
            /// These members throw NotSupportedException, so any sync path that reached them would
            /// fail the test.
            /// </summary>
            public Task<T> GetModel<T>(int id, RestCaching caching = RestCaching.Default) where T : BaseModel => throw new NotSupportedException();
            public Task<List<T>> GetModels<T>(List<int> ids, RestCaching caching = RestCaching.Default) where T : BaseModel => throw new NotSupportedException();
            public Task<TResult> PostModel<T, TResult>(T model) => throw new NotSupportedException();
            public Task<TResult> PostModels<T, TResult>(List<T> models) => throw new NotSupportedException();
            public Task StoreModel<T>(T model) where T : BaseModel => Task.CompletedTask;
        }

        /// <summary>
        /// Appends "name load", "name unload" and "name back" to a shared list, so a test can see
        /// the order in which a parent and its children were called.
        /// </summary>
        private class Probe : BaseViewModel
        {
            private readonly string name;
            private readonly List<string> calls;
            private readonly bool handlesBack;

            public Probe(string name, List<string> calls, bool handlesBack = false)
            {
                this.name = name;
                this.calls = calls;
                this.handlesBack = handlesBack;
            }

            public override void OnLoad() { base.OnLoad(); calls.Add(name + " load"); }
            public override void OnUnload() { base.OnUnload(); calls.Add(name + " unload"); }
            /// <summary>
            /// The call is recorded before the base runs, and when handlesBack is true the base is
            /// skipped by the short-circuit, so this probe then answers true without asking its own
            /// children.
            /// </summary>
            public override bool OnBackPressed() { calls.Add(name + " back"); return handlesBack || base.OnBackPressed(); }
        }

        [Fact]
        public void SyncModesPickLocalOrRemoteAndTheTenMinuteWindowPrefersLocal()
        {
            var rest = new RecordingRestService();
            // The three services in the middle are passed as null.
            var sync = new SyncLogicImpl("token", rest, null, null, null, new AuthenticationServiceImpl());
            // Returns how many results the observable emitted, not how many models, because every
            // stub list is empty.
            Func<string, SyncMode, int> load = (tag, mode) => sync.GetStubs<CalendarStub>(new List<string> { tag }, mode).ToList().Wait().Count;

            // The first local-then-remote load on tag "a" emits twice, once from the local read
            // and once from the network read.
            Assert.Equal(2, load("a", SyncMode.TryLocalThanRemote));
            Assert.Equal(new[] { RestCaching.ForceLocal, RestCaching.ForceNetwork }, rest.Calls);
            rest.Calls.Clear();
            // Repeating the load on the same tag goes to local storage only and emits once.
            Assert.Equal(1, load("a", SyncMode.TryLocalThanRemote));
            Assert.Equal(new[] { RestCaching.ForceLocal }, rest.Calls);

            rest.Calls.Clear();
            rest.Failing.Add(RestCaching.ForceNetwork);
            // With the network failing, remote-first mode falls back to local and still emits once
            // instead of throwing.
            Assert.Equal(1, load("b", SyncMode.TryRemoteFallbackLocal));
            Assert.Equal(new[] { RestCaching.ForceNetwork, RestCaching.ForceLocal }, rest.Calls);

            rest.Calls.Clear();
            rest.Failing.Clear();
            load("b", SyncMode.TryRemoteFallbackLocal);
            rest.Failing.Add(RestCaching.ForceLocal);
            load("b", SyncMode.TryRemoteFallbackLocal);
            // Across both loads on "b" the calls are network, local, network, and the second load
            // returns even though local reads fail.
            Assert.Equal(new[] { RestCaching.ForceNetwork, RestCaching.ForceLocal, RestCaching.ForceNetwork }, rest.Calls);

            rest.Calls.Clear();
            // A forced local load makes exactly one local call and surfaces the failure rather
            // than trying the network.
            Assert.Throws<Exception>(() => load("a", SyncMode.ForceLocal));
            rest.Failing.Clear();
            load("a", SyncMode.ForceRemote);
            // The ForceLocal entry comes from the failed load above; ForceRemote added only one
            // network call.
            Assert.Equal(new[] { RestCaching.ForceLocal, RestCaching.ForceNetwork }, rest.Calls);
        }

        [Fact]
        public void ModelDataIsCachedAndKeptInFiles()
        {
            using (new LibraryDriver())
            {
                var game = new PexesoGame { Id = 5 };
                Assert.Null(game.GetData<PexesoRecords>("Records"));
                // With nothing stored, the supplied default comes back unchanged, and a new
                // PexesoRecords reports -1 best pairs.
                Assert.Equal(-1, game.GetData("Records", new PexesoRecords()).BestPairsCount);
                var records = new PexesoRecords { BestPairsCount = 7 };
                game.PutData("Records", records);
                // Stored data is returned as the very same instance while it stays in memory.
                Assert.Same(records, game.GetData<PexesoRecords>("Records"));

                // After the injector is initialised again, a new game with the same Id reads an
                // equal but distinct object, so the data was read back from storage rather than
                // from memory.
                SelnenoInjector.Init(new CalvaVio.Android.AndroidSynclibModule(new Android.App.Activity(), "", ""));
                var again = new PexesoGame { Id = 5 }.GetData<PexesoRecords>("Records");
                Assert.NotSame(records, again);
                Assert.Equal(7, again.BestPairsCount);
                // Data is keyed by model Id: game 6 sees nothing stored for game 5.
                Assert.Null(new PexesoGame { Id = 6 }.GetData<PexesoRecords>("Records"));
            }
        }

        [Fact]
        public void ChildrenFollowTheParentsLoadAndAnswerBackInTurn()
        {
            using (new LibraryDriver())
            {
                var calls = new List<string>();
                var parent = new Probe("parent", calls);
                var changed = new List<string>();
                parent.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
                var first = new Probe("first", calls);
                // Attaching a child to a parent that is not yet loaded does not load the child.
                parent.SetChildViewModel("slot", first);
                Assert.Empty(calls);
                parent.OnLoad();
                // Probe records after calling base.OnLoad, so a child's load appears before its
                // parent's.
                Assert.Equal(new[] { "first load", "parent load" }, calls);

                calls.Clear();
                var second = new Probe("second", calls, handlesBack: true);
                parent.SetChildViewModel("slot", second);
                parent.SetChildViewModel("other", new Probe("other", calls));
                // On a loaded parent, replacing a slot unloads the old child before loading the
                // new one, and a new slot loads at once.
                Assert.Equal(new[] { "first unload", "second load", "other load" }, calls);
                Assert.Null(first.ParentViewModel);
                Assert.Same(parent, second.ParentViewModel);

                calls.Clear();
                Assert.True(parent.OnBackPressed());
                // The parent is asked first, then "second" answers true, so "other" is never
                // asked.
                Assert.Equal(new[] { "parent back", "second back" }, calls);

                calls.Clear();
                parent.UnsetChildViewModel(second);
                Assert.False(parent.OnBackPressed());
                parent.OnUnload();
                // Unsetting unloads the child at once; with no child handling back the answer is
                // false, and unloading the parent unloads the remaining child first.
                Assert.Equal(new[] { "second unload", "parent back", "other back", "other unload", "parent unload" }, calls);
                // Each set or unset raises PropertyChanged named after the slot, including the set
                // made before loading.
                Assert.Equal(new[] { "slot", "slot", "other", "slot" }, changed);
            }
        }

        [Fact]
        public void DialogAsksBeforeConfirmableEntriesAndStaysWhenNotClosable()
        {
            using (new LibraryDriver())
            {
                var ran = new List<string>();
                var parent = new Probe("parent", new List<string>());
                var entries = new List<SelnenoActionDialogViewModel.Entry>
                {
                    new SelnenoActionDialogViewModel.Entry("Delete", () => ran.Add("delete"), "Sure?"),
                    new SelnenoActionDialogViewModel.Entry("Play", () => ran.Add("play"), " ")
                };
                var dialog = new ActionDialogViewModel("Title", entries, false, "info");
                parent.SetChildViewModel("dialog", dialog);

                dialog.EntryCommand.Execute(entries[0]);
                // An entry with confirmation text shows the question in place of the entry list.
                Assert.True(dialog.IsConfirmationVisible);
                Assert.False(dialog.IsEntriesListVisible);
                Assert.Equal("Sure?", dialog.ConfirmationText);
                dialog.NoCommand.Execute(null);
                Assert.False(dialog.IsConfirmationVisible);
                // Answering no hides the question without running the entry's action.
                Assert.Empty(ran);

                Assert.False(dialog.CloseCommand.CanExecute(null));
                // A dialog built as not closable cannot be closed by command or by back, and stays
                // attached to its parent.
                Assert.False(parent.OnBackPressed());
                Assert.Same(dialog, parent.GetChildViewModel("dialog"));

                dialog.EntryCommand.Execute(entries[0]);
                dialog.YesCommand.Execute(null);
                Assert.Equal(new[] { "delete" }, ran);
                // After confirming, the action runs and the dialog removes itself from its
                // parent's slot.
                Assert.Null(parent.GetChildViewModel("dialog"));

                var closable = new ActionDialogViewModel("Title", entries);
                parent.SetChildViewModel("dialog", closable);
                closable.EntryCommand.Execute(entries[1]);
                // Whitespace-only confirmation text counts as none, so the entry runs without
                // asking.
                Assert.Equal(new[] { "delete", "play" }, ran);
                parent.SetChildViewModel("dialog", closable);
                // A dialog made with the two-argument constructor is closable: back is handled and
                // the dialog detaches.
                Assert.True(parent.OnBackPressed());
                Assert.Null(parent.GetChildViewModel("dialog"));
            }
        }

        [Fact]
        public void ContainerShowsOneViewPerModelTypeAndHidesForNone()
        {
            using (new AppDriver())
            {
                Run(() =>
                {
                    var container = new ChildContainerView();
                    var awards = new AwardsViewModel();
                    container.ViewModel = awards;
                    // Setting a view model creates exactly one matching view, shows it and binds
                    // it to that model.
                    var awardsView = container.Children.OfType<AwardsView>().Single();
                    Assert.True(container.IsVisible && awardsView.IsVisible);
                    Assert.Same(awards, awardsView.BindingContext);

                    container.ViewModel = new CalendarViewModel();
                    // Switching to another model type hides the earlier view rather than removing
                    // it.
                    Assert.False(awardsView.IsVisible);
                    Assert.True(container.Children.OfType<CalendarView>().Single().IsVisible);

                    container.ViewModel = null;
                    // A null view model hides the whole container.
                    Assert.False(container.IsVisible);
                    container.ViewModel = new AwardsViewModel();
                    Assert.True(awardsView.IsVisible);
                    // A new model of a type seen before reuses the existing view, so the container
                    // still holds just two views.
                    Assert.Equal(2, container.Children.Count);
                });
            }
        }

        [Fact]
        public void SizedLayoutBoundsSetsTheRectangleOfTheDevice()
        {
            using (new AppDriver())
            {
                var box = Run(() => new BoxView().LoadFromXaml("<BoxView xmlns=\"http://xamarin.com/schemas/2014/forms\" xmlns:selneno=\"clr-namespace:CalvaVio;assembly=CalvaVio\" "
                    + "AbsoluteLayout.LayoutBounds=\"{selneno:SizedLayoutBounds Phone={selneno:LayoutBounds XY=0.5, WH=0.2}, Tablet={selneno:LayoutBounds XY=0.25, WH=0.5}}\" />"));
                var phone = SelnenoInjector.GetService<IDeviceInfoService>().IsPhone;
                // Phone gets XY=0.5 and WH=0.2, giving (0.5, 0.5, 0.2, 0.2); a tablet gets (0.25,
                // 0.25, 0.5, 0.5), since XY sets both X and Y and WH sets both width and height.
                Assert.Equal(phone ? new Rectangle(0.5, 0.5, 0.2, 0.2) : new Rectangle(0.25, 0.25, 0.5, 0.5), AbsoluteLayout.GetLayoutBounds(box));
            }
        }
    }
}
