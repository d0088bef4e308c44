using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SuperShootEmUp.Components {
	/// <summary>
	/// Represents an explosion
	/// </summary>
	public class Explosion : GameVisual {

		/// <summary>
		/// Creates new explosion
		/// </summary>
		/// <param name="image">explosion image to use</param>
		/// <param name="count">number of explosion animation frames</param>
		/// <param name="frameDelay">explosion animation speed</param>
		public Explosion(string image, int count, int frameDelay) : base(image, count, frameDelay) {
		}

		/// <summary>
		/// Updates explosion
		/// </summary>
		public override void Update() {
			// The base update runs first so the final frame is reached before the stopped state is
			// checked.
			base.Update();
			// A stopped explosion deletes itself, so callers never have to remove it.
			if (this.PlayState == PlayState.Stopped) {
				Delete();
			}
		}
	}
}
