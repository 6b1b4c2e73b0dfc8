/*
 * Provides view-model base classes: property-change notification, a named tree of child view
 * models whose load state follows the parent, and a model wrapper that refreshes every declared
 * property when its model changes. SetChildViewModel and UnsetChildViewModel keep parent links and
 * load state in step. A replaced or removed child is unloaded if it was loaded, then detached. A
 * new child attached to a loaded parent is loaded at once. OnLoad and OnUnload walk the children
 * before flipping IsLoaded, and OnBackPressed lets children consume a back press first.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace CalvaVio
{
	public class SimpleBaseViewModel: INotifyPropertyChanged
	{		
		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged([CallerMemberName] string name = null)
		{
			// The handler is copied to a local so that a subscriber leaving between the null check
			// and the call cannot leave a null delegate to invoke.
			var propertyChanged = this.PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
	}

	public class BaseViewModel: SimpleBaseViewModel
	{
		protected readonly ISyncLogic SyncLogic;
		protected readonly INavigationService Navigation;

		public bool IsLoaded { get; private set; }

		public BaseViewModel ParentViewModel { get; private set; }

		private readonly IDictionary<string, BaseViewModel> childViewModels = new Dictionary<string, BaseViewModel>();

		/// <summary>
		/// With inject false, SyncLogic and Navigation stay null; the public constructor passes
		/// true, so both are resolved from SelnenoInjector.
		/// </summary>
		internal BaseViewModel(bool inject)
		{
			if (inject)
			{
				this.SyncLogic = SelnenoInjector.GetService<ISyncLogic>();
				this.Navigation = SelnenoInjector.GetService<INavigationService>();	
			}						
		}

		public BaseViewModel() : this(true)
		{			
		}		

		/// <summary>
		/// Returns null for an unknown name instead of throwing.
		/// </summary>
		public BaseViewModel GetChildViewModel(string name)
		{
			if (!this.childViewModels.ContainsKey(name))
			{
				return null;
			}
			return this.childViewModels[name];
		}

		/// <summary>
		/// Raises PropertyChanged under the child's name in both branches, so a binding to that
		/// name refreshes both when a child is set and when it is cleared with null.
		/// </summary>
		public void SetChildViewModel(string name, BaseViewModel viewModel)
		{
			if (this.childViewModels.ContainsKey(name))
			{
				var oldViewModel = this.childViewModels[name];

				if (oldViewModel.IsLoaded)
				{
					oldViewModel.OnUnload();
				}

				oldViewModel.ParentViewModel = null;

				this.childViewModels.Remove(name);
			}

			if (viewModel != null)
			{				
				this.childViewModels[name] = viewModel;

				viewModel.ParentViewModel = this;

				// A child added to an already loaded parent is loaded immediately; if the parent
				// is not loaded yet, the parent's later OnLoad loads it.
				if (this.IsLoaded)
				{
					viewModel.OnLoad();
				}

				this.OnPropertyChanged(name);
			}
			else
			{
				this.OnPropertyChanged(name);
			}
		}

		public void UnsetChildViewModel(string name)
		{
			if (this.childViewModels.ContainsKey(name))
			{
				var oldViewModel = this.childViewModels[name];

				if (oldViewModel.IsLoaded)
				{
					oldViewModel.OnUnload();
				}

				oldViewModel.ParentViewModel = null;

				this.childViewModels.Remove(name);

				this.OnPropertyChanged(name);
			}
		}

		/// <summary>
		/// Matches by reference and removes only the first key found, so a view model stored under
		/// two names keeps its other entry.
		/// </summary>
		public void UnsetChildViewModel(BaseViewModel viewModel)
		{
			string key = null;

			foreach (var keyValuePair in this.childViewModels)
			{
				if (keyValuePair.Value == viewModel)
				{
					key = keyValuePair.Key;
					break;
				}
			}

			if (key != null)
			{
				this.UnsetChildViewModel(key);
			}
		}

		/// <summary>
		/// Children are loaded before this instance is marked loaded; children already loaded are
		/// skipped, so a second call does not reload them.
		/// </summary>
		public virtual void OnLoad()
		{
			foreach (var childViewModel in this.childViewModels.Values)
			{
				if (!childViewModel.IsLoaded)
				{
					childViewModel.OnLoad();
				}
			}
			this.IsLoaded = true;
		}

		public virtual void OnUnload()
		{
			foreach (var childViewModel in this.childViewModels.Values)
			{
				if (childViewModel.IsLoaded)
				{
					childViewModel.OnUnload();
				}
			}
			this.IsLoaded = false;
		}

		public virtual void OnPrepareView(View view)
		{}

		public virtual void OnUnprepareView(View view)
		{ }

		/// <summary>
		/// Children are asked in the dictionary's enumeration order, and the first one returning
		/// true stops the walk.
		/// </summary>
		public virtual bool OnBackPressed()
		{
			foreach (var childViewModel in this.childViewModels.Values)
			{				
				if (childViewModel.OnBackPressed())
				{
					return true;	
				}
			}

			return false;
		}

		public virtual BaseViewModel CreateAnimationBindingContext()
		{
			return this;
		}
	}

	public abstract class SelnenoModelViewModel<T> : SimpleBaseViewModel
	{
		private T model;
		public T Model
		{
			get
			{
				return this.model;
			}
			set
			{
				this.model = value;

				this.RefreshAll();
			}
		}

		protected SelnenoModelViewModel(T model)
		{
			// Assigning through the property raises notifications already during construction.
			this.Model = model;
		}

		/// <summary>
		/// DeclaredProperties lists only properties declared on the runtime type itself, so
		/// properties inherited from a base class get no notification.
		/// </summary>
		public void RefreshAll()
		{
			foreach (var property in this.GetType().GetTypeInfo().DeclaredProperties)
			{
				this.OnPropertyChanged(property.Name);
			}			   
		}
	}
}
