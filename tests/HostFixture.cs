using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EditorHost;
using Xunit;

namespace Welririx.Content.Editor.Tests
{
	/// <summary>
	/// One example host for the tests that run the applets as the stand-in joins them, on a copy
	/// of the example's web folder.
	/// </summary>
	public class HostFixture : IDisposable
	{
		public readonly string WebFolder = Path.Combine(Path.GetTempPath(), "editor-tests-" + Guid.NewGuid().ToString("N"));
		private readonly Host m_Host;

		public HostFixture()
		{
			string output = AppDomain.CurrentDomain.BaseDirectory;
			foreach (string file in Directory.GetFiles(Path.Combine(output, "web"), "*", SearchOption.AllDirectories))
			{
				string target = WebFolder + file.Substring(Path.Combine(output, "web").Length);
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				System.IO.File.Copy(file, target);
			}
			Directory.CreateDirectory(Path.Combine(WebFolder, "bin"));
			foreach (string assembly in new[] { "EditorHost.exe", "Welririx.dll", "Welririx.Content.Editor.dll", "Welririx.Content.Editor.Tests.dll", "xunit.core.dll", "xunit.abstractions.dll", "xunit.assert.dll" })
				System.IO.File.Copy(Path.Combine(output, assembly), Path.Combine(WebFolder, "bin", assembly));
			m_Host = Host.Start(WebFolder);
		}

		/// <summary>Runs host command lines; returns what the last one printed.</summary>
		public string Run(params string[] lines)
		{
			string output = "";
			foreach (string line in lines)
				output = m_Host.Execute(line);
			return output;
		}

		/// <summary>Opens an applet and returns its id.</summary>
		public int Open(string line, out string output)
		{
			output = Run(line);
			return int.Parse(Regex.Match(output, @"opened applet (\d+)").Groups[1].Value);
		}

		/// <summary>The id of the tree node whose bind this is, as the output shows it.</summary>
		public static string Node(string output, string bind)
		{
			Match node = Regex.Match(output, "(?<=\")[^\"<>]*-_-" + Regex.Escape(bind) + "(?=\")");
			Assert.True(node.Success, "no node " + bind);
			return node.Value;
		}

		public string File(string path)
		{
			return System.IO.File.ReadAllText(Path.Combine(WebFolder, path));
		}

		public void Dispose()
		{
			try { Directory.Delete(WebFolder, true); } catch (IOException) { }
		}
	}

	[CollectionDefinition("host")]
	public class HostCollection : ICollectionFixture<HostFixture> { }
}
