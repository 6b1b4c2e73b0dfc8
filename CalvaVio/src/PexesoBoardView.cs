using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CalvaVio
{
	/// <summary>
	/// The memory-card board: one PexesoImageView a card, laid out in a grid; a tap runs that
	/// card's action.
	/// </summary>
	public class PexesoBoardView : Grid
	{
		private readonly List<PexesoImageView> cardViews = new List<PexesoImageView>();
		private List<Tuple<int, string, string, Action>> cards = new List<Tuple<int, string, string, Action>>();

		/// <summary>
		/// Each card is its board index, face image path, back image path and tap action.
		/// </summary>
		public IEnumerable<Tuple<int, string, string, Action>> Cards
		{
			get { return cards; }
			set
			{
				cards = value.ToList();
				Children.Clear();
				cardViews.Clear();
				var columns = (int)Math.Ceiling(Math.Sqrt(cards.Count * 1.5));
				foreach (var card in cards)
				{
					var cardView = new PexesoImageView(card.Item2, card.Item3, view => card.Item4());
					cardViews.Add(cardView);
					Children.Add(cardView, card.Item1 % columns, card.Item1 / columns);
				}
			}
		}

		public void RevealCard(int index)
		{
			cardViews[index].IsRevealed = true;
		}

		public void UnrevealCard(int index)
		{
			cardViews[index].IsRevealed = false;
		}
	}
}
