/*
 * Runs a memory card game. PerformLoad asks IPexesoLogic to download and start game pexesoId with
 * 24 cards on the board view captured in OnPrepareView. It turns the resulting stream of info
 * objects into progress, the end of loading, and dialogs. Sound toggling writes straight to the
 * logic service and refreshes the sound button image.
 */
using Xamarin.Forms;
using System;
using System.Reactive.Linq;
using Brararen.Properties;
using System.Collections.Generic;
using CalvaVio;

namespace Brararen
{
	[ViewModel(typeof(PexesoGameView))]
	public class PexesoGameViewModel : LoadingViewModel
	{
		private float progress;
		public float Progress
		{
			get { return progress; }
			set { progress = value; OnPropertyChanged("Progress"); }
		}

		public string SoundButtonImage {
			get { 
				return pexesoLogic.IsSoundEnabled ? "btn_sound_on" : "btn_sound_off";
			}
		}

		private readonly int pexesoId;
		private readonly IPexesoLogic pexesoLogic;
		private PexesoBoardView pexesoBoard;

		public BaseViewModel DialogViewModel
		{
			get
			{
				return GetChildViewModel("DialogViewModel");
			}
			set
			{
				SetChildViewModel("DialogViewModel", value);
			}
		}

		public Command CloseCommand { get; }
		public Command ToggleSoundCommand { get; }

		public PexesoGameViewModel(int id)
		{
			pexesoId = id;

			pexesoLogic = SelnenoInjector.GetService<IPexesoLogic>();

			CloseCommand = new Command(() => Navigation.Pop(true) );
			ToggleSoundCommand = new Command(() => {
				pexesoLogic.IsSoundEnabled = !pexesoLogic.IsSoundEnabled;
				OnPropertyChanged ("SoundButtonImage");
			});
		}

		public override void OnPrepareView(View view)
		{
			base.OnPrepareView(view);
			// The board passed to DownloadAndStart is this field, so it is null if loading begins
			// before the view is prepared or after it is unprepared.
			pexesoBoard = (view as PexesoGameView).PexesoBoard;
		}

		public override void OnUnprepareView(View view)
		{
			pexesoBoard = null;
			base.OnUnprepareView(view);
		}

		private static readonly int CARDS_COUNT = 24;

		protected override void PerformLoad(SyncMode preferredSyncMode)
		{
			base.PerformLoad(preferredSyncMode);

            LoadSubscription = pexesoLogic
                .DownloadAndStart(pexesoId, CARDS_COUNT, pexesoBoard)
                .ObserveOn(MainThreadScheduler.Default)
                .Subscribe(pexesoLogicInfo =>
                {
                    // Progress infos update the bar and a start info ends loading. The dialog
                    // checks below run for every info, whatever its type.
                    if (pexesoLogicInfo is PexesoLogicProgressInfo)
                        Progress = (pexesoLogicInfo as PexesoLogicProgressInfo).Ratio;
                    else if (pexesoLogicInfo is PexesoLogicStartInfo)
                        IsLoading = false;

                    // A download need takes precedence over ShowInfo. The records dialog shows the
                    // best pair count when it is zero or more, for example 7 formatted into
                    // TextHighScores, and shows the no-scores text for negative values. Its Start
                    // entry runs this view model's CloseCommand.
                    if (pexesoLogicInfo.NeedsDownload)
                        DialogViewModel = new ActionDialogViewModel(
                            Strings.HeaderMissingContent,
                            new List<SelnenoActionDialogViewModel.Entry>()
                            {
                                new SelnenoActionDialogViewModel.Entry(Strings.ButtonReload, Reload)
                            },
                            true);
                    else if (pexesoLogicInfo.ShowInfo)
                        DialogViewModel = new ActionDialogViewModel(
                            Strings.HeaderRecords,
                            new List<SelnenoActionDialogViewModel.Entry> {
                                new SelnenoActionDialogViewModel.Entry(Strings.ButtonStart, () => CloseCommand.Execute(null))
                            }, false,
                            pexesoLogicInfo.Records.BestPairsCount >= 0 ?
                                string.Format(Strings.TextHighScores, pexesoLogicInfo.Records.BestPairsCount) :
                                Strings.TextNoHighScores
                        );
                },
                error =>
                {
                    HasError = true;
                });
        }

        /// <summary>
        /// Wraps ReloadCommand as a parameterless action so it can serve as the callback for the
        /// reload dialog entry.
        /// </summary>
        private void Reload()
        {
            ReloadCommand.Execute(null);
        }
	}
}
