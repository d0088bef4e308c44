/*
 * Code-behind for a level view: read-only properties hand outside code the markup's named
 * background, objects, overlay and testing canvases, the path-finding panel and the ink presenter
 * for tracks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SuperShootEmUp.levels
{
	public partial class Lv2 : UserControl
	{
        public Canvas BackgroundRoot
        {
            get { return background; }
        }

        public Canvas Objects
        {
            get { return objects; }
        }

        public Canvas Overlay
        {
            get { return overlay; }
        }

        public Canvas Testing
        {
            get { return testing; }
        }

        public StackPanel PathFinding
        {
            get { return pathFinding; }
        }

        /// <summary>
        /// Returns the radial gradient brush named whiteBrush in the markup under the name
        /// Highlight.
        /// </summary>
        public RadialGradientBrush Highlight
        {
            get { return whiteBrush; }
        }

        public InkPresenter Tracks
        {
            get { return tracks; }
        }

        /// <summary>
        /// The named fields these properties return are assigned by InitializeComponent, so they
        /// can be used only after this constructor has run.
        /// </summary>
        public Lv2()
        {
            InitializeComponent();
        }
	}
}
