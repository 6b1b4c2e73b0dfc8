/*
 * Drives the media list screen, which shows either the album tiles matching the constructor's tags
 * or, once an album is chosen, that album's video and audio tracks. SelectedAlbumStub is the mode
 * switch: PerformLoad reads it to pick which sync query to run, ItemOptionsCommand sets it when an
 * album tile is chosen, and CloseCommand clears it to go back. SelectedAlbum holds the fully
 * loaded album and gates both item commands. Tapping a downloaded track starts playback of the
 * album's unlocked tracks, and every other case opens an action dialog through the parent player's
 * DialogViewModel. MediaAlbumViewModel adapts an album stub to the shared item interface.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using CalvaVio;
using System.Windows.Input;
using Brararen.Properties;

namespace Brararen
{
    [ViewModel(typeof(MediaItemsView))]
	public class MediaItemsViewModel : HeaderedListViewModel<IMediaItemViewModel>
	{
		/// <summary>
		/// Placeholder image names for album tiles; MediaAlbumViewModel picks one by album Id
		/// modulo the array length, and each array has six entries.
		/// </summary>
		public static readonly string[] AUDIO_LIST_IMAGES = { "img_list_audio1", "img_list_audio2", "img_list_audio3", "img_list_audio4", "img_list_audio5", "img_list_audio6" };
		public static readonly string[] VIDEO_LIST_IMAGES = { "img_list_video1", "img_list_video2", "img_list_video3", "img_list_video4", "img_list_video5", "img_list_video6" };
		public static readonly string[] TALE_LIST_IMAGES = { "img_list_tale1", "img_list_tale2", "img_list_tale3", "img_list_tale4", "img_list_tale5", "img_list_tale6" };

        public string title;
		public string Title
		{
			get { return title; }
			// Only the first non-null title ever assigned is kept in formerTitle, so the
			// constructor's title becomes the list title that PerformLoad restores after leaving
			// an album. Later album titles do not overwrite it.
			set { title = value; OnPropertyChanged("Title"); if (formerTitle == null) formerTitle = value; }
		}

        private string formerTitle;

        /// <summary>
        /// Reads and writes the parent MediaPlayerViewModel's DialogViewModel, which in turn
        /// forwards to the main menu, so dialogs built here are shown at that level.
        /// </summary>
        public BaseViewModel DialogViewModel
        {
            get { return ((MediaPlayerViewModel)ParentViewModel).DialogViewModel; }
            set { ((MediaPlayerViewModel)ParentViewModel).DialogViewModel = value; }
        }

        public Command<IMediaItemViewModel> ItemTappedCommand { get; }
		public Command<IMediaItemViewModel> ItemOptionsCommand { get; }

		public MediaAlbum SelectedAlbum { get; protected set; }
		public MediaAlbumStub SelectedAlbumStub { get; protected set; }

        /// <summary>
        /// Tags passed to SyncLogic.GetStubs to choose which album stubs appear in the top-level
        /// list.
        /// </summary>
        private readonly List<string> albumTags;

        private readonly IMediaPlayerService mediaPlayerService;

		/// <summary>
		/// Version key used to pick the concrete file out of a VersionedBasicFile for download
		/// progress, cancel and download actions.
		/// </summary>
		protected static readonly string DEFAULT_VERSION = "medium";

        public MediaItemsViewModel(string title, params string[] albumTags)
        {
			Title = title;
            this.albumTags = albumTags.ToList();
			mediaPlayerService = SelnenoInjector.GetService<IMediaPlayerService>();

            // Back navigation works in two steps: inside an album it clears both selections and
            // reloads the album list, and at the top level it hands off to the parent player's
            // CloseCommand if that command can run.
            CloseCommand = new Command(() =>
                {
                    if (SelectedAlbumStub != null)
                    {
						SelectedAlbum = null;
						SelectedAlbumStub = null;
						PerformLoad(SyncMode.TryLocalThanRemote);
                    }
                    else
                    {
                        var closeCommand = ((MediaPlayerViewModel)ParentViewModel)?.CloseCommand;
                        if (closeCommand != null && closeCommand.CanExecute(null))
                            closeCommand.Execute(null);
                    }
                });

            // A tap plays directly only when an album is open and the tapped track's
            // default-localization file for its kind has been downloaded; a missing localization
            // counts as not downloaded through the ?? false. Every other case, including tapping
            // an album tile, falls through to ItemOptionsCommand. That property is read when the
            // lambda runs, so it is already assigned by then.
            ItemTappedCommand = new Command<IMediaItemViewModel>(viewModel =>
                    {
                        if (SelectedAlbum != null)
                        {
                            var validatedForPlayback = false;
                            MediaTrack mediaTrack = null; // for identifying playing track

                            if (viewModel is AudioTrackViewModel)
                            {
                                mediaTrack = (viewModel as AudioTrackViewModel).Model;
                                validatedForPlayback = (viewModel as AudioTrackViewModel).Model.Localizations?.Default?.Audio?.HasDownloaded ?? false;
                            }
                            else if (viewModel is VideoTrackViewModel)
                            {
                                mediaTrack = (viewModel as VideoTrackViewModel).Model;
                                validatedForPlayback = (viewModel as VideoTrackViewModel).Model.Localizations?.Default?.Video?.HasDownloaded ?? false;
                            }

                            if (validatedForPlayback)
                            {
                                // The playback queue is the album's unlocked tracks in getTracks
                                // order, videos before audio, and the start index is the tapped
                                // track's position in that filtered list. Example: videos V1
                                // (locked) and V2, audio A1 to A3; the queue is V2, A1, A2, A3,
                                // and tapping A2 starts at index 2.
                                var unlockedTracks = getTracks(SelectedAlbum)
                                    .Where(t => !t.IsLocked)            // ! means unlocked
                                    .Select(t => t as IPlayableModel)
                                    .ToList();
                                
                                startPlaying(unlockedTracks, unlockedTracks.IndexOf(mediaTrack as IPlayableModel));
                            }
                            else
                            {
                                ItemOptionsCommand.Execute(viewModel);
                            }
                        }
                        else
                        {
                            ItemOptionsCommand.Execute(viewModel);
                        }
                    });
            
            ItemOptionsCommand = new Command<IMediaItemViewModel>(viewModel =>
                    {
                        if (SelectedAlbum != null)
                        {
                            // Builds the same queue as ItemTappedCommand, so the dialog's Play
                            // entry starts at the matching position.
                            var unlockedTracks = getTracks(SelectedAlbum)           // unlocked tracks of selected album
                                .Where(t => !t.IsLocked)            // ! means unlocked
                                .Select(t => t as IPlayableModel)       
                                .ToList();

                            // Collects files rather than tracks: the default-localization audio or
                            // video file of every track, locked or not, that has not been
                            // downloaded yet. These files feed the download-all entry.
                            var allTracks = getTracks(SelectedAlbum)
                                .Select(t => {
                                    if (t is AudioTrack)
                                        return (t as AudioTrack).Localizations.Default.Audio;
                                    
                                    if (t is VideoTrack)
                                        return (t as VideoTrack).Localizations.Default.Video;
                                    
                                    return null;
                                })
                                .Where(f => f != null && !f.HasDownloaded)
                                .ToList();

                            // Any item that is not an AudioTrackViewModel is treated as a
                            // VideoTrackViewModel here.
                            MediaTrack selectedTrack = viewModel is AudioTrackViewModel ?
                                        (MediaTrack)(viewModel as AudioTrackViewModel).Model :
                                        (viewModel as VideoTrackViewModel).Model;
                            
                            // The dialog is assigned through DialogViewModel, so it is shown by
                            // the parent chain rather than by this view model.
                            DialogViewModel = createActionDialog(
                                        viewModel,
                                        SelectedAlbum.ContentLocker,
                                        selectedTrack.ContentLocker,

                                        allTracks,
                                        viewModel.DataFile,

                                        unlockedTracks,
                                        unlockedTracks.IndexOf(selectedTrack as IPlayableModel));
                        }
                        else
                        {
                            // With no album open, the tapped item is an album tile. Storing its
                            // stub switches the screen to that album, and the reload fetches the
                            // full album.
                            SelectedAlbum = null;
                            SelectedAlbumStub = (viewModel as MediaAlbumViewModel).Model;

                            PerformLoad(SyncMode.TryLocalThanRemote);
                        }
                    });
		}

		/// <summary>
		/// Rebuilds Items for the current mode after base.PerformLoad. Items is emptied first so
		/// the previous mode's entries disappear while loading. Results are observed on
		/// MainThreadScheduler before bindable properties are touched, and a failed load in either
		/// branch sets HasError instead of clearing IsLoading.
		/// </summary>
		protected override void PerformLoad(SyncMode preferredSyncMode)
		{
			base.PerformLoad(preferredSyncMode);

			if (SelectedAlbumStub == null)
			{
				Items = new List<IMediaItemViewModel>();
				// Restores the list title saved by the Title setter, replacing any album title
				// left from a previous album view.
				Title = formerTitle;

                // Each emission of album stubs replaces the whole list with one
                // MediaAlbumViewModel per stub.
                LoadSubscription = SyncLogic.GetStubs<MediaAlbumStub>(albumTags, preferredSyncMode)
													.Select(albums => albums.Select<MediaAlbumStub, IMediaItemViewModel>(album => new MediaAlbumViewModel(album)).ToList())
												   .ObserveOn(MainThreadScheduler.Default)
												   .Subscribe(
					items =>
					{
						Items = items;

						IsLoading = false;
					},
					error =>
					{
                        HasError = true;
                    });
			}
			else
			{
				Items = new List<IMediaItemViewModel>();
				Title = SelectedAlbumStub.Localizations.Default.Title;

				// SelectedAlbum is set inside Select, before ObserveOn, so the commands and
				// MediaPlayerViewModel's player image can already use it when the items reach the
				// main thread.
				LoadSubscription = SyncLogic.GetModel<MediaAlbum>(SelectedAlbumStub.Id, preferredSyncMode)
							   .Select(
					album =>
					{
						SelectedAlbum = album;

						return getItemsViewModels(album);
					})
								.ObserveOn(MainThreadScheduler.Default)
								.Subscribe(
					items =>
					{
						// Album tiles have a null DataFile and are skipped. Each track gets its
						// own progress subscription on the DEFAULT_VERSION file, kept in
						// Subscriptions rather than in LoadSubscription.
						foreach (var item in items.Where(i => i.DataFile != null))
						{
                            var sub = SyncLogic.GetFileDownloadProgress(item.DataFile[DEFAULT_VERSION])
                                    .ObserveOn(MainThreadScheduler.Default)
                                    .Subscribe(
                                        notif =>
                                        {
                                            // Each value is a Reactive notification. OnNext
                                            // carries the current download ratio, while completion
                                            // or error resets progress to -1 and calls RefreshAll
                                            // on the audio or video track item.
                                            if (notif.Kind == System.Reactive.NotificationKind.OnNext)
                                            {
                                                item.DataProgress = notif.Value.Ratio;
                                            }
                                            else
                                            {
                                                item.DataProgress = -1;
                                                if(item is VideoTrackViewModel){
                                                    (item as VideoTrackViewModel).RefreshAll();
                                                }else if(item is AudioTrackViewModel){
                                                    (item as AudioTrackViewModel).RefreshAll();
                                                }
                                            }
                                        });
                            Subscriptions.Add(sub);
                        }

                        Items = items;

						IsLoading = false;
					},
					error =>
					{
                        HasError = true;
                    });
            }
        }

		/// <summary>
		/// Maps each track to an item view model in getTracks order. Audio items also get whether
		/// the album carries the tales tag, and both kinds receive ItemOptionsCommand.
		/// </summary>
		private List<IMediaItemViewModel> getItemsViewModels(MediaAlbum mediaAlbum)
		{
			return getTracks(mediaAlbum)
				?.Select<MediaTrack, IMediaItemViewModel>(
				track =>
				{
					if (track is AudioTrack)
						return new AudioTrackViewModel(mediaAlbum.HasTag("tales"), track as AudioTrack, ItemOptionsCommand);

                    if (track is VideoTrack)
                        return new VideoTrackViewModel(track as VideoTrack, ItemOptionsCommand);

                    return null;
                })
                .ToList();
        }

        /// <summary>
        /// Returns a new list of video tracks followed by audio tracks; this order defines the
        /// playback queue and the index lookups in both commands.
        /// </summary>
        private List<MediaTrack> getTracks(MediaAlbum mediaAlbum)
        {
            var tracks = new List<MediaTrack>();

            tracks.AddRange(mediaAlbum.VideoTracks);
            tracks.AddRange(mediaAlbum.AudioTracks);

            return tracks;
        }

        private void startPlaying(List<IPlayableModel> playableModels, int playableIndex)
		{
			mediaPlayerService.Start(playableModels, playableIndex);
		}

        /// <summary>
        /// Builds the entries for the track options dialog from the first matching state: locked
        /// track, download in progress, not downloaded, or downloaded. A locked track with no store
        /// product, and no locked album with a store product, yields a dialog with no entries. The
        /// dialog title is the item's title.
        /// </summary>
        private ActionDialogViewModel createActionDialog(
                IMediaItemViewModel viewModel, 
                ContentLocker albumLocker, ContentLocker trackLocker, 
                List<VersionedBasicFile> albumFiles, VersionedBasicFile trackFile, 
                List<IPlayableModel> playableModels, int playableIndex
            )
        {
			var dialogEntryList = new List<SelnenoActionDialogViewModel.Entry>();
			
			if (trackLocker != null && trackLocker.Locked)
			{
				if (trackLocker.StoreProduct != null)
				{
					// buy current track only
					dialogEntryList.Add(
						new SelnenoActionDialogViewModel.Entry(
							Strings.ButtonBuy + " " + trackLocker.StoreProduct.Price,
							() => SyncLogic.Purchase(true, trackLocker)));
				}
				else if (albumLocker != null && albumLocker.Locked && albumLocker.StoreProduct != null)
				{
					// buy whole album (and by that also the track)
					dialogEntryList.Add(
						new SelnenoActionDialogViewModel.Entry(
							Strings.ButtonBuyAll + " " + albumLocker.StoreProduct.Price,
							() => SyncLogic.Purchase(true, albumLocker)));
				}
			}
			else if (trackFile != null && SyncLogic.IsDownloadingFile(trackFile[DEFAULT_VERSION]))
            {
                // cancel current download
				dialogEntryList.Add(
					new SelnenoActionDialogViewModel.Entry(
						Strings.ButtonCancelDownload,
						() => SyncLogic.CancelBackgroundDownload(trackFile[DEFAULT_VERSION])));
			}
			else if (trackFile != null && !trackFile.HasDownloaded)
            {
                // download current track, option for downloading all tracks in current album
				dialogEntryList.Add(
					new SelnenoActionDialogViewModel.Entry(
						Strings.ButtonDownload,
						() => SyncLogic.DownloadFiles(true, true, new BasicFile[] { trackFile[DEFAULT_VERSION] })));

                // Download-all is offered only when the album still has at least one undownloaded
                // file. Its entry carries TextReallyDownloadAll as a third argument, as the delete
                // entry does with TextReallyDelete.
                if(albumFiles.Count > 0){
                    dialogEntryList.Add(
                        new SelnenoActionDialogViewModel.Entry(
                            Strings.ButtonDownloadAll,
                            () => SyncLogic.DownloadFiles(true, true, (albumFiles.Select(
                                file => file[DEFAULT_VERSION])).ToArray()),
                                Strings.TextReallyDownloadAll));
                }
            }
			else if (trackFile != null)
			{
				// For a track that is downloaded and not being downloaded, the dialog offers to
				// play from this track's position in the unlocked queue or to delete the local
				// copy.
				dialogEntryList.Add(
					new SelnenoActionDialogViewModel.Entry(
						Strings.ButtonPlay,
						() => startPlaying(playableModels, playableIndex)));

				dialogEntryList.Add(
					new SelnenoActionDialogViewModel.Entry(
						Strings.ButtonDelete,
						() => trackFile.DeleteLocal(),
                        Strings.TextReallyDelete));
			}

            return new ActionDialogViewModel(viewModel.Title, dialogEntryList, true);
		}
    }

    /// <summary>
    /// Adapts an album stub to the item interface so album tiles share the list with track items.
    /// It has no data file, never shows progress, and reports itself as neither locked nor not
    /// locked.
    /// </summary>
    public class MediaAlbumViewModel : SelnenoModelViewModel<MediaAlbumStub>, IMediaItemViewModel
    {
        public string Title { get { return Model.Localizations.Default.Title; } }

        public BasicFile CoverImage { get { return Model.CoverImage?["medium"]; } }
        public string FallbackImage {
            get
            {
                // Tales is checked before video, so an album with both tags gets a tale image.
                // Example: Id 14 with only the video tag gives 14 % 6 = 2, which selects
                // img_list_video3.
                if(Model.HasTag("tales"))
                    return MediaItemsViewModel.TALE_LIST_IMAGES[
                        Model.Id % MediaItemsViewModel.TALE_LIST_IMAGES.Length];

                if (Model.HasTag("video"))
                    return MediaItemsViewModel.VIDEO_LIST_IMAGES[
                          Model.Id % MediaItemsViewModel.VIDEO_LIST_IMAGES.Length];

                return MediaItemsViewModel.AUDIO_LIST_IMAGES[
                      Model.Id % MediaItemsViewModel.AUDIO_LIST_IMAGES.Length];
            }
        }

        // mediaItemViewModel
        public VersionedBasicFile DataFile { get { return null; } }
        public double DataProgress { get; set; } = -1;
        public bool IsProgressVisible { get { return false; } }

        public bool IsLocked { get { return false; } }
        public bool IsNotLocked { get { return false; } }
        public ICommand OpenOptionsCommand { get; protected set; }

        public MediaAlbumViewModel(MediaAlbumStub model) : base(model) { }
    }
}
