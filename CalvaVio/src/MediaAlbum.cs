/*
 * Models for media albums: a lockable, taggable stub for list entries and a full album, fetched by
 * id, with audio, video and image tracks. Audio and video tracks give the local path of their file
 * for the device language, while image tracks only carry an image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace CalvaVio
{
  [StubListRemoteGet("/media_albums")]
  public class MediaAlbumStub : TaggableLockableModel
  {
    public class Localization
    {
      public String Title { get; set; }
    }

    public Localizations<Localization> Localizations { get; set; }
    public VersionedBasicFile CoverImage { get; set; }
  }

  [IdentityRemoteGet("/media_albums/{id}")]
  public class MediaAlbum : MediaAlbumStub
  {
    public List<AudioTrack> AudioTracks { get; set; } = new List<AudioTrack>();
    public List<VideoTrack> VideoTracks { get; set; } = new List<VideoTrack>();
    public List<ImageTrack> ImageTracks { get; set; } = new List<ImageTrack>();

    [JsonIgnore]
    public IEnumerable<MediaTrack> AllTracks
    {
      // Video tracks come first, then audio; image tracks are not MediaTrack and are left out.
      get { return VideoTracks.Concat<MediaTrack>(AudioTracks); }
    }
  }

  public abstract class MediaTrack : LockableModel, IPlayableModel
  {
    public VersionedBasicFile CoverImage { get; set; }

    [JsonIgnore]
    public abstract String LocalPlayablePath { get; }
  }

  public class AudioTrack : MediaTrack
  {
    public class Localization
    {
      public String Title { get; set; }
      public VersionedBasicFile Audio { get; set; }
    }

    public Localizations<Localization> Localizations { get; set; }

    public override String LocalPlayablePath
    {
      // Gives "" when any link of the chain is null; the versioned file itself also gives "" when
      // no version is downloaded.
      get { return Localizations?.Default?.Audio?.LocalFilePath ?? ""; }
    }
  }

  public class VideoTrack : MediaTrack
  {
    public class Localization
    {
      public String Title { get; set; }
      public VersionedBasicFile Video { get; set; }
    }

    public Localizations<Localization> Localizations { get; set; }

    public override String LocalPlayablePath
    {
      get { return Localizations?.Default?.Video?.LocalFilePath ?? ""; }
    }
  }

  public class ImageTrack : IdentityModel
  {
    public VersionedBasicFile Image { get; set; }
  }
}
