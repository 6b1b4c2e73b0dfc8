/*
 * Picks the shown source whenever either bindable property changes, first cancelling any download
 * begun for an earlier choice.
 */
using System;
using System.Reactive.Linq;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace CalvaVio
{
	/// <summary>
	/// Shows FallbackSource until FinalSource, a served file, is on the device; a missing file is
	/// fetched in the background and shown once it arrives.
	/// </summary>
	public class SelnenoImage : CachedImage
	{
		public static readonly BindableProperty FallbackSourceProperty = BindableProperty.Create("FallbackSource", typeof(string), typeof(SelnenoImage), null);

		public string FallbackSource
		{
			get { return (string)GetValue(FallbackSourceProperty); }
			set { SetValue(FallbackSourceProperty, value); }
		}

		public static readonly BindableProperty FinalSourceProperty = BindableProperty.Create("FinalSource", typeof(BasicFile), typeof(SelnenoImage), null);

		public BasicFile FinalSource
		{
			get { return (BasicFile)GetValue(FinalSourceProperty); }
			set { SetValue(FinalSourceProperty, value); }
		}

		private IDisposable downloadSubscription;

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName == FallbackSourceProperty.PropertyName || propertyName == FinalSourceProperty.PropertyName)
			{
				// Disposing the earlier subscription stops a download of an older file from
				// setting Source later.
				downloadSubscription?.Dispose();
				var file = FinalSource;
				if (file != null && file.IsLocalFileUpToDate)
				{
					Source = file.LocalFilePath;
					return;
				}
				Source = FallbackSource;
				if (file != null)
				{
					// LastAsync waits for the final progress report, and ObserveOn moves the
					// update onto the main thread because Source belongs to a view; errors are
					// swallowed, leaving the fallback shown.
					downloadSubscription = SelnenoInjector.GetService<ISyncLogic>().DownloadFiles(false, false, file)
						.LastAsync()
						.ObserveOn(MainThreadScheduler.Default)
						.Subscribe(progress =>
						{
							// Skips the update when FinalSource was changed to another file while
							// this one downloaded.
							if (FinalSource == file)
							{
								Source = file.LocalFilePath;
							}
						}, error => { });
				}
			}
		}
	}
}
