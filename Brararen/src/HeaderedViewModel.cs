/*
 * Gives headered screens a CloseCommand that forwards to the parent menu's command for closing
 * opened content.
 */
using Xamarin.Forms;

namespace Brararen
{
	public abstract class HeaderedViewModel : LoadingViewModel
	{
		public Command CloseCommand { get; protected set; }

        public HeaderedViewModel()
        {
            CloseCommand = new Command(() =>
            {
                // A direct cast: a parent of another type throws, while a null parent or command
                // makes closing a no-op.
                var root = ((MainMenuViewModel)ParentViewModel);
                var command = root?.CloseOpenedContentCommand;
                if (command != null && command.CanExecute(null))
                {
                    command.Execute(null);
                }
            });
        }
	}
}
