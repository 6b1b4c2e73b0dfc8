/*
 * Shows a fixed list with one entry. Tapping that entry restores earlier purchases, and the
 * outcome appears as text on the same entry. PerformLoad builds the list locally without waiting
 * on a load, and ItemCommand does nothing for taps on any item except the first.
 */
using CalvaVio;
using Brararen.Properties;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Xamarin.Forms;

namespace Brararen
{
	[ViewModel(typeof(AwardsView))]
	public class AwardsViewModel : HeaderedListViewModel<AwardViewModel>
	{
		public Command<object> ItemCommand { get; private set; }

		public AwardsViewModel()
		{
			ItemCommand = new Command<object>((item) =>
			{
				if (Items.Count > 0 && item == Items[0])
				{
					// Results are observed on the main thread because the handlers change bound
					// properties. Success and error each put a message in ErrorText, and on iOS
					// Items is reassigned to a new list holding the same entries.
					SyncLogic.RestorePurchases().ObserveOn(MainThreadScheduler.Default).Subscribe((data) =>
					{
						Items[0].ErrorText = Strings.TextPurchasesRestored;
						if (Device.RuntimePlatform == Device.iOS)
						{
							Items = new List<AwardViewModel>(Items);
						}
					}, (error) =>
					{
						Items[0].ErrorText = Strings.TextPurchasesRestoreError;
						if (Device.RuntimePlatform == Device.iOS)
						{
							Items = new List<AwardViewModel>(Items);
						}
					});
				}
			});
		}

		protected override void PerformLoad(SyncMode preferredSyncMode)
		{
			base.PerformLoad(preferredSyncMode);
			// The list is built in place, so loading ends at once.
			IsLoading = false;
			Items = new List<AwardViewModel>()
			{
				new AwardViewModel(Strings.TitlePurchasesRestore, "ic_restore_purchases")
			};
		}
	}

	public class AwardViewModel : SimpleBaseViewModel
	{
		private string errorText;

		public string Title { get; private set; }
		public string Image { get; private set; }
		public string ErrorText
		{
			get
			{
				return errorText;
			}
			set
			{
				errorText = value;
				OnPropertyChanged(nameof(ErrorText));
				OnPropertyChanged(nameof(IsErrorVisible));
			}
		}

		public bool IsErrorVisible
		{
			get
			{
				return !string.IsNullOrWhiteSpace(ErrorText);
			}
		}

		public AwardViewModel(string title, string image)
		{
			Title = title;
			Image = image;
		}
	}
}
