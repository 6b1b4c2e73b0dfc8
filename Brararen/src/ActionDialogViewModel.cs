using CalvaVio;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Brararen
{
	[ViewModel( typeof( ActionDialogView ) )]
	public class ActionDialogViewModel : SelnenoActionDialogViewModel
	{
		private readonly bool closable;
		public bool IsClosable
		{
			get { return closable; }
		}
		/// <summary>
		/// Extra text shown under the title, such as the records after a game.
		/// </summary>
		public string InfoText { get; }
		public ActionDialogViewModel( string title, List<Entry> entries, bool closable = true, string infoText = "" ) : base( title, entries )
		{
			this.closable = closable;
			this.InfoText = infoText;

			Command oldCommand = CloseCommand;
			// Wraps the base close command so it runs unchanged but can only execute when
			// closable; a non-closable dialog stays open until an action is picked.
			CloseCommand = new Command( obj => oldCommand.Execute( null ), arg => this.closable );
		}
	}
}
