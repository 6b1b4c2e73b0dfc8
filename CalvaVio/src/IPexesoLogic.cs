/*
 * Declares downloading by id, or downloading and then starting on a board with a card count, plus
 * a sound switch.
 */
using System;

namespace CalvaVio
{
	public interface IPexesoLogic
	{
		IObservable<PexesoLogicProgressInfo> Download(int id);

		IObservable<IPexesoLogicInfo> DownloadAndStart(int id, int cardsCount, PexesoBoardView pexesoBoard);

		bool IsSoundEnabled { get; set; }
	}
}
