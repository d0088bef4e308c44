/*
 * Level layout code-behind that exposes its named XAML elements through getters: the background,
 * objects, overlay and testing canvases, the path-finding stack panel and the tracks ink
 * presenter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;


namespace SuperShootEmUp.levels
{
  public partial class Lv8 : UserControl
  {
    public Canvas BackgroundRoot
    {
      get
      {
        return this.background;
      }
    }

    public Canvas Objects
    {
      get
      {
        return this.objects;
      }
    }

    public Canvas Overlay
    {
      get
      {
        return this.overlay;
      }
    }

    public Canvas Testing
    {
      get
      {
        return this.testing;
      }
    }

    public StackPanel PathFinding
    {
      get
      {
        return this.pathFinding;
      }
    }

    public InkPresenter Tracks
    {
      get
      {
        return this.tracks;
      }
    }

    public Lv8()
    {
      // InitializeComponent fills the named fields read by the properties above; until it runs,
      // each of them returns null.
      InitializeComponent();
    }
  }
}
