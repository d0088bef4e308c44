/*
 * A 30-by-4 bar that shows a fraction as a green fill inside a black one-pixel frame. It does this
 * by clipping the fill canvas to Value times the width.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace SuperShootEmUp.Components
{
  public class HealthBar : Grid
  {
    private Canvas _health;
    private Border _overlay;
    private double _value;
    private Rect _rect;

    public HealthBar()
    {
      // As wide as a tank and 4 high; _health is the part clipped to Value, _overlay its frame.
      Width = 30;
      Height = 4;
      _health = new Canvas() { Width = Width, Height = Height, Background = new SolidColorBrush(Colors.Green) };
      _overlay = new Border() { Width = Width, Height = Height, BorderBrush = new SolidColorBrush(Colors.Black), BorderThickness = new Thickness(1) };
      Children.Add(_health);
      Children.Add(_overlay);
    }
 
    public double Value
    {
      get
      {
        return this._value;
      }
      set
      {
        // Negative values are raised to 0 before the clip is rebuilt.
        this._value = value;
        if (this._value < 0)
        {
          this._value = 0;
        }
        Update();
      }
    }

    public void Update()
    {
      // E.g. Value 0.5 gives a clip 15 wide and 4 high, so half of the green fill shows.
      this._rect = new Rect(0, 0, Width * _value, 4);
      this._health.Clip = new RectangleGeometry() { Rect = this._rect };
    }
  }
}
