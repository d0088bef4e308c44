namespace SuperShootEmUp.Components {
	public class Dirt : GameVisual {
		/// <summary>
		/// Represents a dirt particle
		/// </summary>
		/// <param name="image">dirt image to use</param>
		/// <param name="count">number of dirt animation frames</param>
		/// <param name="frameDelay">dirt animation speed</param>
		public Dirt(string image, int count, int frameDelay) : base(image, count, frameDelay) {
			// Moves four steps per update, the same rate the bullet uses, where a barrel uses one.
			MoveSteps = 4;
		}
	}
}
