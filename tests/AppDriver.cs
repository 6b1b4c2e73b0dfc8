using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Brararen.Droid;
using PlayStore;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brararen.Tests
{
    /// <summary>
    /// Starts the content service replacement and the app's MainActivity on the stand-in host, and
    /// uses the app as a person does: native clicks on the buttons' renderers, row taps, back presses.
    /// </summary>
    public sealed class AppDriver : IDisposable
    {
        public readonly ContentServer.ContentServer Server;
        public readonly string DataDir = Directory.CreateTempSubdirectory("brararen-test").FullName;

        private static int logStart;

        public AppDriver(int fileDelay = 0)
        {
            logStart = Host.Log.Count;
            Server = new ContentServer.ContentServer(0, App.API_KEY, Path.Combine(AppContext.BaseDirectory, "data")) { FileDelay = fileDelay };
            Launch();
        }

        public void Launch()
        {
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", DataDir);
            Environment.SetEnvironmentVariable("BRARAREN_API_URL", Server.ApiUrl);
            Host.RegisterService(PlayStoreBillingService.BIND_ACTION, () => new PlayStoreBillingService());
            Host.Launch<MainActivity>();
        }

        public void Restart()
        {
            Host.Stop();
            Launch();
        }

        public void Dispose()
        {
            Host.Stop();
            Server.Dispose();
            Assert.Empty(Host.Errors);
        }

        public static T Run<T>(Func<T> call) => Host.Run(call);

        public static void Run(Action call) => Host.Run(call);

        public static ContentPage CurrentPage => Run(() => (ContentPage)((NavigationPage)Xamarin.Forms.Application.Current.MainPage).CurrentPage);

        public static MainMenuViewModel MainMenu => Run(() => (MainMenuViewModel)CurrentPage.Content.BindingContext);

        public static MediaItemsViewModel Items => Run(() => ((MediaPlayerViewModel)MainMenu.MainViewModel).ItemsViewModel);

        /// <summary>
        /// What the host and its devices printed since this driver started.
        /// </summary>
        public static List<string> Log => Host.Log.Skip(logStart).ToList();

        /// <summary>
        /// Waits until the condition, read on the main thread, holds.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Run(condition))
            {
                Assert.True(DateTime.UtcNow < end, "timed out waiting; the host printed last:\n" + string.Join("\n", Log.Skip(Math.Max(0, Log.Count - 15))));
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The shown views of a type below the root (the current page by default), list rows
        /// included.
        /// </summary>
        public static List<T> FindAll<T>(Func<T, bool> match = null, Element root = null) where T : Element
        {
            return Run(() =>
            {
                var found = new List<T>();
                walk(root ?? CurrentPage, found, match ?? (view => true));
                return found;
            });
        }

        public static T Find<T>(Func<T, bool> match = null, Element root = null) where T : Element
        {
            return FindAll(match, root).Single();
        }

        /// <summary>
        /// Presses the shown image button with that image (in the row with that title, if given)
        /// through its renderer's native click.
        /// </summary>
        public static void Press(string image, Element root = null, string rowTitle = null)
        {
            WaitForOne<Xamarin.Forms.View>(view => image == ((view as IconButton)?.Source ?? (view as MenuButton)?.Source ?? (view as ExpandingButton)?.Source)?.File && (rowTitle == null || (view.BindingContext as IMediaItemViewModel)?.Title == rowTitle), Click, root);
        }

        public static void PressText(string title, Element root = null)
        {
            WaitForOne<ActionButton>(button => button.Title == title, Click, root);
        }

        /// <summary>
        /// Waits until exactly one such view is shown, as a person waits for a screen to appear,
        /// and acts on it in the same main-thread call, before a reloaded list can replace it.
        /// </summary>
        public static void WaitForOne<T>(Func<T, bool> match, Action<T> action, Element root = null) where T : Element
        {
            WaitFor(() =>
            {
                var found = FindAll(match, root);
                if (found.Count == 1)
                {
                    action(found[0]);
                }
                return found.Count == 1;
            });
        }

        public static void Click(VisualElement view)
        {
            Run(() => ((Android.Views.ViewGroup)Platform.GetRenderer(view).View).GetChildAt(0).PerformClick());
        }

        /// <summary>
        /// Taps the list row whose item matches.
        /// </summary>
        public static void TapRow<T>(Func<T, bool> match, Element root = null)
        {
            Run(() =>
            {
                var list = FindAll<ListView>(null, root).First(view => view.ItemsSource.OfType<T>().Any(match));
                list.SelectedItem = list.ItemsSource.OfType<T>().First(match);
            });
        }

        private static void walk<T>(Element element, List<T> found, Func<T, bool> match) where T : Element
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            if (element is T view && match(view))
            {
                found.Add(view);
            }
            var children = ((IElementController)element).LogicalChildren.ToList();
            if (element is ListView list)
            {
                children.AddRange(Enumerable.Range(0, list.ItemsSource?.Cast<object>().Count() ?? 0).Select(i => (Element)list.TemplatedItems[i]));
            }
            if (element is ViewCell cell)
            {
                children.Add(cell.View);
            }
            foreach (var child in children.Distinct())
            {
                walk(child, found, match);
            }
        }
    }
}
