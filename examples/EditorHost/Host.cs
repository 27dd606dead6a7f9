/*
 * Drives web applets from text commands inside ASP.NET's application domain. Start creates the
 * Host there, and Program calls Execute across the domain boundary once for each input line. The
 * set, select, expand, check and source commands stage values in Applets.Posted and
 * Applets.Source. The next call consumes those values, runs the applet method, then clears them
 * whether or not the method succeeded. After a call, pending output is taken and each window
 * opened meanwhile is loaded through Get, which runs an in-process page request and waits for it
 * to end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace EditorHost
{
	/// <summary>
	/// Runs in ASP.NET's application domain: does the host's part for the applets (it opens
	/// them, posts the values set for a call, loads the windows they open) and serves pages.
	/// </summary>
	public class Host : MarshalByRefObject
	{
		/// <summary>
		/// The returned object lives in the new application domain, which has virtual path "/" over
		/// webFolder; the caller holds a remoting proxy to it.
		/// </summary>
		public static Host Start(string webFolder)
		{
			return (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", webFolder);
		}

		/// <summary>
		/// A null lease means an infinite lifetime, so the proxy Program holds does not expire
		/// between commands.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Runs one command line and returns what it printed.
		/// </summary>
		public string Execute(string line)
		{
			// The line splits into at most three parts: command, target and rest. For example,
			// "call Ed Save 1 2" gives ["call","Ed","Save 1 2"]. A missing part throws when
			// indexed, and the catch below reports it.
			string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			string rest = words.Length > 2 ? words[2] : "";
			try
			{
				switch (words[0])
				{
					case "call":
						// A rest of "Save 1 2" gives method "Save" and argument text "1 2".
						return Call(words[1], words.Length > 2 ? words[2].Split(new[] { ' ' }, 2)[0] : "", rest.Contains(" ") ? rest.Substring(rest.IndexOf(' ') + 1) : "");
					case "set":
						Applets.Posted[words[1]] = Unquote(rest);
						return "";
					case "select":
					case "expand":
					case "check":
						// If the name holds a value of another type, it reads as null and is
						// replaced. Selected and checked ids accumulate until the next call clears
						// Posted, while expand only sets the action node.
						TreeSelectionState tss = Applets.Posted.ContainsKey(words[1]) ? Applets.Posted[words[1]] as TreeSelectionState : null;
						Applets.Posted[words[1]] = tss = tss ?? new TreeSelectionState();
						string nodeId = Unquote(rest);
						tss.ActionNodeId = nodeId;
						if (words[0] == "select")
							tss.SelectedNodeIds.Add(nodeId);
						else if (words[0] == "check")
							tss.CheckedNodeIds.Add(nodeId);
						return "";
					case "source":
						Applets.Source = words.Length > 1 ? words[1] : null;
						return "";
					case "get":
						return Get(words[1]);
				}
				return "unknown command: " + words[0];
			}
			catch (Exception e)
			{
				// Applet methods invoked by reflection surface as TargetInvocationException;
				// unwrapping it reports the applet's own exception.
				while (e is TargetInvocationException)
					e = e.InnerException;
				return "exception: " + e + "\n" + Applets.TakeOutput();
			}
		}

		private string Call(string applet, string method, string argText)
		{
			object[] args = ParseArgs(argText);
			StringBuilder output = new StringBuilder();
			try
			{
				Result result;
				if (method == "InitView")
				{
					result = Applets.Open(applet, null, null, args);
				}
				else
				{
					ChildVisualApplet target = Applets.Find(applet);
					result = target == null ? new Result(-1, ResultSeverity.Error, "No open applet " + applet) : Applets.Call(target, method, args);
				}
				output.AppendLine("result: " + result);
			}
			finally
			{
				// This runs even when the call throws, so staged values never reach a later call.
				Applets.Posted.Clear();
				Applets.Source = null;
			}
			output.Append(Applets.TakeOutput());
			// The list is copied and cleared before loading, so any window added while these load
			// stays for the next call.
			string[] windows = Applets.NewWindows.ToArray();
			Applets.NewWindows.Clear();
			foreach (string url in windows)
				output.Append("\nwindow " + url + ":\n" + Get(url));
			return output.ToString();
		}

		/// <summary>
		/// Serves a page of the web folder, as a browser would load it, with what its load logged.
		/// </summary>
		public string Get(string url)
		{
			string path = url.TrimStart('/');
			string query = "";
			if (path.Contains("?"))
			{
				query = path.Substring(path.IndexOf('?') + 1);
				path = path.Substring(0, path.IndexOf('?'));
			}
			StringWriter writer = new StringWriter();
			WorkerRequest request = new WorkerRequest(path, query, writer);
			HttpRuntime.ProcessRequest(request);
			// The wait's result is ignored: after two minutes, whatever the page has written so
			// far is returned.
			request.Done.WaitOne(TimeSpan.FromMinutes(2));
			string log = Applets.TakeOutput();
			return writer + (log.Length > 0 ? "\n" + log : "");
		}

		private static object[] ParseArgs(string text)
		{
			List<object> args = new List<object>();
			// Each argument is quoted text with backslash escapes or a run of non-space
			// characters. For example, "\"a b\" null true -7 x" gives ["a b", null, true, -7,
			// "x"]. Numbers outside int range and "True" stay strings.
			foreach (Match m in Regex.Matches(text, "\"((?:[^\"\\\\]|\\\\.)*)\"|(\\S+)"))
			{
				string word = m.Groups[2].Value;
				int number;
				if (m.Groups[1].Success)
					args.Add(Regex.Unescape(m.Groups[1].Value));
				else if (word == "null")
					args.Add(null);
				else if (word == "true" || word == "false")
					args.Add(word == "true");
				else if (int.TryParse(word, out number))
					args.Add(number);
				else
					args.Add(word);
			}
			return args.ToArray();
		}

		private static string Unquote(string text)
		{
			return text.Length > 1 && text.StartsWith("\"") && text.EndsWith("\"") ? Regex.Unescape(text.Substring(1, text.Length - 2)) : text;
		}

		private class WorkerRequest : SimpleWorkerRequest
		{
			public readonly ManualResetEvent Done = new ManualResetEvent(false);

			public WorkerRequest(string page, string query, TextWriter output) : base(page, query, output) { }

			public override void EndOfRequest()
			{
				base.EndOfRequest();
				Done.Set();
			}
		}
	}
}
