/*
 * Models for quiz games: a stub for list entries and a full game with an image, results and
 * questions, where each question and each answer carries a versioned image, audio and video per
 * language.
 */
using System;
using System.Collections.Generic;

namespace CalvaVio
{
  /// <summary>
  /// Has no members, so it constrains nothing beyond the type itself.
  /// </summary>
  public interface IQuizLogicInfo
  {
  }

  [StubListRemoteGet("/quiz_games")]
  public class QuizGameStub : LockableModel
  {
    public class Localization
    {
      public String Title { get; set; }
    }

    public Localizations<Localization> Localizations { get; set; }
    public VersionedBasicFile CoverImage { get; set; }
  }

  /// <summary>
  /// Unlike the other games, full quizzes are fetched as a list, several ids in one request path.
  /// </summary>
  [IdentityListRemoteGet("/quiz_games/by_ids/{ids}")]
  public class QuizGame : QuizGameStub
  {
    public BasicFile Image { get; set; }
    public List<QuizResult> QuizResults { get; set; } = new List<QuizResult>();
    public List<QuizQuestion> QuizQuestions { get; set; } = new List<QuizQuestion>();
  }

  public class QuizResult : IdentityModel
  {
    public BasicFile Image { get; set; }
  }

  public class QuizQuestion : IdentityModel
  {
    public class Localization
    {
      public VersionedBasicFile VersionedImage { get; set; }
      public BasicFile Audio { get; set; }
      public BasicFile Video { get; set; }
    }

    public Localizations<Localization> Localizations { get; set; }
    public List<QuizAnswer> QuizAnswers { get; set; } = new List<QuizAnswer>();
  }

  public class QuizAnswer : IdentityModel
  {
    public class Localization
    {
      public VersionedBasicFile VersionedImage { get; set; }
      public BasicFile Audio { get; set; }
      public BasicFile Video { get; set; }
    }

    public Localizations<Localization> Localizations { get; set; }
  }
}
