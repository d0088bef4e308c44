// Stand-in for the game's web site, on http://localhost:PORT/ only: the placeholder images and the
// three Game.asmx methods the game posts to. Scores are kept while it runs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace Site
{
	public class Site : IDisposable
	{
		const string ServicePath = "/App_CMS/services/Game.asmx/";
		readonly HttpListener _listener = new HttpListener();
		readonly string _imagesFolder;
		readonly List<Tuple<string, DateTime, int>> _scores = new List<Tuple<string, DateTime, int>>();
		readonly TextWriter _log;

		public Site(int port, string imagesFolder, TextWriter log)
		{
			_imagesFolder = imagesFolder;
			_log = log;
			_listener.Prefixes.Add("http://localhost:" + port.ToString(CultureInfo.InvariantCulture) + "/");
		}

		/// <summary>
		/// Plays counted by RegisterGamePlay.
		/// </summary>
		public int Plays { get; private set; }

		public void Start()
		{
			_listener.Start();
			Task.Run(() =>
			{
				while (_listener.IsListening)
				{
					HttpListenerContext context;
					try
					{
						context = _listener.GetContext();
					}
					catch (HttpListenerException)
					{
						return;
					}
					catch (ObjectDisposedException)
					{
						return;
					}
					Task.Run(() => Serve(context));
				}
			});
		}

		public void Dispose()
		{
			_listener.Close();
		}

		void Serve(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;
			string path = request.Url.AbsolutePath;
			byte[] body = null;
			string type = "text/xml; charset=utf-8";

			if (request.HttpMethod == "GET" && path.StartsWith("/images/", StringComparison.Ordinal))
			{
				string file = Path.Combine(_imagesFolder, Path.GetFileName(path));
				if (File.Exists(file))
				{
					body = File.ReadAllBytes(file);
					type = "image/png";
				}
			}
			else if (request.HttpMethod == "POST" && path.StartsWith(ServicePath, StringComparison.Ordinal))
			{
				NameValueCollection form;
				using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				{
					form = HttpUtility.ParseQueryString(reader.ReadToEnd());
				}
				string answer = Call(path.Substring(ServicePath.Length), form);
				if (answer != null)
				{
					body = Encoding.UTF8.GetBytes(answer);
				}
			}

			if (body == null)
			{
				response.StatusCode = 404;
				body = new byte[0];
			}
			response.ContentType = type;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			response.Close();
		}

		string Call(string method, NameValueCollection form)
		{
			lock (_scores)
			{
				switch (method)
				{
					case "FetchHighscores":
						_log.WriteLine("FetchHighscores gamePageID=" + form["gamePageID"] + " level=" + form["level"]);
						return Scores();

					case "RegisterHighscore":
						string username = form["username"] ?? string.Empty;
						int score, key;
						// The game's light key: (score * (username length * 5)) >> 3.
						bool stored = int.TryParse(form["score"], NumberStyles.Integer, CultureInfo.InvariantCulture, out score)
							&& int.TryParse(form["key"], NumberStyles.Integer, CultureInfo.InvariantCulture, out key)
							&& key == (score * (username.Length * 5)) >> 3;
						if (stored)
						{
							_scores.Add(Tuple.Create(username, DateTime.Today, score));
						}
						_log.WriteLine("RegisterHighscore username=" + username + " score=" + form["score"] + (stored ? " stored" : " refused: the key does not check"));
						return Scores();

					case "RegisterGamePlay":
						Plays++;
						_log.WriteLine("RegisterGamePlay username=" + form["username"] + " instanceID=" + form["instanceID"] + " plays=" + Plays.ToString(CultureInfo.InvariantCulture));
						return "<plays count=\"" + Plays.ToString(CultureInfo.InvariantCulture) + "\"/>";

					default:
						return null;
				}
			}
		}

		/// <summary>
		/// &lt;scores&gt;&lt;s user="…" date="yyyy-MM-dd" score="…"/&gt;…&lt;/scores&gt;, highest first.
		/// </summary>
		string Scores()
		{
			var xml = new StringBuilder("<scores>");
			foreach (Tuple<string, DateTime, int> s in _scores.OrderByDescending(s => s.Item3))
			{
				xml.Append("<s user=\"" + SecurityElement.Escape(s.Item1) + "\" date=\"" + s.Item2.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
					+ "\" score=\"" + s.Item3.ToString(CultureInfo.InvariantCulture) + "\"/>");
			}
			return xml.Append("</scores>").ToString();
		}
	}
}
