// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android) and for
// FFImageLoading's Android part: Forms.Init gives Xamarin.Forms its platform services, the
// application activity loads the App and hands back presses to its page, and the renderers that the
// project exports are created for their views as the page tree changes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	/// <summary>
	/// Forms.Init installs platform services, screen info and the tablet idiom, and collects every
	/// ExportRenderer attribute from the loaded assemblies. LoadApplication then gives each visual
	/// element in the tree its renderer, follows DescendantAdded and DescendantRemoved to attach
	/// and detach renderers, and lays pages out over the scaled screen. A renderer is laid out
	/// again in pixels whenever its view's size changes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public class ExportRendererAttribute : HandlerAttribute
	{
		internal readonly Type View, Renderer;

		public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
		{
			View = handler;
			Renderer = target;
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public TElement OldElement { get; }
		public TElement NewElement { get; }

		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}
	}

	public interface IVisualElementRenderer
	{
		VisualElement Element { get; }
		global::Android.Views.View View { get; }
		void SetElement(VisualElement element);
	}

	public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup, IVisualElementRenderer
		where TView : Xamarin.Forms.View where TNativeView : global::Android.Views.View
	{
		public TView Element { get; private set; }
		public TNativeView Control { get; private set; }

		VisualElement IVisualElementRenderer.Element { get { return Element; } }
		global::Android.Views.View IVisualElementRenderer.View { get { return this; } }

		protected ViewRenderer() : base(Forms.Context)
		{
		}

		public void SetElement(VisualElement element)
		{
			var oldElement = Element;
			if (oldElement != null)
			{
				oldElement.PropertyChanged -= OnElementPropertyChanged;
			}
			Element = (TView)element;
			if (Element != null)
			{
				Element.PropertyChanged += OnElementPropertyChanged;
			}
			OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
		}

		protected void SetNativeControl(TNativeView control)
		{
			Control = control;
			AddView(control);
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
		{
		}

		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}
	}

	public static class Platform
	{
		private static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
		internal static readonly Dictionary<Type, Type> RendererTypes = new Dictionary<Type, Type>();

		/// <summary>
		/// A view that is shown only when its row is, such as a list cell's, gets its renderer now.
		/// </summary>
		public static IVisualElementRenderer GetRenderer(VisualElement bindable)
		{
			Attach(bindable);
			return renderers.TryGetValue(bindable, out var renderer) ? renderer : null;
		}

		/// <summary>
		/// Gives a view the renderer that the project exported for its type or a base type, and
		/// attaches it to the window.
		/// </summary>
		internal static void Attach(Element element)
		{
			var view = element as VisualElement;
			if (view == null || renderers.TryGetValue(view, out var existing))
			{
				return;
			}
			// Android gives every view a native counterpart, and only such views are laid out.
			view.IsPlatformEnabled = true;
			var type = view.GetType();
			while (type != null && !RendererTypes.ContainsKey(type))
			{
				type = type.BaseType;
			}
			if (type == null)
			{
				return;
			}
			var renderer = (IVisualElementRenderer)Activator.CreateInstance(RendererTypes[type]);
			renderers.Add(view, renderer);
			renderer.SetElement(view);
			layout(view, renderer);
			view.SizeChanged += (sender, e) => layout(view, renderer);
			renderer.View.DispatchAttachedToWindow();
		}

		internal static void Detach(Element element)
		{
			var view = element as VisualElement;
			if (view != null && renderers.TryGetValue(view, out var renderer))
			{
				renderers.Remove(view);
				renderer.View.DispatchDetachedFromWindow();
				renderer.SetElement(null);
			}
		}

		internal static void AttachTree(Element element)
		{
			Attach(element);
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
			{
				AttachTree(child);
			}
		}

		private static void layout(VisualElement view, IVisualElementRenderer renderer)
		{
			var density = Forms.Context.Resources.DisplayMetrics.Density;
			renderer.View.Layout((int)(Math.Max(0, view.Width) * density), (int)(Math.Max(0, view.Height) * density));
		}
	}

	public static class Forms
	{
		public static Context Context { get; private set; }

		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			Device.PlatformServices = new PlatformServices();
			Device.Info = new ScreenInfo(activity.Resources.DisplayMetrics);
			Ticker.SetDefault(null);
			// The idiom is fixed to Tablet here, while Xamarin.Forms on Android derives it from
			// the device's screen.
			Device.SetIdiom(TargetIdiom.Tablet);
			DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
			Platform.RendererTypes.Clear();
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (var attribute in assembly.GetCustomAttributes<ExportRendererAttribute>())
				{
					Platform.RendererTypes[attribute.View] = attribute.Renderer;
				}
			}
			Host.Print("forms: initialized with " + Platform.RendererTypes.Count + " renderers");
		}

		private class ScreenInfo : DeviceInfo
		{
			private readonly global::Android.Util.DisplayMetrics metrics;

			public ScreenInfo(global::Android.Util.DisplayMetrics metrics)
			{
				this.metrics = metrics;
			}

			public override Size PixelScreenSize { get { return new Size(metrics.WidthPixels, metrics.HeightPixels); } }
			public override Size ScaledScreenSize { get { return new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density); } }
			public override double ScalingFactor { get { return metrics.Density; } }
		}

		private class SystemResourcesProvider : ISystemResourcesProvider
		{
			public IResourceDictionary GetSystemResources()
			{
				return new ResourceDictionary();
			}
		}

		private class PlatformServices : IPlatformServices
		{
			private static readonly HttpClient httpClient = new HttpClient();

			public bool IsInvokeRequired { get { return Looper.MyLooper() != Looper.MainLooper; } }
			/// <summary>
			/// Always Light here, whatever the system's night mode, unlike Xamarin.Forms, which
			/// reads it from the device.
			/// </summary>
			public OSAppTheme RequestedTheme { get { return OSAppTheme.Light; } }
			public string RuntimePlatform { get { return Device.Android; } }

			public void BeginInvokeOnMainThread(Action action)
			{
				new Handler(Looper.MainLooper).Post(action);
			}

			public Ticker CreateTicker()
			{
				return new LooperTicker();
			}

			public Assembly[] GetAssemblies()
			{
				return AppDomain.CurrentDomain.GetAssemblies();
			}

			public string GetHash(string input)
			{
				return GetMD5Hash(input);
			}

			public string GetMD5Hash(string input)
			{
				using (var md5 = MD5.Create())
				{
					return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
				}
			}

			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
			{
				return size == NamedSize.Micro ? 10 : size == NamedSize.Small ? 12 : size == NamedSize.Large ? 22 : 16;
			}

			public Color GetNamedColor(string name)
			{
				return Color.Default;
			}

			/// <summary>
			/// The cancellation token is ignored here, so a started download cannot be cancelled.
			/// </summary>
			public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
			{
				return httpClient.GetStreamAsync(uri);
			}

			/// <summary>
			/// Throws here, where Xamarin.Forms on Android gives the application isolated storage.
			/// </summary>
			public IIsolatedStorageFile GetUserStoreForApplication()
			{
				throw new NotSupportedException("The stand-in host has no isolated storage.");
			}

			public void OpenUriAction(Uri uri)
			{
				// Only prints the address; Xamarin.Forms would open it through an Android
				// activity.
				Host.Print("browser: opening " + uri);
			}

			public void StartTimer(TimeSpan interval, Func<bool> callback)
			{
				var handler = new Handler(Looper.MainLooper);
				Action tick = null;
				tick = () =>
				{
					if (callback())
					{
						handler.PostDelayed(tick, (long)interval.TotalMilliseconds);
					}
				};
				handler.PostDelayed(tick, (long)interval.TotalMilliseconds);
			}

			public void QuitApplication()
			{
				Host.Activity.Finish();
			}

			/// <summary>
			/// Texts measure by their length, other native views as an icon.
			/// </summary>
			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
			{
				var label = view as Label;
				return new SizeRequest(label != null ? new Size((label.Text ?? "").Length * 8, 20) : new Size(40, 40));
			}
		}

		/// <summary>
		/// Sends animation frames every 16 ms on the main looper, so animations run and finish.
		/// </summary>
		private class LooperTicker : Ticker
		{
			private bool enabled;

			protected override void EnableTimer()
			{
				enabled = true;
				new Handler(Looper.MainLooper).PostDelayed(tick, 16);
			}

			protected override void DisableTimer()
			{
				enabled = false;
			}

			private void tick()
			{
				if (enabled)
				{
					SendSignals(-1);
					if (enabled)
					{
						new Handler(Looper.MainLooper).PostDelayed(tick, 16);
					}
				}
			}
		}
	}

	public class FormsApplicationActivity : Activity
	{
		private Application application;

		protected void LoadApplication(Application application)
		{
			this.application = application;
			var screen = new Rectangle(Point.Zero, Device.Info.ScaledScreenSize);
			application.DescendantAdded += (sender, e) =>
			{
				Platform.AttachTree(e.Element);
				(e.Element as Page)?.Layout(screen);
			};
			application.DescendantRemoved += (sender, e) => Platform.Detach(e.Element);
			Platform.AttachTree(application);
			application.MainPage.Layout(screen);
			Host.Print("forms: showing " + application.MainPage.GetType().Name);
		}

		public override void OnBackPressed()
		{
			if (application?.MainPage == null || !application.MainPage.SendBackButtonPressed())
			{
				base.OnBackPressed();
			}
		}
	}
}

namespace FFImageLoading.Forms.Droid
{
	public static class CachedImageRenderer
	{
		public static void Init()
		{
		}
	}
}
