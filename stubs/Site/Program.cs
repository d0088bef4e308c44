// Stand-in for the game's web site: `dotnet run --project stubs/Site -- PORT`.
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Site
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port;
			if (args.Length != 1 || !int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out port))
			{
				Console.Error.WriteLine("usage: dotnet run --project stubs/Site -- PORT");
				return 2;
			}
			var site = new Site(port, Path.Combine(AppContext.BaseDirectory, "images"), Console.Out);
			site.Start();
			Console.WriteLine("Site on http://localhost:" + args[0] + "/");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
