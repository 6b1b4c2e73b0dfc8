/*
 * Registers Android renderers for four Forms button views: the three image buttons share one
 * generic base, which takes the view's image property and click callback, and the action button is
 * a plain text button. Xamarin.Forms calls OnElementChanged when a view is attached, so the native
 * control and its click handler are made there once per renderer. OnElementPropertyChanged then
 * keeps the native description or text in step with the view.
 */
using System;
using System.ComponentModel;
using Brararen;
using Brararen.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(IconButton), typeof(IconButtonRenderer))]
[assembly: ExportRenderer(typeof(MenuButton), typeof(MenuButtonRenderer))]
[assembly: ExportRenderer(typeof(ExpandingButton), typeof(ExpandingButtonRenderer))]
[assembly: ExportRenderer(typeof(ActionButton), typeof(ActionButtonRenderer))]

namespace Brararen.Droid
{
	/// <summary>
	/// An image button showing the view's Source; its click calls the view's SendClicked.
	/// </summary>
	public abstract class ImageButtonRenderer<TView> : ViewRenderer<TView, Android.Widget.ImageButton> where TView : Xamarin.Forms.View
	{
		/// <summary>
		/// The bindable property that holds the image; passing it in lets one base class serve
		/// views that each declare their own Source property.
		/// </summary>
		private readonly BindableProperty sourceProperty;
		private readonly Action<TView> sendClicked;

		protected ImageButtonRenderer(BindableProperty sourceProperty, Action<TView> sendClicked)
		{
			this.sourceProperty = sourceProperty;
			this.sendClicked = sendClicked;
		}

		protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
		{
			base.OnElementChanged(e);
			if (Control == null)
			{
				SetNativeControl(new Android.Widget.ImageButton(Context));
				// The handler reads Element at click time, not at attach time, so it reaches
				// whichever view the renderer holds when tapped.
				Control.Click += (sender, args) => sendClicked(Element);
			}
			if (e.NewElement != null)
			{
				// Only a FileImageSource yields a file name; any other source type, or no source,
				// sets the description to null.
				Control.ContentDescription = (e.NewElement.GetValue(sourceProperty) as FileImageSource)?.File;
			}
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == sourceProperty.PropertyName)
			{
				Control.ContentDescription = (Element.GetValue(sourceProperty) as FileImageSource)?.File;
			}
		}
	}

	/// <summary>
	/// The three subclasses differ only in the view type, its source property and the SendClicked
	/// call they hand to the base.
	/// </summary>
	public class IconButtonRenderer : ImageButtonRenderer<IconButton>
	{
		public IconButtonRenderer() : base(IconButton.SourceProperty, view => view.SendClicked())
		{
		}
	}

	public class MenuButtonRenderer : ImageButtonRenderer<MenuButton>
	{
		public MenuButtonRenderer() : base(MenuButton.SourceProperty, view => view.SendClicked())
		{
		}
	}

	public class ExpandingButtonRenderer : ImageButtonRenderer<ExpandingButton>
	{
		public ExpandingButtonRenderer() : base(ExpandingButton.SourceProperty, view => view.SendClicked())
		{
		}
	}

	/// <summary>
	/// A text button showing the view's Title; its click calls the view's SendClicked.
	/// </summary>
	public class ActionButtonRenderer : ViewRenderer<ActionButton, Android.Widget.Button>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<ActionButton> e)
		{
			base.OnElementChanged(e);
			if (Control == null)
			{
				SetNativeControl(new Android.Widget.Button(Context));
				Control.Click += (sender, args) => Element.SendClicked();
			}
			if (e.NewElement != null)
			{
				Control.Text = e.NewElement.Title;
			}
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == ActionButton.TitleProperty.PropertyName)
			{
				Control.Text = Element.Title;
			}
		}
	}
}
