/*
 * Describes a player that starts a list of IPlayableModel items at an index and moves back and
 * forward through them. It reports state and progress as observables. IsPaused and Progress can be
 * set to control playback.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CalvaVio
{
	public interface IMediaPlayerService
	{
		bool IsStarted { get; }
		bool IsPaused { get; set; }
		int Duration { get; }
		float Progress { get; set; }
		bool IsPlayingVideo { get; }
		IPlayableModel CurrentModel { get; }
		MediaPlayerVideoView TargetView { get; set; }
		void Start(List<IPlayableModel> models, int index = 0);
		void StartPrevious();
		void StartNext();
		void Stop();
		IObservable<MediaPlayerState> StateObservable { get; }
		IObservable<MediaPlayerProgress> ProgressObservable { get; }
	}
}
