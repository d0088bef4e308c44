using System;

namespace SuperShootEmUp.Components {

	/// <summary>
	/// Represents a highscore
	/// </summary>
	public class Highscore {
		public string Username { get; set; }
		public int Score { get; set; }
		/// <summary>
		/// Set by the creator of the record; the constructor leaves every field at its default.
		/// </summary>
		public DateTime Date { get; set; }

		/// <summary>
		/// Simple highscore
		/// </summary>
		public Highscore() {
		}
	}
}
