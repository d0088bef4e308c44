/*
 * Exposes a level layout's named XAML elements as read-only properties: the background, objects,
 * overlay and testing canvases, the path-finding panel and the tracks ink presenter.
 */
using System.Windows.Controls;

namespace SuperShootEmUp.levels {
	/// <summary>
	/// level x - level
	/// </summary>
	public partial class Lv5 : UserControl {
		public Canvas BackgroundRoot {
			get { return background; }
		}

		public Canvas Objects {
			get { return objects; }
		}

		public Canvas Overlay {
			get { return overlay; }
		}

		public Canvas Testing {
			get { return testing; }
		}

		public StackPanel PathFinding {
			get { return pathFinding; }
		}

		public InkPresenter Tracks {
			get { return tracks; }
		}

		/// <summary>
		/// Level
		/// </summary>
		public Lv5() {
			InitializeComponent();
		}
	}
}
