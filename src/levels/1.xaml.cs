/*
 * Lv1 is the code-behind of a level control. It exposes the background, objects, overlay and
 * testing canvases, a path-finding panel and an ink presenter as read-only properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace SuperShootEmUp.levels
{
	public partial class Lv1 : UserControl
	{
		public Canvas BackgroundRoot { get { return background; } }
		public Canvas Objects { get { return objects; } }
		public Canvas Overlay { get { return overlay; } }
		public Canvas Testing { get { return testing; } }
		public StackPanel PathFinding { get { return pathFinding; } }
		
		public InkPresenter Tracks { get { return tracks; } }

		/// <summary>
		/// InitializeComponent loads the markup and assigns the named fields, so the properties
		/// return null until it has run.
		/// </summary>
		public Lv1()
		{
			// Required to initialize variables
			InitializeComponent();
		}
	}
}
