using System;
using System.Collections.Generic;
using System.Linq;
using CalvaVio.Model.Implementation.Pexeso;

namespace CalvaVio
{
	/// <summary>
	/// What the memory-card game reports: progress, the dealt board, ticks, taps and the finish.
	/// </summary>
	public interface IPexesoLogicInfo
	{
		bool NeedsDownload { get; }
		bool ShowInfo { get; }
		PexesoRecords Records { get; }
	}

	/// <summary>
	/// Kept with the game; BestPairsCount is -1 until the game has been finished once.
	/// </summary>
	public class PexesoRecords
	{
		public int BestPairsCount { get; set; } = -1;
	}

	public class PexesoLogicProgressInfo : DownloadProgress, IPexesoLogicInfo
	{
		public readonly PexesoGame PexesoGame;

		public bool NeedsDownload { get { return false; } }
		public bool ShowInfo { get { return false; } }
		public PexesoRecords Records { get { return null; } }

		public PexesoLogicProgressInfo(long done, long total, PexesoGame pexesoGame) : base(done, total)
		{
			PexesoGame = pexesoGame;
		}
	}

	public class PexesoLogicStartInfo : IPexesoLogicInfo
	{
		public readonly PexesoGame PexesoGame;
		public readonly List<Tuple<int, string, string, Action>> Cards;

		/// <summary>
		/// True when, at dealing, some of the game's files are not on the device.
		/// </summary>
		public bool NeedsDownload { get; private set; }
		public bool ShowInfo { get { return false; } }
		public PexesoRecords Records { get { return null; } }

		public PexesoLogicStartInfo(PexesoGame pexesoGame, List<Tuple<int, string, string, Action>> cards)
		{
			PexesoGame = pexesoGame;
			Cards = cards;
			NeedsDownload = new[] { pexesoGame.BackImage, pexesoGame.DefaultSound }
				.Concat(pexesoGame.Cards.SelectMany(card => new[] { card.Image, card.Sound }))
				.Any(file => file != null && !file.IsLocalFileUpToDate);
		}
	}

	public class PexesoLogicTimeInfo : IPexesoLogicInfo
	{
		public bool NeedsDownload { get { return false; } }
		public bool ShowInfo { get { return false; } }
		public PexesoRecords Records { get { return null; } }
	}

	public class PexesoLogicCardInfo : IPexesoLogicInfo
	{
		public readonly int CardIndex;
		public readonly PexesoCard PexesoCard;

		public bool NeedsDownload { get { return false; } }
		public bool ShowInfo { get { return false; } }
		public PexesoRecords Records { get { return null; } }

		public PexesoLogicCardInfo(int cardIndex, PexesoCard pexesoCard)
		{
			CardIndex = cardIndex;
			PexesoCard = pexesoCard;
		}
	}

	/// <summary>
	/// Updates the game's records with the pairs turned over in this game and shows them.
	/// </summary>
	public class PexesoLogicFinishedInfo : IPexesoLogicInfo
	{
		private static readonly string RECORDS_KEY = "Records";

		public bool NeedsDownload { get { return false; } }
		public bool ShowInfo { get { return true; } }
		public PexesoRecords Records { get; private set; }

		public PexesoLogicFinishedInfo(PexesoGame pexesoGame, int pairsCount)
		{
			Records = pexesoGame.GetData(RECORDS_KEY, new PexesoRecords());
			if (Records.BestPairsCount < 0 || pairsCount < Records.BestPairsCount)
			{
				Records = new PexesoRecords { BestPairsCount = pairsCount };
				pexesoGame.PutData(RECORDS_KEY, Records);
			}
		}
	}
}
