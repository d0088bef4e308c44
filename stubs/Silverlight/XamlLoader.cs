// Stand-in for the Silverlight runtime: the XAML reader behind Application.LoadComponent. It builds
// the embedded markup onto the component: elements of the default namespace and of clr-namespace
// prefixes, attribute values converted through the property's type, attached properties, property
// elements, content, x:Name registered for FindName, x:Key for resources, and event attributes
// wired to the component's methods. It reads only what the project's markup uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
	internal static class XamlLoader
	{
		const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
		const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
		static readonly string[] PresentationClrNamespaces =
		{
			"System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media",
			"System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Media.Effects", "System.Windows.Shapes"
		};

		sealed class Context
		{
			public object Component;
			public Dictionary<string, object> NameScope = new Dictionary<string, object>();
		}

		public static void Load(object component, Uri resourceLocator)
		{
			// "/SuperShootEmUp;component/levels/1.xaml": the assembly, then the resource's path.
			string locator = resourceLocator.OriginalString.TrimStart('/');
			int split = locator.IndexOf(";component/", StringComparison.Ordinal);
			string assemblyName = locator.Substring(0, split);
			string path = locator.Substring(split + ";component/".Length);
			Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName) ?? Assembly.Load(assemblyName);
			XElement root;
			using (Stream stream = assembly.GetManifestResourceStream(path))
			{
				if (stream == null)
				{
					throw new IOException("No resource " + resourceLocator.OriginalString + ".");
				}
				root = XDocument.Load(stream).Root;
			}

			var context = new Context { Component = component };
			var element = component as FrameworkElement;
			if (element != null)
			{
				element.NameScope = context.NameScope;
			}
			Fill(component, root, context);
		}

		static object Create(XElement element, Context context)
		{
			object instance = Activator.CreateInstance(ResolveType(element.Name, context));
			var storyboard = instance as Storyboard;
			if (storyboard != null)
			{
				storyboard.NameScopeOwner = context.Component as FrameworkElement;
			}
			Fill(instance, element, context);
			return instance;
		}

		static void Fill(object target, XElement element, Context context)
		{
			Type type = target.GetType();
			foreach (XAttribute attribute in element.Attributes())
			{
				if (attribute.IsNamespaceDeclaration)
				{
					continue;
				}
				string name = attribute.Name.LocalName;
				// Only x:Name enters the name scope. In Silverlight a plain Name attribute on a
				// FrameworkElement does the same, but here it only sets the Name property, so
				// FindName will not find it.
				if (attribute.Name.NamespaceName == XamlNamespace)
				{
					if (name == "Name")
					{
						context.NameScope[attribute.Value] = target;
						var named = target as FrameworkElement;
						if (named != null)
						{
							named.Name = attribute.Value;
						}
					}
					continue;
				}
				if (name.Contains("."))
				{
					SetAttached(target, attribute, context);
					continue;
				}
				PropertyInfo property = type.GetProperty(name);
				EventInfo @event = type.GetEvent(name);
				if (property != null)
				{
					// The text goes in as written. Markup extensions such as {StaticResource key}
					// or {Binding}, which Silverlight evaluates, are not read here, so they stay
					// literal strings or fail to convert.
					property.SetValue(target, ConvertValue(attribute.Value, property.PropertyType));
				}
				else if (@event != null)
				{
					MethodInfo handler = context.Component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					@event.AddEventHandler(target, Delegate.CreateDelegate(@event.EventHandlerType, context.Component, handler));
				}
				else
				{
					// Markup errors surface as InvalidOperationException here; Silverlight raises
					// XamlParseException with the line and position.
					throw new InvalidOperationException(type.Name + " has no property or event " + name + ".");
				}
			}

			foreach (XElement child in element.Elements())
			{
				if (child.Name.LocalName.Contains("."))
				{
					SetPropertyElement(target, child, context);
				}
				else
				{
					AddContent(target, Create(child, context));
				}
			}

			// Only a TextBlock takes inner text here. Silverlight also makes text inside a
			// ContentControl, such as a Button, its Content; here that text is dropped.
			var text = target as TextBlock;
			if (text != null && !element.HasElements && element.Value.Trim().Length > 0)
			{
				text.Text = element.Value.Trim();
			}
		}

		/// <summary>
		/// Owner.Property: the owner's static SetProperty method takes the value.
		/// </summary>
		static void SetAttached(object target, XAttribute attribute, Context context)
		{
			string[] parts = attribute.Name.LocalName.Split('.');
			XNamespace ns = attribute.Name.Namespace == XNamespace.None ? PresentationNamespace : attribute.Name.Namespace;
			Type owner = ResolveType(ns + parts[0], context);
			MethodInfo setter = owner.GetMethod("Set" + parts[1], BindingFlags.Public | BindingFlags.Static);
			if (setter == null)
			{
				throw new InvalidOperationException(owner.Name + " has no attached property " + parts[1] + ".");
			}
			setter.Invoke(null, new[] { target, ConvertValue(attribute.Value, setter.GetParameters()[1].ParameterType) });
		}

		/// <summary>
		/// X.Resources fills the dictionary by x:Key (else x:Name); a collection takes each child;
		/// any other property takes the one child.
		/// </summary>
		static void SetPropertyElement(object target, XElement element, Context context)
		{
			PropertyInfo property = target.GetType().GetProperty(element.Name.LocalName.Split('.')[1]);
			object value = property.GetValue(target);
			foreach (XElement child in element.Elements())
			{
				object item = Create(child, context);
				var dictionary = value as ResourceDictionary;
				var list = value as IList;
				if (dictionary != null)
				{
					string key = (string)child.Attribute(XName.Get("Key", XamlNamespace)) ?? (string)child.Attribute(XName.Get("Name", XamlNamespace));
					dictionary.Add(key, item);
				}
				else if (list != null)
				{
					list.Add(item);
				}
				else
				{
					property.SetValue(target, item);
				}
			}
		}

		static void AddContent(object parent, object child)
		{
			// Content is placed by these types only. Silverlight uses the class's content
			// property, so children of an ItemsControl, for instance, throw here.
			if (parent is Panel)
			{
				((Panel)parent).Children.Add((UIElement)child);
			}
			else if (parent is ContentControl)
			{
				((ContentControl)parent).Content = child;
			}
			else if (parent is UserControl)
			{
				((UserControl)parent).Content = (UIElement)child;
			}
			else if (parent is Border)
			{
				((Border)parent).Child = (UIElement)child;
			}
			else if (parent is Storyboard)
			{
				((Storyboard)parent).Children.Add((Timeline)child);
			}
			else
			{
				throw new InvalidOperationException(parent.GetType().Name + " takes no content.");
			}
		}

		static Type ResolveType(XName name, Context context)
		{
			string ns = name.NamespaceName;
			Type type = null;
			if (ns == PresentationNamespace)
			{
				Assembly runtime = typeof(UIElement).Assembly;
				type = PresentationClrNamespaces.Select(n => runtime.GetType(n + "." + name.LocalName)).FirstOrDefault(t => t != null);
			}
			else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
			{
				// clr-namespace:Namespace;assembly=Assembly, the component's own assembly when none
				// is named.
				string[] parts = ns.Substring("clr-namespace:".Length).Split(';');
				string fullName = parts[0] + "." + name.LocalName;
				Assembly assembly = parts.Length > 1 ? Assembly.Load(parts[1].Substring("assembly=".Length)) : context.Component.GetType().Assembly;
				type = assembly.GetType(fullName);
			}
			if (type == null)
			{
				throw new InvalidOperationException("Unknown element " + name + ".");
			}
			return type;
		}

		static object ConvertValue(string text, Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			CultureInfo invariant = CultureInfo.InvariantCulture;
			double[] numbers;
			if (type == typeof(string) || type == typeof(object))
			{
				return text;
			}
			if (type == typeof(double))
			{
				return text == "Auto" ? double.NaN : double.Parse(text, invariant);
			}
			if (type == typeof(int))
			{
				return int.Parse(text, invariant);
			}
			if (type == typeof(bool))
			{
				return bool.Parse(text);
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, text, true);
			}
			if (type == typeof(Uri))
			{
				return new Uri(text, UriKind.RelativeOrAbsolute);
			}
			if (type == typeof(Brush) || type == typeof(SolidColorBrush))
			{
				return new SolidColorBrush(ParseColor(text));
			}
			if (type == typeof(Color))
			{
				return ParseColor(text);
			}
			if (type == typeof(Thickness))
			{
				numbers = Numbers(text);
				return numbers.Length == 1 ? new Thickness(numbers[0]) : numbers.Length == 2 ? new Thickness(numbers[0], numbers[1], numbers[0], numbers[1]) : new Thickness(numbers[0], numbers[1], numbers[2], numbers[3]);
			}
			if (type == typeof(GridLength))
			{
				if (text == "Auto")
				{
					return GridLength.Auto;
				}
				if (text.EndsWith("*", StringComparison.Ordinal))
				{
					return new GridLength(text.Length == 1 ? 1 : double.Parse(text.TrimEnd('*'), invariant), GridUnitType.Star);
				}
				return new GridLength(double.Parse(text, invariant));
			}
			if (type == typeof(Point))
			{
				numbers = Numbers(text);
				return new Point(numbers[0], numbers[1]);
			}
			if (type == typeof(TimeSpan))
			{
				return TimeSpan.Parse(text, invariant);
			}
			if (type == typeof(Duration))
			{
				// Only a time span is read here; the Silverlight parser also accepts Automatic and
				// Forever, which throw here.
				return new Duration(TimeSpan.Parse(text, invariant));
			}
			if (type == typeof(FontFamily))
			{
				return new FontFamily(text);
			}
			if (type == typeof(FontWeight))
			{
				return typeof(FontWeights).GetProperty(text).GetValue(null);
			}
			if (type == typeof(PropertyPath))
			{
				return new PropertyPath(text);
			}
			if (type == typeof(ImageSource))
			{
				return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
			}
			throw new InvalidOperationException("Cannot convert \"" + text + "\" to " + type.Name + ".");
		}

		static double[] Numbers(string text)
		{
			return text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
		}

		/// <summary>
		/// #AARRGGBB, #RRGGBB or a name of Colors.
		/// </summary>
		static Color ParseColor(string text)
		{
			if (text.StartsWith("#", StringComparison.Ordinal))
			{
				uint value = uint.Parse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
				if (text.Length == 7)
				{
					value |= 0xFF000000;
				}
				return Color.FromArgb((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
			}
			// Names resolve only through this Colors class, so a name such as CornflowerBlue,
			// which Silverlight's XAML accepts, throws here.
			PropertyInfo named = typeof(Colors).GetProperty(text);
			if (named == null)
			{
				throw new InvalidOperationException("Unknown colour " + text + ".");
			}
			return (Color)named.GetValue(null);
		}
	}
}
