/*
 * Loads the calendar stored under the key "main" through SyncLogic. Each of its events becomes a
 * row showing the local start time and a place.
 */
using CalvaVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace Brararen
{
	[ViewModel(typeof(CalendarView))]
	public class CalendarViewModel : HeaderedListViewModel<CalendarEventViewModel>
	{
		protected override void PerformLoad(SyncMode preferredSyncMode)
		{
			base.PerformLoad(preferredSyncMode);
			// Mapping runs before ObserveOn, so only the final assignment happens on the main
			// thread. On error, HasError is set and IsLoading is left as it was.
			LoadSubscription = SyncLogic.GetModel<CalendarStub, Calendar>(new List<string>() { "main" }, preferredSyncMode)
				.Select((calendar) => calendar.CalendarEvents.Select((evt) => new CalendarEventViewModel(evt)).ToList())
				.ObserveOn(MainThreadScheduler.Default)
				.Subscribe((items) =>
				{
					IsLoading = false;
					Items = items;
				}, (error) => HasError = true);
		}
	}

	public class CalendarEventViewModel : SelnenoModelViewModel<CalendarEvent>
	{

		public string DateText
		{
			get
			{
				return Model.StartAt.ToLocalTime().ToString("dd. MM. yyyy HH:mm");
			}
		}

		public string PlaceText
		{
			get
			{
				// Falls back to the description when the address is null or empty.
				if (!string.IsNullOrEmpty(Model.Address))
				{
					return Model.Address;
				}
				return Model.Localizations.Default.Description;
			}
		}

		public CalendarEventViewModel(CalendarEvent calendarEvent) : base(calendarEvent)
		{
		}
	}
}
