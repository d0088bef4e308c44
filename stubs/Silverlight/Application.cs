// Stand-in for the Silverlight runtime: the application object, its host, the dispatcher, the
// page's script window, isolated storage settings and the XAP resolver.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace System.Windows
{
	public delegate void StartupEventHandler(object sender, StartupEventArgs e);

	public sealed class StartupEventArgs : EventArgs
	{
		internal StartupEventArgs(IDictionary<string, string> initParams) { InitParams = initParams; }
		public IDictionary<string, string> InitParams { get; private set; }
	}

	public class ApplicationUnhandledExceptionEventArgs : EventArgs
	{
		internal ApplicationUnhandledExceptionEventArgs(Exception exception) { ExceptionObject = exception; }
		public Exception ExceptionObject { get; set; }
		public bool Handled { get; set; }
	}

	public class Application
	{
		public Application()
		{
			Current = this;
			Host = new SilverlightHost(Silverlight.Plugin.Source, Silverlight.Plugin.InitParams);
			Resources = new ResourceDictionary();
		}

		public static Application Current { get; private set; }
		public SilverlightHost Host { get; private set; }
		public ResourceDictionary Resources { get; set; }
		public UIElement RootVisual { get; set; }

		public event StartupEventHandler Startup;
		public event EventHandler Exit;
		public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

		/// <summary>
		/// Builds the markup at "/Assembly;component/path.xaml" onto the component.
		/// </summary>
		public static void LoadComponent(object component, Uri resourceLocator)
		{
			XamlLoader.Load(component, resourceLocator);
		}

		internal void OnStartup(IDictionary<string, string> initParams)
		{
			if (Startup != null) Startup(this, new StartupEventArgs(initParams));
		}

		internal void OnExit()
		{
			if (Exit != null) Exit(this, EventArgs.Empty);
		}

		/// <summary>
		/// True when a handler marked the error handled.
		/// </summary>
		internal bool OnUnhandledException(Exception exception)
		{
			var args = new ApplicationUnhandledExceptionEventArgs(exception);
			if (UnhandledException != null) UnhandledException(this, args);
			return args.Handled;
		}
	}

	public sealed class Deployment : DependencyObject
	{
		static readonly Deployment Instance = new Deployment();
		readonly Dispatcher _dispatcher = new Dispatcher();

		public static Deployment Current { get { return Instance; } }
		internal Dispatcher OwnDispatcher { get { return _dispatcher; } }
	}
}

namespace System.Windows.Threading
{
	/// <summary>
	/// Work queued with BeginInvoke runs in the frame after, in order; it may be queued from any
	/// thread.
	/// </summary>
	public sealed class Dispatcher
	{
		readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();

		public void BeginInvoke(Action a)
		{
			_queue.Enqueue(a);
		}

		/// <summary>
		/// Runs what was queued before this call; what that queues waits for the next frame.
		/// </summary>
		internal void Run(Action<Action> invoke)
		{
			Action item;
			for (int count = _queue.Count; count > 0 && _queue.TryDequeue(out item); count--)
			{
				invoke(item);
			}
		}

		internal void Clear()
		{
			Action item;
			while (_queue.TryDequeue(out item))
			{
			}
		}
	}
}

namespace System.Windows.Interop
{
	public sealed class Settings
	{
		public Settings() { MaxFrameRate = 60; }
		public int MaxFrameRate { get; set; }
	}

	public sealed class SilverlightHost
	{
		internal SilverlightHost(Uri source, IDictionary<string, string> initParams)
		{
			Source = source;
			InitParams = initParams ?? new Dictionary<string, string>();
			Settings = new Settings();
		}

		public Uri Source { get; private set; }
		public IDictionary<string, string> InitParams { get; private set; }
		public Settings Settings { get; private set; }
	}
}

namespace System.Windows.Browser
{
	/// <summary>
	/// The page's script window: Eval writes the script to standard error, the page's script
	/// console.
	/// </summary>
	public sealed class HtmlWindow
	{
		public object Eval(string code)
		{
			Console.Error.WriteLine(code);
			return null;
		}
	}

	public static class HtmlPage
	{
		static readonly HtmlWindow TheWindow = new HtmlWindow();

		public static HtmlWindow Window { get { return TheWindow; } }
	}
}

namespace System.IO.IsolatedStorage
{
	/// <summary>
	/// The application's settings: read from a file under the user's profile at the start, saved
	/// there when the application exits. Each application (its .xap address, without the port) has
	/// its own file.
	/// </summary>
	public sealed class IsolatedStorageSettings
	{
		static IsolatedStorageSettings _applicationSettings;
		readonly Dictionary<string, object> _values = new Dictionary<string, object>();
		readonly string _path;

		IsolatedStorageSettings(string path)
		{
			_path = path;
			if (!File.Exists(path))
			{
				return;
			}
			// One setting a line: key, type and value, separated by tabs.
			foreach (string line in File.ReadAllLines(path))
			{
				string[] parts = line.Split('\t');
				if (parts.Length == 3)
				{
					_values[parts[0]] = Convert.ChangeType(parts[2], Type.GetType(parts[1]), CultureInfo.InvariantCulture);
				}
			}
		}

		public static IsolatedStorageSettings ApplicationSettings
		{
			get
			{
				if (_applicationSettings == null)
				{
					Uri source = Application.Current.Host.Source;
					string application = string.Concat((source.Host + source.AbsolutePath).Select(c => char.IsLetterOrDigit(c) || c == '.' ? c : '_'));
					string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "IsolatedStorage", application);
					_applicationSettings = new IsolatedStorageSettings(Path.Combine(folder, "ApplicationSettings.txt"));
				}
				return _applicationSettings;
			}
		}

		public object this[string key]
		{
			get { return _values[key]; }
			set { _values[key] = value; }
		}

		public void Add(string key, object value)
		{
			_values.Add(key, value);
		}

		public bool Contains(string key)
		{
			return _values.ContainsKey(key);
		}

		public void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(_path));
			File.WriteAllLines(_path, _values.Where(v => v.Value != null).Select(v =>
				v.Key + "\t" + v.Value.GetType().FullName + "\t" + Convert.ToString(v.Value, CultureInfo.InvariantCulture)));
		}

		/// <summary>
		/// The next application reads the file anew.
		/// </summary>
		internal static void Reset()
		{
			_applicationSettings = null;
		}
	}
}

namespace System.Xml
{
	/// <summary>
	/// Resolves relative addresses to files of the .xap, which the host lays out as its working
	/// folder.
	/// </summary>
	public class XmlXapResolver : XmlUrlResolver
	{
	}
}
