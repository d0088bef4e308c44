// Stand-in for the Liquid control library's Dialog: a content control shown by ShowAsModal, with
// an OK button that hides it and raises Closed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Liquid
{
	public class DialogEventArgs : EventArgs
	{
	}

	public class Dialog : ContentControl
	{
		readonly Button _okButton = new Button();

		public Dialog()
		{
			Visibility = Visibility.Collapsed;
			UIElement.Adopt(this, _okButton);
			_okButton.Click += OkButton_Click;
		}

		public event EventHandler<DialogEventArgs> Closed;

		public object OkButtonContent
		{
			get { return _okButton.Content; }
			set { _okButton.Content = value; }
		}

		/// <summary>
		/// The OK button, for the host's click on the dialog.
		/// </summary>
		public ButtonBase OkButton
		{
			get { return _okButton; }
		}

		public void ShowAsModal()
		{
			Visibility = Visibility.Visible;
		}

		protected internal override IEnumerable<UIElement> GetVisualChildren()
		{
			return base.GetVisualChildren().Concat(new[] { _okButton });
		}

		void OkButton_Click(object sender, RoutedEventArgs e)
		{
			Visibility = Visibility.Collapsed;
			if (Closed != null) Closed(this, new DialogEventArgs());
		}
	}

	/// <summary>
	/// A scrolling content control. With no layout engine there is nothing for Update to measure.
	/// </summary>
	public class Scroller : ContentControl
	{
		public void Update()
		{
		}
	}
}
