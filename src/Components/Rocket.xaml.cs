using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SuperShootEmUp.Components {
	/// <summary>
	/// Represents a rocket
	/// </summary>
	public class Rocket : Bullet {

		/// <summary>
		/// Creates new rocket
		/// </summary>
		/// <param name="image">rocket image to use</param>
		/// <param name="count">number of rocket animation frames</param>
		/// <param name="frameDelay">rocket animation speed</param>
		public Rocket(string image, int count, int frameDelay) : base(image, count, frameDelay) {
			// Looping keeps the rocket animation cycling while it flies.
			LoopState = LoopState.Loop;
			// Stronger than the 0.5 a plain bullet carries.
			Strength = 0.7;
		}
	}
}
