using System.Windows.Controls;
using System.Windows.Input;

namespace SuperShootEmUp.Components {

	/// <summary>
	/// A button that doesn't steal focus
	/// </summary>
	public class MyButton : Button {	

		/// <summary>
		/// A button that doesn't steal focus
		/// </summary>
		public MyButton() {
			// Kept out of tab order so keyboard focus stays with the game.
			IsTabStop = false;
		}

		/// <summary>
		/// Ignore the space key while the button has focus
		/// </summary>
		/// <param name="e">key arguments</param>
		protected override void OnKeyDown(KeyEventArgs e) {
			// Space on a focused button is swallowed so it cannot click the button; other keys and
			// unfocused cases pass through.
			if (FocusManager.GetFocusedElement() == this) {
				if (e.Key != Key.Space) {
					base.OnKeyDown(e);
				} else {
					e.Handled = true;
				}
			} else {
				base.OnKeyDown(e);
			}
		}
	}
}
