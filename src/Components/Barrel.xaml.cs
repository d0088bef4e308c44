using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SuperShootEmUp.Components {
	/// <summary>
	/// Represents a barrel that can be destroyed
	/// </summary>
	public class Barrel : Destructable {

		/// <summary>
		/// Creates new barrel
		/// </summary>
		/// <param name="image">barrel image to use</param>
		/// <param name="count">number of barrel animation frames</param>
		/// <param name="frameDelay">barrel animation speed</param>
		public Barrel(string image, int count, int frameDelay) : base(image, count, frameDelay) {
			// One step per update, so a barrel moves far slower than a bullet at four.
			MoveSteps = 1;
			// Half strength, the same value a bullet starts with.
			Strength = 0.5;
		}
	}
}
