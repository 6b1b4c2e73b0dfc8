/*
 * Shows a two-sided card that flips around its vertical axis. Setting IsRevealed runs a 250 ms
 * rotation from 0 to 180 degrees or back, swapping which image is visible at the halfway point. A
 * single tap hands the view to the callback given at construction.
 */
using System;
using Xamarin.Forms;

namespace CalvaVio
{
	public partial class PexesoImageView : StackLayout
	{
		private readonly Animation revealAnimation;
		private readonly Animation unrevealAnimation;

		/// <summary>
		/// The getter reads the face image's visibility, so midway through a flip it already
		/// reports the side shown past 90 degrees.
		/// </summary>
		public bool IsRevealed
		{
			get
			{
				return headImage.IsVisible;
			}
			set
			{
				if (value)
				{
					this.startRevealAnimation();
				}
				else
				{
					this.startHideAnimation();
				}
			}
		}

		public PexesoImageView(string headImagePath, string backImagePath, Action<PexesoImageView> action)
		{
			this.InitializeComponent();

			this.revealAnimation = new Animation(val =>
			{
				RotationY = val;

				// At exactly 90 degrees both images are visible; at 45 only the back shows, and at
				// 135 only the face.
				headImage.IsVisible = val >= 90;
				backImage.IsVisible = val <= 90;

			}, 0, 180, null, () =>
			{
				RotationY = 180;

				headImage.IsVisible = true;
				backImage.IsVisible = false;
			});

			this.unrevealAnimation = new Animation(val =>
			{
				RotationY = val;

				headImage.IsVisible = val >= 90;
				backImage.IsVisible = val <= 90;

			}, 180, 0, null, () =>
			{
				RotationY = 0;

				headImage.IsVisible = false;
				backImage.IsVisible = true;
			});

			headImage.Source = headImagePath;
			backImage.Source = backImagePath;


			var gestureRecognizer = new TapGestureRecognizer
			{
				NumberOfTapsRequired = 1
			};
			gestureRecognizer.Tapped += (sender, e) => {
				action(this);
			};

			this.GestureRecognizers.Add (gestureRecognizer);
		}

		private void startRevealAnimation() {
			// Both named animations are aborted first, so a flip started during another flip does
			// not compete with it for RotationY.
			this.AbortAnimation("Reveal");
			this.AbortAnimation("Unreveal");

			this.revealAnimation.Commit(this, "Reveal", length: 250);
		}

		private void startHideAnimation() {
			this.AbortAnimation("Reveal");
			this.AbortAnimation("Unreveal");

			this.unrevealAnimation.Commit(this, "Unreveal", length: 250);
		}
	}	
}
