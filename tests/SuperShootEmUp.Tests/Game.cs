using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using Host;
using Silverlight;
using SuperShootEmUp.Components;
using Xunit;

// The game and the stand-in runtime keep static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SuperShootEmUp.Tests
{
	/// <summary>
	/// Starts the program as stubs/Host does, against one stubs/Site for the whole run.
	/// </summary>
	public static class Game
	{
		static Site.Site _site;
		static int _port;

		public static Site.Site Site
		{
			get
			{
				if (_site == null)
				{
					var listener = new TcpListener(IPAddress.Loopback, 0);
					listener.Start();
					_port = ((IPEndPoint)listener.LocalEndpoint).Port;
					listener.Stop();
					_site = new Site.Site(_port, Path.Combine(AppContext.BaseDirectory, "images"), TextWriter.Null);
					_site.Start();
				}
				return _site;
			}
		}

		public static string Url(string path)
		{
			return "http://localhost:" + (Site == null ? 0 : _port) + path;
		}

		/// <summary>
		/// A page for the guest, or for the user named by un=NAME; output collects what show prints.
		/// </summary>
		public static Page Start(StringWriter output, params string[] initParams)
		{
			Directory.SetCurrentDirectory(AppContext.BaseDirectory);
			var page = new Page(Url("/ClientBin/SuperShootEmUp.xap"), initParams, output ?? new StringWriter());
			if (initParams.Length == 0)
			{
				Common.Username = string.Empty;
			}
			return page;
		}

		public static T Find<T>(string name)
		{
			return (T)Plugin.Find(name);
		}

		/// <summary>
		/// The level on the page, once a game is started.
		/// </summary>
		public static Level Level
		{
			get { return Find<System.Windows.Controls.Canvas>("GameRoot").Children.OfType<Level>().LastOrDefault(); }
		}

		/// <summary>
		/// A named layer of the level's user control (Objects, Tracks, ...), as Level reads it.
		/// </summary>
		public static T Layer<T>(Level level, string name)
		{
			UIElement levelControl = level.Children[0];
			return (T)levelControl.GetType().GetProperty(name).GetValue(levelControl);
		}

		/// <summary>
		/// Starts a game as the named user, past the banner, with the level running.
		/// </summary>
		public static Page StartLevel()
		{
			Page page = Start(null, "un=Tester");
			page.Execute("wait 70");
			page.Execute("click startGame");
			page.Execute("wait 70");
			return page;
		}
	}
}
