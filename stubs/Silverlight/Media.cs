// Stand-in for the Silverlight runtime: System.Windows.Media and its sub-namespaces, Ink and Input.
// Brushes, transforms and effects keep their values; nothing is drawn.
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Media
{
	public struct Color
	{
		public byte A { get; set; }
		public byte R { get; set; }
		public byte G { get; set; }
		public byte B { get; set; }

		public static Color FromArgb(byte a, byte r, byte g, byte b)
		{
			return new Color { A = a, R = r, G = g, B = b };
		}

		public override string ToString()
		{
			return "#" + A.ToString("X2") + R.ToString("X2") + G.ToString("X2") + B.ToString("X2");
		}
	}

	public static class Colors
	{
		public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
		public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
		public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
		public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
		public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
		public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
		public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
	}

	public abstract class Brush : DependencyObject
	{
	}

	public sealed class SolidColorBrush : Brush
	{
		public SolidColorBrush() { }
		public SolidColorBrush(Color color) { Color = color; }
		/// <summary>
		/// Here Color is a plain property, kept outside the DependencyObject store, so GetValue,
		/// SetValue and DependencyProperty.Find cannot reach it. Silverlight's SolidColorBrush has
		/// ColorProperty, so a storyboard can animate the colour there.
		/// </summary>
		public Color Color { get; set; }
	}

	public abstract class GradientBrush : Brush
	{
	}

	public sealed class RadialGradientBrush : GradientBrush
	{
	}

	public class FontFamily
	{
		public FontFamily(string familyName) { Source = familyName; }
		public string Source { get; private set; }
	}

	public abstract class ImageSource : DependencyObject
	{
	}

	public enum Stretch
	{
		None,
		Fill,
		Uniform,
		UniformToFill
	}

	public abstract class Transform : DependencyObject
	{
	}

	public sealed class RotateTransform : Transform
	{
		/// <summary>
		/// Also a plain property here. Silverlight backs Angle with AngleProperty, so it can be
		/// found by property path and animated there but not here.
		/// </summary>
		public double Angle { get; set; }
	}

	public sealed class ScaleTransform : Transform
	{
		public ScaleTransform() { ScaleX = 1; ScaleY = 1; }
		public double ScaleX { get; set; }
		public double ScaleY { get; set; }
	}

	public sealed class TranslateTransform : Transform
	{
		public double X { get; set; }
		public double Y { get; set; }
	}

	public sealed class TransformCollection : Collection<Transform> { }

	public sealed class TransformGroup : Transform
	{
		public TransformGroup() { Children = new TransformCollection(); }
		public TransformCollection Children { get; set; }
	}

	public abstract class Geometry : DependencyObject
	{
	}

	public sealed class RectangleGeometry : Geometry
	{
		public Rect Rect { get; set; }
	}

	/// <summary>
	/// Rendering is raised once at the start of every frame the host runs.
	/// </summary>
	public static class CompositionTarget
	{
		public static event EventHandler Rendering;

		internal static EventHandler[] Handlers()
		{
			EventHandler rendering = Rendering;
			return rendering == null ? new EventHandler[0] : Array.ConvertAll(rendering.GetInvocationList(), d => (EventHandler)d);
		}

		internal static void Reset()
		{
			Rendering = null;
		}
	}
}

namespace System.Windows.Media.Imaging
{
	public abstract class BitmapSource : ImageSource
	{
		public int PixelWidth { get; protected set; }
		public int PixelHeight { get; protected set; }
	}

	/// <summary>
	/// A relative Uri resolves against Application.Current.Host.Source, as in the plug-in. http and
	/// file URIs are read once (the browser's cache) and the PNG header gives the pixel size.
	/// </summary>
	public sealed class BitmapImage : BitmapSource
	{
		static readonly HttpClient Client = new HttpClient();
		static readonly ConcurrentDictionary<string, Tuple<int, int, Exception>> Cache = new ConcurrentDictionary<string, Tuple<int, int, Exception>>();

		public BitmapImage() { }
		public BitmapImage(Uri uriSource) { UriSource = uriSource; }

		public Uri UriSource { get; set; }
		internal Exception LoadError { get; private set; }

		/// <summary>
		/// Loads synchronously and raises no events. Silverlight's BitmapImage downloads
		/// asynchronously and reports the outcome through ImageOpened or ImageFailed, which this
		/// stub does not have.
		/// </summary>
		internal void Load()
		{
			Uri uri = UriSource.IsAbsoluteUri ? UriSource : new Uri(Application.Current.Host.Source, UriSource.OriginalString);
			Tuple<int, int, Exception> result = Cache.GetOrAdd(uri.AbsoluteUri, key => Read(uri));
			PixelWidth = result.Item1;
			PixelHeight = result.Item2;
			LoadError = result.Item3;
		}

		static Tuple<int, int, Exception> Read(Uri uri)
		{
			try
			{
				byte[] data;
				if (uri.IsFile)
				{
					data = File.ReadAllBytes(uri.LocalPath);
				}
				else
				{
					HttpResponseMessage response = Client.Send(new HttpRequestMessage(HttpMethod.Get, uri));
					response.EnsureSuccessStatusCode();
					data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
				}
				// A PNG starts with its 8-byte signature, then the IHDR chunk: width and height are
				// big-endian at bytes 16 and 20.
				if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
				{
					// Only PNG is accepted here; Silverlight also decodes JPEG, which ends in this
					// error instead.
					throw new InvalidDataException("Not a PNG image: " + uri);
				}
				return Tuple.Create(BigEndian(data, 16), BigEndian(data, 20), (Exception)null);
			}
			catch (Exception e)
			{
				return Tuple.Create(0, 0, e);
			}
		}

		static int BigEndian(byte[] data, int offset)
		{
			return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
		}
	}
}

namespace System.Windows.Media.Effects
{
	public abstract class Effect : DependencyObject
	{
	}

	public sealed class BlurEffect : Effect
	{
		public BlurEffect() { Radius = 5; }
		public double Radius { get; set; }
	}
}

namespace System.Windows.Media.Media3D
{
	public struct Matrix3D
	{
		public double M11 { get; set; }
		public double M12 { get; set; }
		public double M13 { get; set; }
		public double M14 { get; set; }
		public double M21 { get; set; }
		public double M22 { get; set; }
		public double M23 { get; set; }
		public double M24 { get; set; }
		public double M31 { get; set; }
		public double M32 { get; set; }
		public double M33 { get; set; }
		public double M34 { get; set; }
		public double OffsetX { get; set; }
		public double OffsetY { get; set; }
		public double OffsetZ { get; set; }
		public double M44 { get; set; }
	}
}

namespace System.Windows.Ink
{
	public sealed class DrawingAttributes : DependencyObject
	{
		public Color Color { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
	}

	public sealed class Stroke : DependencyObject
	{
		public Stroke()
		{
			StylusPoints = new StylusPointCollection();
			DrawingAttributes = new DrawingAttributes();
		}

		public StylusPointCollection StylusPoints { get; set; }
		public DrawingAttributes DrawingAttributes { get; set; }
	}

	public sealed class StrokeCollection : Collection<Stroke> { }
}

namespace System.Windows.Input
{
	public enum Key
	{
		/// <summary>
		/// Only these keys exist here; Silverlight's Key also names letters, digits, function keys
		/// and more.
		/// </summary>
		None,
		Back,
		Tab,
		Enter,
		Shift,
		Ctrl,
		Alt,
		CapsLock,
		Escape,
		Space,
		PageUp,
		PageDown,
		End,
		Home,
		Left,
		Up,
		Right,
		Down,
		Insert,
		Delete
	}

	[Flags]
	public enum ModifierKeys
	{
		None = 0,
		Alt = 1,
		Control = 2,
		Shift = 4,
		Windows = 8
	}

	/// <summary>
	/// Modifiers are what the host says is held.
	/// </summary>
	public static class Keyboard
	{
		public static ModifierKeys Modifiers { get; internal set; }
	}

	public sealed class KeyEventArgs : RoutedEventArgs
	{
		internal KeyEventArgs(Key key) { Key = key; }
		public Key Key { get; private set; }
		public bool Handled { get; set; }
	}

	public delegate void KeyEventHandler(object sender, KeyEventArgs e);

	public class MouseEventArgs : RoutedEventArgs
	{
		/// <summary>
		/// Silverlight gives the pointer position through GetPosition(UIElement), relative to the
		/// element passed. This stub has only this internal position, which the plug-in fills with
		/// page coordinates.
		/// </summary>
		internal Point Position { get; set; }
	}

	public sealed class MouseButtonEventArgs : MouseEventArgs
	{
		public bool Handled { get; set; }
	}

	public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

	public static class FocusManager
	{
		internal static object Focused { get; set; }

		public static object GetFocusedElement()
		{
			return Focused;
		}
	}

	public struct StylusPoint
	{
		public StylusPoint(double x, double y) : this() { X = x; Y = y; }
		public double X { get; set; }
		public double Y { get; set; }
	}

	public sealed class StylusPointCollection : Collection<StylusPoint> { }
}
