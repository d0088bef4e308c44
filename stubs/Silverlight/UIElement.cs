// Stand-in for the Silverlight runtime: the element base classes. There is no layout engine, so
// ActualWidth and ActualHeight are Width and Height where set, else 0.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace System.Windows
{
	public abstract class UIElement : DependencyObject
	{
		public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));
		public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
		public static readonly DependencyProperty RenderTransformProperty = DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), null);
		public static readonly DependencyProperty RenderTransformOriginProperty = DependencyProperty.Register("RenderTransformOrigin", typeof(Point), typeof(UIElement), null);
		public static readonly DependencyProperty ClipProperty = DependencyProperty.Register("Clip", typeof(Geometry), typeof(UIElement), null);
		public static readonly DependencyProperty EffectProperty = DependencyProperty.Register("Effect", typeof(Effect), typeof(UIElement), null);
		public static readonly DependencyProperty UseLayoutRoundingProperty = DependencyProperty.Register("UseLayoutRounding", typeof(bool), typeof(UIElement), new PropertyMetadata(true));

		public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }
		public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
		public Transform RenderTransform { get { return (Transform)GetValue(RenderTransformProperty); } set { SetValue(RenderTransformProperty, value); } }
		public Point RenderTransformOrigin { get { return (Point)GetValue(RenderTransformOriginProperty); } set { SetValue(RenderTransformOriginProperty, value); } }
		public Geometry Clip { get { return (Geometry)GetValue(ClipProperty); } set { SetValue(ClipProperty, value); } }
		public Effect Effect { get { return (Effect)GetValue(EffectProperty); } set { SetValue(EffectProperty, value); } }
		public bool UseLayoutRounding { get { return (bool)GetValue(UseLayoutRoundingProperty); } set { SetValue(UseLayoutRoundingProperty, value); } }

		public event KeyEventHandler KeyDown;
		public event KeyEventHandler KeyUp;
		public event MouseButtonEventHandler MouseLeftButtonDown;

		/// <summary>
		/// The element that holds this one in its children, content or child.
		/// </summary>
		internal UIElement VisualParent { get; set; }

		/// <summary>
		/// Children in the order they were added; VisualTreeHelper and the host walk these.
		/// </summary>
		protected internal virtual IEnumerable<UIElement> GetVisualChildren()
		{
			return Enumerable.Empty<UIElement>();
		}

		/// <summary>
		/// Does nothing. Silverlight runs a measure and arrange pass here, but this stub has no
		/// layout, so calling it changes no size.
		/// </summary>
		public void UpdateLayout()
		{
		}

		internal static void Adopt(UIElement parent, UIElement child)
		{
			if (child == null)
			{
				return;
			}
			if (child.VisualParent != null)
			{
				throw new InvalidOperationException("Element is already the child of another element.");
			}
			child.VisualParent = parent;
		}

		internal static void Release(UIElement child)
		{
			if (child != null)
			{
				child.VisualParent = null;
			}
		}

		/// <summary>
		/// A key reaches a control's OnKeyDown first, then the KeyDown handlers unless handled.
		/// </summary>
		internal virtual void RaiseKey(KeyEventArgs e, bool down)
		{
			KeyEventHandler handler = down ? KeyDown : KeyUp;
			if (!e.Handled && handler != null)
			{
				handler(this, e);
			}
		}

		internal void RaiseMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			if (MouseLeftButtonDown != null)
			{
				MouseLeftButtonDown(this, e);
			}
		}

		internal bool IsShown()
		{
			for (UIElement e = this; e != null; e = e.VisualParent)
			{
				if (e.Visibility != Visibility.Visible)
				{
					return false;
				}
			}
			return true;
		}
	}

	public abstract class FrameworkElement : UIElement
	{
		public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
		public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
		public static readonly DependencyProperty ActualWidthProperty = DependencyProperty.Register("ActualWidth", typeof(double), typeof(FrameworkElement), null);
		public static readonly DependencyProperty ActualHeightProperty = DependencyProperty.Register("ActualHeight", typeof(double), typeof(FrameworkElement), null);
		public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);
		public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
		public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));

		static FrameworkElement()
		{
			// In Silverlight, ActualWidth and ActualHeight come from layout, so an element
			// stretched by its panel or sized by its content has a size even with no Width. Here
			// such an element stays at 0, so the plug-in's hit test can never return that element
			// itself.
			ActualWidthProperty.Computed = d => ActualSize((double)d.GetValue(WidthProperty));
			ActualHeightProperty.Computed = d => ActualSize((double)d.GetValue(HeightProperty));
		}

		static double ActualSize(double size)
		{
			return double.IsNaN(size) ? 0 : size;
		}

		public FrameworkElement()
		{
			Resources = new ResourceDictionary();
		}

		public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
		public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
		public double ActualWidth { get { return (double)GetValue(ActualWidthProperty); } }
		public double ActualHeight { get { return (double)GetValue(ActualHeightProperty); } }
		public Thickness Margin { get { return (Thickness)GetValue(MarginProperty); } set { SetValue(MarginProperty, value); } }
		public HorizontalAlignment HorizontalAlignment { get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); } set { SetValue(HorizontalAlignmentProperty, value); } }
		public VerticalAlignment VerticalAlignment { get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); } set { SetValue(VerticalAlignmentProperty, value); } }
		public string Name { get; set; }
		public ResourceDictionary Resources { get; set; }
		/// <summary>
		/// Here Parent is the same as VisualTreeHelper.GetParent. In Silverlight, Parent is the
		/// logical parent, which can differ from the visual one, for example for an element inside
		/// a control template.
		/// </summary>
		public DependencyObject Parent { get { return VisualParent; } }

		/// <summary>
		/// Names registered by Application.LoadComponent for the markup this element was built
		/// from.
		/// </summary>
		internal Dictionary<string, object> NameScope { get; set; }

		/// <summary>
		/// Looks the name up in the nearest name scope: this element's, else its parents'.
		/// </summary>
		public object FindName(string name)
		{
			for (UIElement e = this; e != null; e = e.VisualParent)
			{
				var element = e as FrameworkElement;
				if (element != null && element.NameScope != null)
				{
					object found;
					return element.NameScope.TryGetValue(name, out found) ? found : null;
				}
			}
			return null;
		}
	}

	public class ResourceDictionary : DependencyObject
	{
		readonly Dictionary<object, object> _items = new Dictionary<object, object>();

		/// <summary>
		/// Throws ArgumentException for a key already present.
		/// </summary>
		public void Add(string key, object value)
		{
			_items.Add(key, value);
		}

		public bool Contains(object key)
		{
			return _items.ContainsKey(key);
		}

		/// <summary>
		/// A missing key reads as null.
		/// </summary>
		public object this[object key]
		{
			get { object value; return _items.TryGetValue(key, out value) ? value : null; }
			set { _items[key] = value; }
		}
	}
}

namespace System.Windows.Media
{
	public static class VisualTreeHelper
	{
		public static int GetChildrenCount(DependencyObject reference)
		{
			var element = reference as UIElement;
			return element == null ? 0 : element.GetVisualChildren().Count();
		}

		public static DependencyObject GetChild(DependencyObject reference, int childIndex)
		{
			return ((UIElement)reference).GetVisualChildren().ElementAt(childIndex);
		}

		public static DependencyObject GetParent(DependencyObject reference)
		{
			var element = reference as UIElement;
			return element == null ? null : element.VisualParent;
		}
	}
}
