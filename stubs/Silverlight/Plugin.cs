// Stand-in for the Silverlight browser plug-in: what the page's plug-in does around the
// application. stubs/Host drives it from typed commands; the tests drive it the same way.
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Silverlight
{
	public static class Plugin
	{
		/// <summary>
		/// The .xap's address and the page's init parameters, given to the application's host.
		/// </summary>
		internal static Uri Source { get; private set; }
		internal static IDictionary<string, string> InitParams { get; private set; }

		/// <summary>
		/// Loads the application as the plug-in does: the host object, the application, then
		/// Startup. What the previous application left running is dropped.
		/// </summary>
		public static Application Start(Uri source, IDictionary<string, string> initParams, Func<Application> create)
		{
			CompositionTarget.Reset();
			Storyboard.Reset();
			Deployment.Current.OwnDispatcher.Clear();
			FocusManager.Focused = null;
			Keyboard.Modifiers = ModifierKeys.None;
			IsolatedStorageSettings.Reset();
			Source = source;
			InitParams = initParams;

			Application application = create();
			Invoke(() => application.OnStartup(application.Host.InitParams));
			return application;
		}

		/// <summary>
		/// One frame: Rendering, the storyboards moved on by 1/60 s, then the dispatcher's queue.
		/// </summary>
		public static void Frame()
		{
			foreach (EventHandler handler in CompositionTarget.Handlers())
			{
				Invoke(() => handler(null, EventArgs.Empty));
			}
			Storyboard.Tick(Invoke);
			Deployment.Current.OwnDispatcher.Run(Invoke);
		}

		/// <summary>
		/// Exit, then the settings are saved.
		/// </summary>
		public static void Exit()
		{
			Invoke(Application.Current.OnExit);
			IsolatedStorageSettings.ApplicationSettings.Save();
		}

		/// <summary>
		/// The element of that x:Name on the page.
		/// </summary>
		public static object Find(string name)
		{
			var root = Application.Current.RootVisual as FrameworkElement;
			return root == null ? null : root.FindName(name);
		}

		/// <summary>
		/// A mouse click on a button: focus when it is a tab stop, a check box toggles, Click.
		/// </summary>
		public static void Click(ButtonBase button)
		{
			Invoke(button.PerformClick);
		}

		/// <summary>
		/// A key goes to the focused element, else the root visual, and bubbles up its parents
		/// until handled. Ctrl, Shift and Alt are held as modifiers while down.
		/// </summary>
		public static void Key(Key key, bool down)
		{
			ModifierKeys modifier = key == System.Windows.Input.Key.Ctrl ? ModifierKeys.Control : key == System.Windows.Input.Key.Shift ? ModifierKeys.Shift : key == System.Windows.Input.Key.Alt ? ModifierKeys.Alt : ModifierKeys.None;
			Keyboard.Modifiers = down ? Keyboard.Modifiers | modifier : Keyboard.Modifiers & ~modifier;

			var target = FocusManager.GetFocusedElement() as UIElement;
			if (target == null || !target.IsShown() || !IsOnPage(target))
			{
				target = Application.Current.RootVisual;
			}
			var e = new KeyEventArgs(key) { OriginalSource = target };
			Invoke(() =>
			{
				for (UIElement element = target; element != null && !e.Handled; element = element.VisualParent)
				{
					element.RaiseKey(e, down);
				}
			});
		}

		/// <summary>
		/// A mouse press at a point of the page goes to the topmost shown element there, as
		/// MouseLeftButtonDown, and bubbles up its parents until handled. A button there is
		/// clicked.
		/// </summary>
		public static void MouseDown(double x, double y)
		{
			UIElement target = HitTest(Application.Current.RootVisual, 0, 0, x, y);
			if (target == null)
			{
				return;
			}
			var e = new MouseButtonEventArgs { OriginalSource = target, Position = new Point(x, y) };
			Invoke(() =>
			{
				for (UIElement element = target; element != null && !e.Handled; element = element.VisualParent)
				{
					element.RaiseMouseLeftButtonDown(e);
					var button = element as ButtonBase;
					if (button != null)
					{
						button.PerformClick();
						break;
					}
				}
			});
		}

		/// <summary>
		/// Children in drawing order: by Canvas.ZIndex, then in the order they were added.
		/// </summary>
		public static IEnumerable<UIElement> DrawingOrder(UIElement element)
		{
			return element.GetVisualChildren().OrderBy(Canvas.GetZIndex).ToList();
		}

		/// <summary>
		/// Positions are the Canvas positions summed up the parents; sizes are Width and Height.
		/// </summary>
		static UIElement HitTest(UIElement element, double left, double top, double x, double y)
		{
			if (element == null || element.Visibility != Visibility.Visible)
			{
				return null;
			}
			left += Canvas.GetLeft(element);
			top += Canvas.GetTop(element);
			foreach (UIElement child in DrawingOrder(element).Reverse())
			{
				UIElement hit = HitTest(child, left, top, x, y);
				if (hit != null)
				{
					return hit;
				}
			}
			var framework = element as FrameworkElement;
			if (framework != null && x >= left && x < left + framework.ActualWidth && y >= top && y < top + framework.ActualHeight)
			{
				return element;
			}
			return null;
		}

		static bool IsOnPage(UIElement element)
		{
			while (element.VisualParent != null)
			{
				element = element.VisualParent;
			}
			return element == Application.Current.RootVisual;
		}

		/// <summary>
		/// An error out of the application goes to Application.UnhandledException; when no handler
		/// marks it handled, it ends the program.
		/// </summary>
		static void Invoke(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				if (!Application.Current.OnUnhandledException(e))
				{
					throw;
				}
			}
		}
	}
}
