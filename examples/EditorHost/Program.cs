using System;
using System.IO;

namespace EditorHost
{
	/// <summary>
	/// Hosts ASP.NET in-process on the web folder beside this program and runs the commands read
	/// from standard input, one a line (see README).
	/// </summary>
	public static class Program
	{
		public static int Main()
		{
			Host host = Host.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web"));
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
					continue;
				Console.WriteLine("> " + line);
				Console.WriteLine(host.Execute(line));
			}
			return 0;
		}
	}
}
