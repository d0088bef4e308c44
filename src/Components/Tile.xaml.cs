using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SuperShootEmUp.Components {
	/// <summary>
	/// Background tile
	/// </summary>
	public class CellContent {
		/// <summary>
		/// Content type
		/// </summary>
		public GridElement Type { get; set; }

		/// <summary>
		/// Content
		/// </summary>
		public Collidable Content { get; set; }

		/// <summary>
		/// Background tile
		/// </summary>
		/// <param name="type">content type of cell</param>
		/// <param name="content">content</param>
		public CellContent(GridElement type, Collidable content) {
			// Content may be null when the cell holds nothing.
			Type = type;
			Content = content;
		}

		/// <summary>
		/// C++ empty object method lol
		/// </summary>
		/// <returns>empty tile</returns>
		public static CellContent Empty() {
			// Empty cells carry no content, so callers must check Type before using Content.
			return new CellContent(GridElement.Empty, null);
		}
	}
}
