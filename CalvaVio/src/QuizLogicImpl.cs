/*
 * Fetches quiz games through the sync logic, preferring remote data with a local fallback, then
 * downloads every media file the games refer to and reports progress. For each game it gathers the
 * game image and each result image. It also takes the "small" versioned image, audio and video
 * from every question localization and every answer localization, and drops nulls. It then passes
 * the whole set to DownloadFiles in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace CalvaVio{
    /// <summary>
    /// Progress value carrying done and total counts along with the whole list of fetched games.
    /// </summary>
    public class QuizLogicProgressInfo : DownloadProgress, IQuizLogicInfo
    {
        public readonly List<QuizGame> QuizGames;

        public QuizLogicProgressInfo(long done, long total, List<QuizGame> quizGames) : base(done, total)
        {
            QuizGames = quizGames;
        }
    }

    public class QuizLogicImpl : IQuizLogic
	{
        private readonly ISyncLogic syncLogic;

        public QuizLogicImpl(ISyncLogic syncLogic)
        {
            this.syncLogic = syncLogic;
        }

        public IObservable<QuizLogicProgressInfo> Download(List<int> ids)
        {
            // SelectMany merges the progress streams of all games. Each emitted value counts only
            // one game's files, not a total across games.
            return syncLogic.GetModels<QuizGame>(ids, SyncMode.TryRemoteFallbackLocal)
                            .SelectMany((games)=>{
                                return from game in games.ToObservable()
                                       from filesProgress in Observable.Return<BasicFile>(game.Image)
                                           .Concat(game.QuizResults.ToObservable().Select((QuizResult result) => result.Image))
                                           .Concat(game.QuizQuestions.ToObservable()
                                               .SelectMany((QuizQuestion question) => question.Localizations.Values.ToObservable())
                                               .SelectMany((QuizQuestion.Localization loc) => new BasicFile[] { loc.VersionedImage["small"], loc.Audio, loc.Video }.ToObservable()))
                                           .Concat(game.QuizQuestions.ToObservable()
                                               .SelectMany((QuizQuestion question) => question.QuizAnswers.ToObservable())
                                               .SelectMany((QuizAnswer answer) => answer.Localizations.Values.ToObservable())
                                               .SelectMany((QuizAnswer.Localization loc) => new BasicFile[] { loc.VersionedImage["small"], loc.Audio, loc.Video }.ToObservable()))
                                           .Where((BasicFile file) => file != null)
                                           .ToArray()
                                           .SelectMany((BasicFile[] files) => syncLogic.DownloadFiles(false, false, files))
                                       select new QuizLogicProgressInfo(filesProgress.Done + 1, filesProgress.Total + 1, games);
                            });
        }
    }
}
