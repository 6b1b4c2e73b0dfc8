/*
 * Models for memory-card games: a stub in the base namespace for list entries, and in a nested
 * namespace the full game, fetched by id, with a shared back image, a default sound and cards that
 * each have an image and a sound.
 */
using System;
using System.Collections.Generic;

namespace CalvaVio
{
  [StubListRemoteGet("/pexeso_games")]
  public class PexesoGameStub : LockableModel
  {
    public class Localization
    {
      public String Title { get; set; }
    }

    public Localizations<Localization> Localizations { get; set; }
    public VersionedBasicFile CoverImage { get; set; }
  }
}

namespace CalvaVio.Model.Implementation.Pexeso
{
  [IdentityRemoteGet("/pexeso_games/{id}")]
  public class PexesoGame : PexesoGameStub
  {
    public BasicFile BackImage { get; set; }
    public BasicFile DefaultSound { get; set; }
    public List<PexesoCard> Cards { get; set; } = new List<PexesoCard>();
  }

  public class PexesoCard : IdentityModel
  {
    public BasicFile Image { get; set; }
    public BasicFile Sound { get; set; }
  }
}
