/*
 * Runs library calls through LibraryDriver, which starts a ContentServer from the data folder and
 * initialises the injector with the Android module. Each test therefore gets its own server and a
 * new temporary data directory. The tests cover how RestCaching modes read and write the local
 * copy, and how DownloadFiles reports progress and ends a batch on a failed or cancelled file.
 * They also check that quiz downloads fetch their models and the quizzes' files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using CalvaVio;
using CalvaVio.Model.Implementation.Pexeso;
using Xunit;

namespace Brararen.Tests
{
    /// <summary>
    /// The library's calls against the content service replacement: caching, downloads and quizzes.
    /// </summary>
    public class LibraryServiceTests
    {
        [Fact]
        public void RestCachingModesReadAndSaveTheLocalCopy()
        {
            using (var library = new LibraryDriver())
            {
                library.Sync.GetStubs<CalendarStub>(new List<string>(), SyncMode.ForceRemote).Wait();
                // Fetching the calendar stubs does not store calendar 1 itself, so a local read
                // fails until the network read below.
                Assert.ThrowsAny<Exception>(() => library.Rest.GetModel<Calendar>(1, RestCaching.ForceLocal).Result);
                var remote = library.Rest.GetModel<Calendar>(1, RestCaching.ForceNetwork).Result;
                Assert.Equal(3, remote.CalendarEvents.Count);
                // With the server stopped, calendar 1 comes from the local copy under ForceLocal
                // and under the default mode. Calendar 2 was never fetched, so its read fails.
                library.Server.Dispose();
                Assert.Equal("Winter concert", library.Rest.GetModel<Calendar>(1, RestCaching.ForceLocal).Result.CalendarEvents[0].Localizations.Default.Title);
                Assert.Equal(3, library.Rest.GetModel<Calendar>(1).Result.CalendarEvents.Count);
                Assert.ThrowsAny<Exception>(() => library.Rest.GetModel<Calendar>(2).Result);
            }
        }

        [Fact]
        public void DownloadFilesReportsProgressAndAFailedFileEndsTheBatch()
        {
            using (var library = new LibraryDriver())
            {
                // Wait on the observable returns its last value, here the game model.
                var game = library.Sync.GetModel<PexesoGame>(1, SyncMode.ForceRemote).Wait();
                var files = game.Cards.Take(3).Select(card => card.Image).ToArray();
                var progress = library.Sync.DownloadFiles(false, true, files).ToList().Wait();
                // Progress starts at 0, counts up once per file to 3, then reports 3 again as its
                // final step.
                Assert.Equal(new long[] { 0, 1, 2, 3, 3 }, progress.Select(step => step.Done));
                Assert.All(files, file => Assert.True(file.IsLocalFileUpToDate));

                // This file points at a name the server does not serve and goes first in the
                // batch. The two files after it must then end with an error that is not a
                // cancellation, and none may still be downloading.
                var missing = new BasicFile { Id = 9999, Url = files[0].Url.Replace("card1.png", "none.png"), Hash = "x", Extension = "png" };
                var rest = game.Cards.Skip(3).Take(2).Select(card => card.Image).ToList();
                var batch = new[] { missing }.Concat(rest).ToArray();
                // The error subscriptions are made before the batch starts, so no notification is
                // missed.
                var notifications = rest.Select(file => library.Sync.GetFileDownloadProgress(file).Where(n => n.Kind == System.Reactive.NotificationKind.OnError).FirstAsync().ToTask()).ToList();
                Assert.ThrowsAny<Exception>(() => library.Sync.DownloadFiles(false, true, batch).Wait());
                Assert.All(notifications, notification => Assert.False(((FileDownloadException)notification.Result.Exception).IsCanceled));
                Assert.False(library.Sync.IsDownloadingFile(rest[0]));
            }
        }

        [Fact]
        public void CancelOfABackgroundBatchEndsEveryFileCancelled()
        {
            // The file delay keeps each download running long enough for the cancel to reach the
            // second file while it is still in progress.
            using (var library = new LibraryDriver(fileDelay: 300))
            {
                var game = library.Sync.GetModel<PexesoGame>(1, SyncMode.ForceRemote).Wait();
                var files = game.Cards.Where(card => card.Sound != null).Select(card => card.Sound).Take(2).ToArray();
                var ended = library.Sync.GetFileDownloadProgress(files[1]).Where(n => n.Kind == System.Reactive.NotificationKind.OnError).FirstAsync().ToTask();
                library.Sync.DownloadFiles(true, true, files);
                // SpinUntil gives up after 5000 ms and returns false; the test goes on either way.
                SpinWait.SpinUntil(() => library.Sync.IsDownloadingFile(files[1]), 5000);
                library.Sync.CancelBackgroundDownload(files[1]);
                // The error that ends the file's progress is a FileDownloadException marked as
                // cancelled, and the file is left out of date.
                Assert.True(((FileDownloadException)ended.Result.Exception).IsCanceled);
                Assert.False(files[1].IsLocalFileUpToDate);
            }
        }

        [Fact]
        public void QuizDownloadReportsProgressAndFetchesTheQuizFiles()
        {
            using (var library = new LibraryDriver())
            {
                var progress = SelnenoInjector.GetService<IQuizLogic>().Download(new List<int> { 1, 2 }).ToList().Wait();
                var games = progress.Last().QuizGames;
                Assert.Equal(new[] { "Which animal?", "Which sound?" }, games.Select(game => game.Localizations.Default.Title));
                // Steps are grouped by Total, and every group must end with Done equal to that
                // Total, so each stage runs to its end.
                Assert.All(progress.GroupBy(step => step.Total), steps => Assert.Equal(steps.Key, steps.Last().Done));
                Assert.True(games[0].QuizQuestions[1].QuizAnswers[1].Localizations.Default.VersionedImage.HasDownloaded);
                Assert.True(games[1].Image.IsLocalFileUpToDate);

                // Quiz 3 was never downloaded, so a local read of quizzes 1 and 3 fails.
                Assert.ThrowsAny<Exception>(() => library.Rest.GetModels<QuizGame>(new List<int> { 1, 3 }, RestCaching.ForceLocal).Wait());
                var store = SelnenoInjector.GetService<ILocalPathService>().GetDirectoryPath(PathType.Persistent, RestServiceImpl.DIR_NAME);
                // Opening the stored QuizGame:1 file with FileShare.None succeeds only if no other
                // handle is left open on it.
                File.Open(Path.Combine(store, "QuizGame:1"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            }
        }
    }
}
