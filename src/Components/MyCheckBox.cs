/*
 * A check box that swallows the Space key so Space cannot toggle it; all other keys are handled
 * normally.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace SuperShootEmUp.Components
{
  public class MyCheckBox : CheckBox
  {
    protected override void OnKeyDown(KeyEventArgs e)
    {
      if (e.Key == Key.Space)
      {
        e.Handled = true;
        return;
      }
      base.OnKeyDown(e);
    }
  }
}
