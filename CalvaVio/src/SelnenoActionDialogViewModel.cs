/*
 * Base view model for a dialog that lists actions by title. Picking an entry with no confirmation
 * text runs its action at once and asks the parent view model to remove this dialog. Picking one
 * with confirmation text stores it and switches the view to a confirmation prompt. Yes then runs
 * the stored action and closes, while No returns to the list. Back closes the dialog the same way
 * as CloseCommand.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace CalvaVio{
	public abstract class  SelnenoActionDialogViewModel : BaseViewModel {
		public class Entry{
			public readonly string Title;
			public readonly Action Action;
            public readonly string Confirmation;
            /// <summary>
            /// Whitespace-only or empty confirmation text counts as none, so the default "" makes
            /// the entry act immediately.
            /// </summary>
            public bool IsConfirmable { get { return !string.IsNullOrWhiteSpace(Confirmation); } }

            public Entry(string title, Action action, string confirmation = ""){
				Title = title;
				Action = action;
                Confirmation = confirmation;
			}
		}

		private List<Entry> entries = new List<Entry>();
		public List<Entry> Entries{
			get{ return entries; }
			set{
				entries = value;
				OnPropertyChanged("Entries");
			}
		}


		private string titleText = "";
		public string TitleText{
			get{ return titleText; }
            // Only the constructor sets the title.
            private set{
				titleText = value;
				OnPropertyChanged("TitleText");
			}
		}

        private string confirmationText = "";
        public string ConfirmationText
        {
            get { return confirmationText; }
            set
            {
                confirmationText = value;
                OnPropertyChanged("ConfirmationText");
            }
        }

        private bool isConfirmationVisible = false;

        public bool IsConfirmationVisible
        {
            get { return isConfirmationVisible; }
            set
            {
                isConfirmationVisible = value;
                OnPropertyChanged("IsConfirmationVisible");
                // IsEntriesListVisible is derived from this flag, so its change is announced here
                // too.
                OnPropertyChanged("IsEntriesListVisible");
            }
        }

        public bool IsEntriesListVisible { get { return !IsConfirmationVisible; } }

        public Command CloseCommand { get; protected set; }
		public Command<Entry> EntryCommand { get; protected set; }
        public Command YesCommand { get; protected set; }
        public Command NoCommand { get; protected set; }

        private Entry currentEntry = null;

        public SelnenoActionDialogViewModel(string title, List<Entry> entries){
			TitleText = title;
			// A null list becomes an empty one, so bindings never see null.
			Entries = entries ?? new List<Entry>();

            // Closing needs a parent view model; without one the command does nothing.
            CloseCommand = new Command(() => {
                if (ParentViewModel != null)
                {
                    ParentViewModel.UnsetChildViewModel(this);
                }
            });

			EntryCommand = new Command<Entry>((Entry entry) => {
                if (entry.IsConfirmable)
                {
                    // The entry is kept so YesCommand knows which action to run after
                    // confirmation.
                    currentEntry = entry;
                    ConfirmationText = entry.Confirmation;
                    IsConfirmationVisible = true;
                }
                else
                {
                    entry.Action();
                    if (ParentViewModel != null)
                    {
                        ParentViewModel.UnsetChildViewModel(this);
                    }
                }
			});

            YesCommand = new Command(() =>
            {
                currentEntry.Action();
                if (ParentViewModel != null)
                {
                    ParentViewModel.UnsetChildViewModel(this);
                }
            });

            NoCommand = new Command(() =>
            {
                // Only switches back to the list; currentEntry keeps the last confirmable entry.
                IsConfirmationVisible = false;
            });
}

        public override bool OnBackPressed()
        {
            // The constructor's CloseCommand has no predicate, so CanExecute is true and Back
            // closes the dialog and reports it handled.
            if (CloseCommand.CanExecute(null))
            {
                CloseCommand.Execute(null);
                return true;
            }
            return base.OnBackPressed();
        }
    }
}
