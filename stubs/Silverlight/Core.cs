// Stand-in for the Silverlight runtime: the property store and the small value types of
// System.Windows. Values live in a per-object store keyed by DependencyProperty, so GetValue,
// SetValue, attached properties and CLR properties agree.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace System.Windows
{
	public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

	/// <summary>
	/// Silverlight's version also carries the Property that changed; this one has only the old and
	/// new value.
	/// </summary>
	public class DependencyPropertyChangedEventArgs : EventArgs
	{
		public object OldValue { get; internal set; }
		public object NewValue { get; internal set; }
	}

	public class PropertyMetadata
	{
		public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
		public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback) : this(defaultValue) { Callback = propertyChangedCallback; }
		internal object DefaultValue { get; }
		internal PropertyChangedCallback Callback { get; }
	}

	public class DependencyProperty
	{
		static readonly List<DependencyProperty> Registered = new List<DependencyProperty>();

		internal string Name { get; private set; }
		internal Type OwnerType { get; private set; }
		internal PropertyMetadata Metadata { get; private set; }
		/// <summary>
		/// A read-only property worked out from others, such as ActualWidth.
		/// </summary>
		internal Func<DependencyObject, object> Computed { get; set; }

		public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
		{
			object defaultValue = typeMetadata != null ? typeMetadata.DefaultValue : null;
			if (defaultValue == null && propertyType.IsValueType && Nullable.GetUnderlyingType(propertyType) == null)
			{
				defaultValue = Activator.CreateInstance(propertyType);
			}
			var property = new DependencyProperty
			{
				Name = name,
				OwnerType = ownerType,
				Metadata = new PropertyMetadata(defaultValue, typeMetadata != null ? typeMetadata.Callback : null)
			};
			lock (Registered)
			{
				Registered.Add(property);
			}
			return property;
		}

		public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
		{
			return Register(name, propertyType, ownerType, defaultMetadata);
		}

		/// <summary>
		/// Finds a property by name on the type or its bases, as an animation's property path does.
		/// </summary>
		internal static DependencyProperty Find(Type type, string name)
		{
			for (; type != null; type = type.BaseType)
			{
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
				lock (Registered)
				{
					foreach (DependencyProperty property in Registered)
					{
						if (property.OwnerType == type && property.Name == name)
						{
							return property;
						}
					}
				}
			}
			return null;
		}
	}

	public abstract class DependencyObject
	{
		readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

		/// <summary>
		/// GetValue and SetValue make no thread check here; in Silverlight, calling either off the
		/// UI thread throws UnauthorizedAccessException.
		/// </summary>
		public object GetValue(DependencyProperty dp)
		{
			if (dp.Computed != null)
			{
				return dp.Computed(this);
			}
			object value;
			return _values.TryGetValue(dp, out value) ? value : dp.Metadata.DefaultValue;
		}

		public void SetValue(DependencyProperty dp, object value)
		{
			object old = GetValue(dp);
			_values[dp] = value;
			if (dp.Metadata.Callback != null && !Equals(old, value))
			{
				dp.Metadata.Callback(this, new DependencyPropertyChangedEventArgs { OldValue = old, NewValue = value });
			}
		}

		public System.Windows.Threading.Dispatcher Dispatcher
		{
			get { return Deployment.Current.OwnDispatcher; }
		}
	}

	public struct Point
	{
		public Point(double x, double y) : this() { X = x; Y = y; }
		public double X { get; set; }
		public double Y { get; set; }
		public override string ToString() { return X.ToString(CultureInfo.InvariantCulture) + "," + Y.ToString(CultureInfo.InvariantCulture); }
	}

	public struct Size
	{
		public Size(double width, double height) : this() { Width = width; Height = height; }
		public double Width { get; set; }
		public double Height { get; set; }
	}

	public struct Rect
	{
		public Rect(double x, double y, double width, double height) : this() { X = x; Y = y; Width = width; Height = height; }
		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
	}

	public struct Thickness
	{
		public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }
		public Thickness(double left, double top, double right, double bottom) : this() { Left = left; Top = top; Right = right; Bottom = bottom; }
		public double Left { get; set; }
		public double Top { get; set; }
		public double Right { get; set; }
		public double Bottom { get; set; }
	}

	public enum GridUnitType
	{
		Auto,
		Pixel,
		Star
	}

	public struct GridLength
	{
		public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
		public GridLength(double value, GridUnitType type) : this() { Value = value; GridUnitType = type; }
		public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
		public double Value { get; private set; }
		public GridUnitType GridUnitType { get; private set; }
	}

	public struct Duration
	{
		bool _hasTimeSpan;
		TimeSpan _timeSpan;

		public Duration(TimeSpan timeSpan) { _hasTimeSpan = true; _timeSpan = timeSpan; }
		/// <summary>
		/// The default, Automatic, has no time span of its own.
		/// </summary>
		public static Duration Automatic { get { return new Duration(); } }
		public bool HasTimeSpan { get { return _hasTimeSpan; } }
		public TimeSpan TimeSpan { get { return _timeSpan; } }
	}

	public sealed class PropertyPath
	{
		public PropertyPath(string path) { Path = path; }
		public string Path { get; private set; }
	}

	public enum Visibility
	{
		Visible,
		Collapsed
	}

	public enum TextAlignment
	{
		Center,
		Left,
		Right,
		Justify
	}

	public enum HorizontalAlignment
	{
		Left,
		Center,
		Right,
		Stretch
	}

	public enum VerticalAlignment
	{
		Top,
		Center,
		Bottom,
		Stretch
	}

	public struct FontWeight
	{
		internal int Weight;
		public override string ToString() { return Weight.ToString(CultureInfo.InvariantCulture); }
	}

	public static class FontWeights
	{
		public static FontWeight Normal { get { return new FontWeight { Weight = 400 }; } }
		public static FontWeight Bold { get { return new FontWeight { Weight = 700 }; } }
	}

	public class RoutedEventArgs : EventArgs
	{
		public object OriginalSource { get; internal set; }
	}

	public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

	public class ExceptionRoutedEventArgs : RoutedEventArgs
	{
		public Exception ErrorException { get; internal set; }
	}
}
