// Stand-in for the browser page with its Silverlight plug-in: loads SuperShootEmUp.App from the
// .xap's address and passes typed commands on to it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Silverlight;

namespace Host
{
	public class Page
	{
		readonly TextWriter _output;

		/// <summary>
		/// source is the .xap's address; each NAME=VALUE argument is an init parameter.
		/// </summary>
		public Page(string source, IEnumerable<string> initParams, TextWriter output)
		{
			_output = output;
			var parameters = new Dictionary<string, string>();
			foreach (string parameter in initParams)
			{
				int split = parameter.IndexOf('=');
				parameters[parameter.Substring(0, split)] = parameter.Substring(split + 1);
			}
			Plugin.Start(new Uri(source), parameters, () => new SuperShootEmUp.App());
		}

		/// <summary>
		/// wait N, click NAME, click X Y, down KEY, up KEY or show.
		/// </summary>
		public void Execute(string command)
		{
			string[] words = command.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			int count;
			double x, y;
			Key key;
			if (words.Length == 0)
			{
				return;
			}
			if (words[0] == "wait" && words.Length == 2 && int.TryParse(words[1], NumberStyles.None, CultureInfo.InvariantCulture, out count))
			{
				for (int i = 0; i < count; i++)
				{
					Plugin.Frame();
				}
			}
			else if (words[0] == "click" && words.Length == 3 && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
				&& double.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			{
				Plugin.MouseDown(x, y);
			}
			else if (words[0] == "click" && words.Length == 2)
			{
				object element = Plugin.Find(words[1]);
				var dialog = element as Liquid.Dialog;
				var button = dialog != null ? dialog.OkButton : element as ButtonBase;
				if (button == null)
				{
					_output.WriteLine("click: no button or dialog named " + words[1]);
					return;
				}
				Plugin.Click(button);
			}
			else if ((words[0] == "down" || words[0] == "up") && words.Length == 2 && Enum.TryParse(words[1], out key))
			{
				Plugin.Key(key, words[0] == "down");
			}
			else if (words[0] == "show" && words.Length == 1)
			{
				Show(Application.Current.RootVisual, 0);
			}
			else
			{
				_output.WriteLine("unknown command: " + command);
			}
		}

		public void Exit()
		{
			Plugin.Exit();
		}

		/// <summary>
		/// One line an element shown, in drawing order, indented by depth: type, x:Name, Canvas
		/// position, size, and its text, content or IsChecked.
		/// </summary>
		void Show(UIElement element, int depth)
		{
			if (element == null || element.Visibility != Visibility.Visible)
			{
				return;
			}
			var framework = element as FrameworkElement;
			var line = new List<string> { new string(' ', depth * 2) + element.GetType().Name };
			if (framework != null && !string.IsNullOrEmpty(framework.Name))
			{
				line.Add(framework.Name);
			}
			line.Add("at " + Number(Canvas.GetLeft(element)) + "," + Number(Canvas.GetTop(element)));
			if (framework != null && !double.IsNaN(framework.Width) && !double.IsNaN(framework.Height))
			{
				line.Add("size " + Number(framework.Width) + "x" + Number(framework.Height));
			}
			var text = element as TextBlock;
			var content = element as ContentControl;
			var toggle = element as ToggleButton;
			if (text != null)
			{
				line.Add("\"" + text.Text + "\"");
			}
			else if (content != null && content.Content != null && !(content.Content is UIElement))
			{
				line.Add("\"" + content.Content + "\"");
			}
			if (toggle != null)
			{
				line.Add("IsChecked=" + toggle.IsChecked);
			}
			_output.WriteLine(string.Join(" ", line));
			foreach (UIElement child in Plugin.DrawingOrder(element))
			{
				Show(child, depth + 1);
			}
		}

		static string Number(double value)
		{
			return value.ToString("0.##", CultureInfo.InvariantCulture);
		}
	}
}
