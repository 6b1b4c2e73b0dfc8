/*
 * Holds the main screen's four content slots, each stored as a named child view model, and the
 * commands that fill or clear them. The media and tales players go into the main slot and the
 * calendar into the left slot. Games and awards share the right slot, so opening one replaces the
 * other. Back presses go to the base handler first, and only then close any open panes.
 */
using CalvaVio;
using Brararen.Properties;
using System;
using Xamarin.Forms;

namespace Brararen
{
	[ViewModel(typeof(MainMenuView))]
	public class MainMenuViewModel : BaseViewModel
	{
		public BaseViewModel LeftViewModel
		{
			get { return GetChildViewModel("LeftViewModel"); }
			set { SetChildViewModel("LeftViewModel", value); }
		}

		public BaseViewModel RightViewModel
		{
			get { return GetChildViewModel("RightViewModel"); }
			set { SetChildViewModel("RightViewModel", value); }
		}

		public BaseViewModel MainViewModel
		{
			get { return GetChildViewModel("MainViewModel"); }
			set { SetChildViewModel("MainViewModel", value); }
		}

		public BaseViewModel DialogViewModel
		{
			get { return GetChildViewModel("DialogViewModel"); }
			set { SetChildViewModel("DialogViewModel", value); }
		}

		public Command OpenMediaPlayerCommand { get; }
		public Command OpenTalesPlayerCommand { get; }
		public Command OpenCalendarCommand { get; }
		public Command OpenAwardsCommand { get; }
		public Command OpenGamesCommand { get; }
		public Command OpenShopCommand { get; }
		public Command CloseOpenedContentCommand { get; }

		public MainMenuViewModel() : base()
		{
			OpenMediaPlayerCommand = new Command(() =>
			{
				MainViewModel = new MediaPlayerViewModel(new MediaItemsViewModel(Strings.TitlePlayer, new[] { "audio", "video" }));
			});

			OpenTalesPlayerCommand = new Command(() =>
			{
				MainViewModel = new MediaPlayerViewModel(new MediaItemsViewModel(Strings.TitleTales, new[] { "tales" }));
			});

			OpenCalendarCommand = new Command(() =>
			{
				LeftViewModel = new CalendarViewModel();
			});

			OpenGamesCommand = new Command(() =>
			{
				RightViewModel = new GameItemsViewModel();
			});

			OpenAwardsCommand = new Command(() =>
			{
				RightViewModel = new AwardsViewModel();
			});

			OpenShopCommand = new Command(() =>
			{
				Device.OpenUri(new Uri("http://www.songshop.example/"));
			});

			// The dialog slot is not cleared here, and CanExecute checks only the three content
			// slots.
			CloseOpenedContentCommand = new Command(() =>
			{
				MainViewModel = null;
				LeftViewModel = null;
				RightViewModel = null;
			}, () =>
			{
				return MainViewModel != null || LeftViewModel != null || RightViewModel != null;
			});
		}

		public override bool OnBackPressed()
		{
			if (base.OnBackPressed())
			{
				return true;
			}

			// CanExecute is called directly, so the check uses the slots' current values.
			// Returning false when nothing is open leaves the back press unhandled at this level.
			if (CloseOpenedContentCommand.CanExecute(null))
			{
				CloseOpenedContentCommand.Execute(null);
				return true;
			}

			return false;
		}
	}
}
