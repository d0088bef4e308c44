// Stand-in for the Liquid control library's Comms: posts its form fields to its address and
// raises ResponseComplete with the response text through the dispatcher.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;

namespace Liquid.Components
{
	public delegate void HttpResponseCompleteEventHandler(HttpResponseCompleteEventArgs e);

	public class HttpResponseCompleteEventArgs : EventArgs
	{
		public HttpResponseCompleteEventArgs(string response) { Response = response; }
		public string Response { get; private set; }
	}

	public class Comms
	{
		static readonly HttpClient Client = new HttpClient();
		readonly Uri _uri;
		readonly string _method;
		readonly KeyValuePair<string, string>[] _fields;

		public event HttpResponseCompleteEventHandler ResponseComplete;

		/// <summary>
		/// The callers pass false for the third argument; this stand-in makes no use of it.
		/// </summary>
		public Comms(Uri uri, string method, bool unused, params KeyValuePair<string, string>[] fields)
		{
			_uri = uri;
			_method = method;
			_fields = fields;
		}

		/// <summary>
		/// A request that gets no answer raises nothing; the page's console says why.
		/// </summary>
		public void Execute(object userState)
		{
			string response;
			try
			{
				var request = new HttpRequestMessage(new HttpMethod(_method), _uri) { Content = new FormUrlEncodedContent(_fields) };
				response = Client.Send(request).Content.ReadAsStringAsync().GetAwaiter().GetResult();
			}
			catch (HttpRequestException e)
			{
				Console.Error.WriteLine("Comms: " + _method + " " + _uri + " failed: " + e.Message);
				return;
			}
			Deployment.Current.Dispatcher.BeginInvoke(() =>
			{
				if (ResponseComplete != null) ResponseComplete(new HttpResponseCompleteEventArgs(response));
			});
		}
	}
}
