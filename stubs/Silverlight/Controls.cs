// Stand-in for the Silverlight runtime: System.Windows.Controls and .Shapes. Elements keep their
// values and raise their events; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
	/// <summary>
	/// Children of a panel, in order, each with this panel as its one parent.
	/// </summary>
	public sealed class UIElementCollection : IList<UIElement>
	{
		readonly List<UIElement> _items = new List<UIElement>();
		readonly UIElement _owner;

		internal UIElementCollection(UIElement owner) { _owner = owner; }

		public int Count { get { return _items.Count; } }
		public bool IsReadOnly { get { return false; } }
		public UIElement this[int index]
		{
			get { return _items[index]; }
			set { RemoveAt(index); Insert(index, value); }
		}
		public void Add(UIElement item) { UIElement.Adopt(_owner, item); _items.Add(item); }
		public void Insert(int index, UIElement item) { UIElement.Adopt(_owner, item); _items.Insert(index, item); }
		public bool Remove(UIElement item)
		{
			if (!_items.Remove(item))
			{
				return false;
			}
			UIElement.Release(item);
			return true;
		}
		public void RemoveAt(int index) { UIElement.Release(_items[index]); _items.RemoveAt(index); }
		public void Clear() { _items.ForEach(UIElement.Release); _items.Clear(); }
		public bool Contains(UIElement item) { return _items.Contains(item); }
		public int IndexOf(UIElement item) { return _items.IndexOf(item); }
		public void CopyTo(UIElement[] array, int arrayIndex) { _items.CopyTo(array, arrayIndex); }
		public IEnumerator<UIElement> GetEnumerator() { return _items.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return _items.GetEnumerator(); }
	}

	public abstract class Panel : FrameworkElement
	{
		protected Panel() { Children = new UIElementCollection(this); }
		public UIElementCollection Children { get; private set; }
		public Brush Background { get; set; }
		protected internal override IEnumerable<UIElement> GetVisualChildren() { return Children; }
	}

	public class Canvas : Panel
	{
		public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
		public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
		public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), new PropertyMetadata(0));

		public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
		public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
		public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }
		public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
		public static int GetZIndex(UIElement element) { return (int)element.GetValue(ZIndexProperty); }
		public static void SetZIndex(UIElement element, int value) { element.SetValue(ZIndexProperty, value); }
	}

	public enum Orientation
	{
		Vertical,
		Horizontal
	}

	public class StackPanel : Panel
	{
		public Orientation Orientation { get; set; }
	}

	public class RowDefinition : DependencyObject
	{
		public RowDefinition() { Height = new GridLength(1, GridUnitType.Star); }
		public GridLength Height { get; set; }
	}

	public class ColumnDefinition : DependencyObject
	{
		public ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star); }
		public GridLength Width { get; set; }
	}

	public sealed class RowDefinitionCollection : Collection<RowDefinition> { }

	public sealed class ColumnDefinitionCollection : Collection<ColumnDefinition> { }

	public class Grid : Panel
	{
		public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0));
		public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), new PropertyMetadata(0));

		public Grid()
		{
			RowDefinitions = new RowDefinitionCollection();
			ColumnDefinitions = new ColumnDefinitionCollection();
		}

		public RowDefinitionCollection RowDefinitions { get; private set; }
		public ColumnDefinitionCollection ColumnDefinitions { get; private set; }
		public static int GetRow(FrameworkElement element) { return (int)element.GetValue(RowProperty); }
		public static void SetRow(FrameworkElement element, int value) { element.SetValue(RowProperty, value); }
		public static int GetColumn(FrameworkElement element) { return (int)element.GetValue(ColumnProperty); }
		public static void SetColumn(FrameworkElement element, int value) { element.SetValue(ColumnProperty, value); }
	}

	/// <summary>
	/// Ink surface; its strokes are kept, not drawn.
	/// </summary>
	public class InkPresenter : Canvas
	{
		public InkPresenter() { Strokes = new StrokeCollection(); }
		public StrokeCollection Strokes { get; set; }
	}

	public class Control : FrameworkElement
	{
		public static readonly DependencyProperty IsTabStopProperty = DependencyProperty.Register("IsTabStop", typeof(bool), typeof(Control), new PropertyMetadata(true));
		public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));

		public bool IsTabStop { get { return (bool)GetValue(IsTabStopProperty); } set { SetValue(IsTabStopProperty, value); } }
		public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
		public Brush Foreground { get; set; }
		public Brush Background { get; set; }
		public Brush BorderBrush { get; set; }
		public Thickness BorderThickness { get; set; }
		public FontFamily FontFamily { get; set; }
		/// <summary>
		/// FontSize is a plain property that starts at 0 here and is not inherited from the parent,
		/// unlike Silverlight, where it is a dependency property that defaults to 11.
		/// </summary>
		public double FontSize { get; set; }
		public FontWeight FontWeight { get; set; }

		/// <summary>
		/// Takes the keyboard focus when the control is a tab stop, enabled and shown.
		/// </summary>
		public bool Focus()
		{
			if (!IsTabStop || !IsEnabled || !IsShown())
			{
				return false;
			}
			FocusManager.Focused = this;
			return true;
		}

		protected virtual void OnKeyDown(KeyEventArgs e)
		{
		}

		protected virtual void OnKeyUp(KeyEventArgs e)
		{
		}

		internal override void RaiseKey(KeyEventArgs e, bool down)
		{
			if (down)
			{
				OnKeyDown(e);
			}
			else
			{
				OnKeyUp(e);
			}
			base.RaiseKey(e, down);
		}
	}

	public class ContentControl : Control
	{
		object _content;

		public object Content
		{
			get { return _content; }
			set
			{
				UIElement.Release(_content as UIElement);
				UIElement.Adopt(this, value as UIElement);
				_content = value;
			}
		}

		protected internal override IEnumerable<UIElement> GetVisualChildren()
		{
			var element = _content as UIElement;
			return element == null ? Enumerable.Empty<UIElement>() : new[] { element };
		}
	}

	public class UserControl : Control
	{
		UIElement _content;

		public UserControl() { IsTabStop = false; }

		public UIElement Content
		{
			get { return _content; }
			set { UIElement.Release(_content); UIElement.Adopt(this, value); _content = value; }
		}

		protected internal override IEnumerable<UIElement> GetVisualChildren()
		{
			return _content == null ? Enumerable.Empty<UIElement>() : new[] { _content };
		}
	}

	public class Button : ButtonBase
	{
	}

	public class CheckBox : ToggleButton
	{
	}

	public class TextBlock : FrameworkElement
	{
		public TextBlock() { Text = string.Empty; }
		public string Text { get; set; }
		public FontFamily FontFamily { get; set; }
		public double FontSize { get; set; }
		public FontWeight FontWeight { get; set; }
		public Brush Foreground { get; set; }
		public TextAlignment TextAlignment { get; set; }
	}

	public class Border : FrameworkElement
	{
		UIElement _child;

		public UIElement Child
		{
			get { return _child; }
			set { UIElement.Release(_child); UIElement.Adopt(this, value); _child = value; }
		}
		public Brush Background { get; set; }
		public Brush BorderBrush { get; set; }
		public Thickness BorderThickness { get; set; }

		protected internal override IEnumerable<UIElement> GetVisualChildren()
		{
			return _child == null ? Enumerable.Empty<UIElement>() : new[] { _child };
		}
	}

	/// <summary>
	/// Shows a BitmapImage. Setting Source reads the bitmap and queues ImageOpened (or ImageFailed)
	/// on the dispatcher, so handlers attached after Source is set still hear it.
	/// </summary>
	public sealed class Image : FrameworkElement
	{
		ImageSource _source;

		public event EventHandler<RoutedEventArgs> ImageOpened;
		public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

		public Stretch Stretch { get; set; }

		public ImageSource Source
		{
			get { return _source; }
			set
			{
				_source = value;
				var bitmap = value as BitmapImage;
				if (bitmap == null)
				{
					return;
				}
				bitmap.Load();
				Deployment.Current.Dispatcher.BeginInvoke(() =>
				{
					if (bitmap.LoadError == null)
					{
						if (ImageOpened != null) ImageOpened(this, new RoutedEventArgs { OriginalSource = this });
					}
					else if (ImageFailed != null)
					{
						ImageFailed(this, new ExceptionRoutedEventArgs { OriginalSource = this, ErrorException = bitmap.LoadError });
					}
				});
			}
		}
	}

	public enum MediaElementState
	{
		Closed,
		Opening,
		Buffering,
		Playing,
		Paused,
		Stopped
	}

	/// <summary>
	/// Keeps the state of a sound; no sound is played. Setting Source queues MediaOpened.
	/// </summary>
	public sealed class MediaElement : FrameworkElement
	{
		Uri _source;

		public MediaElement()
		{
			Volume = 0.5;
			AutoPlay = true;
		}

		public event RoutedEventHandler MediaOpened;
		/// <summary>
		/// MediaEnded is never raised in this stub, since nothing plays; Silverlight raises it when
		/// playback reaches the end of the media.
		/// </summary>
		public event RoutedEventHandler MediaEnded;

		public double Volume { get; set; }
		public TimeSpan Position { get; set; }
		public bool AutoPlay { get; set; }
		public MediaElementState CurrentState { get; private set; }

		public Uri Source
		{
			get { return _source; }
			set
			{
				_source = value;
				CurrentState = MediaElementState.Opening;
				Deployment.Current.Dispatcher.BeginInvoke(() =>
				{
					CurrentState = AutoPlay ? MediaElementState.Playing : MediaElementState.Stopped;
					if (MediaOpened != null) MediaOpened(this, new RoutedEventArgs { OriginalSource = this });
				});
			}
		}

		public void Play()
		{
			CurrentState = MediaElementState.Playing;
		}

		public void Stop()
		{
			CurrentState = MediaElementState.Stopped;
			Position = TimeSpan.Zero;
		}
	}
}

namespace System.Windows.Controls.Primitives
{
	public abstract class ButtonBase : ContentControl
	{
		public event RoutedEventHandler Click;

		protected virtual void OnClick()
		{
			if (Click != null)
			{
				Click(this, new RoutedEventArgs { OriginalSource = this });
			}
		}

		/// <summary>
		/// Space or Enter on a focused button clicks it.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (!e.Handled && (e.Key == Key.Space || e.Key == Key.Enter) && IsEnabled)
			{
				e.Handled = true;
				OnClick();
			}
		}

		/// <summary>
		/// A click with the mouse: focus when the button is a tab stop, then Click.
		/// </summary>
		internal void PerformClick()
		{
			if (!IsEnabled || !IsShown())
			{
				return;
			}
			Focus();
			OnClick();
		}
	}

	public class ToggleButton : ButtonBase
	{
		public ToggleButton() { IsChecked = false; }

		public bool? IsChecked { get; set; }

		/// <summary>
		/// There is no IsThreeState and no Checked, Unchecked or Indeterminate event here, unlike
		/// Silverlight's ToggleButton; a null IsChecked becomes true on click.
		/// </summary>
		protected override void OnClick()
		{
			IsChecked = !IsChecked.GetValueOrDefault();
			base.OnClick();
		}
	}
}

namespace System.Windows.Shapes
{
	public abstract class Shape : FrameworkElement
	{
		public Brush Fill { get; set; }
	}

	public sealed class Rectangle : Shape
	{
	}
}
