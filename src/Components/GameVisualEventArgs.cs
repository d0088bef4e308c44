using System;
using System.Collections.Generic;
using System.Windows;

namespace SuperShootEmUp.Components {

	/// <summary>
	/// Core events and arguments
	/// </summary>
	public class GameVisualEventArgs : EventArgs {
		public bool Cancel { get; set; }
		public Point Direction { get; set; }
		public Point NewPosition { get; set; }
		public Point Offset { get; set; }
		public bool UseNewPosition { get; set; }
		public bool ForcedCheck { get; set; }
		public object Source { get; set; }
		public int Index { get; set; }
		public List<Collidable> Collidables { get; set; }

		/// <summary>
		/// No cancel and not forced
		/// </summary>
		public GameVisualEventArgs() {
			// Defaults mean the move goes ahead and is not a forced check.
			Cancel = false;
			NewPosition = new Point();
			ForcedCheck = false;
		}

		/// <summary>
		/// Set target
		/// </summary>
		/// <param name="target">target</param>
		public GameVisualEventArgs(Point target) : this() {
			// Chains to the default constructor first, then replaces the zero position with the
			// target.
			NewPosition = target;
		}
	}
}
