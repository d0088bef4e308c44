// Stand-in for the browser page with its Silverlight plug-in:
// `dotnet run --project stubs/Host -- http://localhost:PORT/ClientBin/SuperShootEmUp.xap [un=NAME]`
// reads commands from standard input until its end, then the application exits.
using System;
using System.IO;
using System.Linq;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("usage: dotnet run --project stubs/Host -- http://localhost:PORT/ClientBin/SuperShootEmUp.xap [un=NAME]");
				return 2;
			}
			// The host's folder stands for the .xap's content, so levels/N.xml is found there.
			Directory.SetCurrentDirectory(AppContext.BaseDirectory);
			try
			{
				var page = new Page(args[0], args.Skip(1), Console.Out);
				string command;
				while ((command = Console.ReadLine()) != null)
				{
					page.Execute(command);
				}
				page.Exit();
				return 0;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				return 1;
			}
		}
	}
}
