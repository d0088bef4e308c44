using System.Windows.Ink;

namespace SuperShootEmUp.Components {
	/// <summary>
	/// Represents a tank track
	/// </summary>
	public class TankTrack {
		/// <summary>
		/// Tick at which the track was laid, kept so the track can be aged against the game tick.
		/// </summary>
		public int TickCreated { get; set; }
		public Stroke Stroke { get; set; }

		/// <summary>
		/// Creates new tank track
		/// </summary>
		/// <param name="tick">tick tarck was created</param>
		/// <param name="stroke">track stroke</param>
		public TankTrack(int tick, Stroke stroke) {
			TickCreated = tick;
			Stroke = stroke;
		}
	}
}
