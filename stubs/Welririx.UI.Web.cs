// Stand-in for the Welririx framework, which is not available: applets, their lifecycle and windows,
// client script commands and the script manager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web
{
	public static class JSUtils
	{
		/// <summary>
		/// A quoted, escaped JavaScript string literal; null gives null.
		/// </summary>
		public static string Quote(string value)
		{
			return value == null ? "null" : "\"" + HttpUtility.JavaScriptStringEncode(value) + "\"";
		}
	}

	/// <summary>
	/// A client command: the script it stands for.
	/// </summary>
	public abstract class Command
	{
		public abstract string Script { get; }
	}

	public class CmdRenderScript : Command
	{
		private readonly string m_Script;
		public CmdRenderScript(string script) { m_Script = script; }
		public override string Script { get { return m_Script; } }
	}

	public class ScriptFileReference
	{
		public ScriptFileReference(string fileName, bool combined, string location)
		{
			FileName = fileName;
		}

		public string FileName { get; private set; }
	}

	/// <summary>
	/// Renders the page's script and stylesheet includes into its head (the client files themselves
	/// are the framework's and are not shipped).
	/// </summary>
	public class ScriptManager
	{
		public ScriptManager(System.Web.UI.Page page, StateBag viewState, HttpContext context)
		{
			Includes = new List<ScriptFileReference>();
		}

		public List<ScriptFileReference> Includes { get; private set; }

		public void PreRenderScripts(StateBag viewState, System.Web.UI.Page page, HttpContext context)
		{
			Control head = (Control)page.Header ?? page;
			foreach (ScriptFileReference include in Includes)
			{
				string html = include.FileName.EndsWith(".css", StringComparison.OrdinalIgnoreCase)
					? "<link rel=\"stylesheet\" href=\"{0}\" />\n" : "<script src=\"{0}\"></script>\n";
				head.Controls.Add(new LiteralControl(string.Format(html, HttpUtility.HtmlAttributeEncode(include.FileName))));
			}
		}
	}

	public enum PageValidationMode { ProcessValidationBeforeEvents }

	/// <summary>
	/// Names a method of an open applet that is called back.
	/// </summary>
	public class VisualDelegate
	{
		public VisualDelegate(string appletId, string moniker, string methodName)
		{
			AppletID = int.Parse(appletId);
			Moniker = moniker;
		}

		public int AppletID { get; private set; }
		public string Moniker { get; private set; }
	}

	public class VisualContext
	{
		public System.Web.UI.Page Page { get; internal set; }
		public object Data { get; internal set; }
		public IUser CurrentUser { get; internal set; }
		public string SourceID { get; internal set; }
	}

	/// <summary>
	/// An applet: its state lives in memory between calls, and Applets runs its lifecycle.
	/// </summary>
	public abstract class ChildVisualApplet
	{
		private readonly Dictionary<string, object> m_State = new Dictionary<string, object>();

		protected ChildVisualApplet()
		{
			AppletID = Applets.NextId();
			VContext = new VisualContext();
			ControlValues = new Dictionary<string, object>();
		}

		public int AppletID { get; private set; }
		internal ChildVisualApplet Opener { get; set; }
		internal EventDelegate Callback { get; set; }
		internal bool Closed { get; set; }

		// ---- state ----
		protected void SaveStateValue(string key, object value) { m_State[key] = value; }

		protected object GetStateValue(string key)
		{
			object value;
			return m_State.TryGetValue(key, out value) ? value : null;
		}

		protected T GetStateValue<T>(string key)
		{
			object value = GetStateValue(key);
			return value is T ? (T)value : default(T);
		}

		protected void ClearStateValue(string key) { m_State.Remove(key); }

		protected object GetControlValue(string controlId)
		{
			object value;
			return ControlValues.TryGetValue(controlId, out value) ? value : null;
		}

		protected internal IDictionary<string, object> ControlValues { get; internal set; }

		// ---- context ----
		protected internal Welririx.UI.Web.Controls.Page Page { get; internal set; }
		protected internal VisualContext VContext { get; private set; }
		protected IUser CurrentUser { get { return VContext.CurrentUser; } }

		protected string PagePath
		{
			get { return (HttpRuntime.AppDomainAppVirtualPath ?? "").TrimEnd('/'); }
		}

		protected virtual string PageUrl { get { return PagePath + "/" + GetType().Name + ".aspx"; } }
		protected VisualDelegate ParentDelegate { get; set; }
		protected bool IsClean { get; set; }
		protected PageValidationMode PageValidationMode { get; set; }

		protected Control FindControl(string id)
		{
			return Page == null ? null : Page.FindControl(id);
		}

		protected IComponent NewComponent(string moniker)
		{
			return ServerApplication.NewComponent(moniker, CurrentUser);
		}

		// ---- windows and navigation ----
		protected Result OpenWindow(string url, int width, int height)
		{
			return Applets.OpenWindow(this, url, "window");
		}

		protected Result OpenModalWindow(string url, int width, int height, string title)
		{
			return Applets.OpenWindow(this, url, "modal window \"" + title + "\"");
		}

		protected Result OpenMessageBox(string message)
		{
			Applets.Report("message: " + message);
			return Result.Success;
		}

		protected Result CloseView(params object[] values)
		{
			return Applets.Close(this, values);
		}

		protected Result CloseModalView(params object[] values)
		{
			return Applets.Close(this, values);
		}

		protected Result CloseModalView(string methodName, params object[] values)
		{
			Applets.End(this);
			return Opener == null ? Applets.Report(methodName, values) : Applets.Call(Opener, methodName, values);
		}

		protected Result CloseModalView(int appletId, string moniker, string methodName, params object[] values)
		{
			Applets.End(this);
			return Applets.Call(appletId, methodName, values);
		}

		protected Result CallChildApplet(string appletName, EventDelegate callback, params object[] args)
		{
			return Applets.Open(appletName, this, callback, args);
		}

		protected Result CallEventProc(int appletId, string moniker, string methodName, object data, object unused, System.Web.UI.Page page, object unused2, params object[] args)
		{
			return Applets.Call(appletId, methodName, args);
		}

		// ---- lifecycle ----
		protected internal virtual Result InitialLoad() { return Result.Success; }
		protected internal virtual void CleanUpStateSettings() { }
		protected internal virtual Result RetrieveStateSettings() { return Result.Success; }
		protected internal virtual void SaveStateSettings(bool final) { }
		public virtual Result DefaultSaveRule() { return Result.Success; }
		public virtual Result DefaultSelectRule() { return Result.Success; }
		public virtual bool ShouldExecuteToWindow() { return true; }
		protected virtual bool GetCopyFlag(bool copyFlag) { return copyFlag; }
		protected internal virtual Result ToWindowObjects(Control ctrl) { return Result.Success; }
	}

	/// <summary>
	/// The stand-in's applet host: the open applets and windows, the values posted with the
	/// current call, the lifecycle around each call, and the output log the host prints.
	/// </summary>
	public static class Applets
	{
		private static int s_LastId;
		private static readonly Dictionary<int, ChildVisualApplet> s_Open = new Dictionary<int, ChildVisualApplet>();
		private static readonly List<KeyValuePair<string, ChildVisualApplet>> s_Windows = new List<KeyValuePair<string, ChildVisualApplet>>();
		private static readonly List<string> s_Output = new List<string>();

		/// <summary>Control values posted with the next call.</summary>
		public static Dictionary<string, object> Posted = new Dictionary<string, object>();
		/// <summary>The control that fires the next call.</summary>
		public static string Source;
		/// <summary>The urls of the windows opened since the host last looked.</summary>
		public static readonly List<string> NewWindows = new List<string>();

		internal static int NextId() { return ++s_LastId; }

		public static Result Report(string line)
		{
			s_Output.Add(line);
			return Result.Success;
		}

		internal static Result Report(string title, object[] values)
		{
			return Report(title + ": " + string.Join(", ", values.Select(Format)));
		}

		public static string Format(object value)
		{
			return value is string ? "\"" + ((string)value).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"" : value == null ? "null" : value.ToString();
		}

		/// <summary>Returns the output log since the last call and empties it.</summary>
		public static string TakeOutput()
		{
			string text = string.Join("\n", s_Output);
			s_Output.Clear();
			return text;
		}

		/// <summary>The applet of that id, or else the latest open one of that class name.</summary>
		public static ChildVisualApplet Find(string idOrClassName)
		{
			int id;
			ChildVisualApplet applet;
			if (int.TryParse(idOrClassName, out id))
				return s_Open.TryGetValue(id, out applet) ? applet : null;
			return s_Open.Values.LastOrDefault(a => a.GetType().Name == idOrClassName || a.GetType().FullName == idOrClassName);
		}

		/// <summary>
		/// Creates the applet class and calls the InitView overload that fits the args, without
		/// RetrieveStateSettings; the opener (null for the host) gets the values it closes with.
		/// </summary>
		public static Result Open(string typeName, ChildVisualApplet opener, EventDelegate callback, params object[] args)
		{
			Type type = ServerApplication.Assemblies().SelectMany(a => a.GetTypes())
				.FirstOrDefault(t => (t.FullName == typeName || t.Name == typeName) && typeof(ChildVisualApplet).IsAssignableFrom(t));
			if (type == null)
				return new Result(-1, ResultSeverity.Error, "No applet class " + typeName);
			ChildVisualApplet applet = (ChildVisualApplet)Activator.CreateInstance(type);
			applet.Opener = opener;
			applet.Callback = callback;
			s_Open[applet.AppletID] = applet;
			Report(string.Format("opened applet {0} ({1})", applet.AppletID, type.FullName));
			return Run(applet, false, () => (Result)Invoke(applet, "InitView", args));
		}

		/// <summary>
		/// An event on an open applet: RetrieveStateSettings, the method, SaveStateSettings(false).
		/// </summary>
		public static Result Call(ChildVisualApplet applet, string method, params object[] args)
		{
			return Run(applet, true, () => (Result)Invoke(applet, method, args));
		}

		internal static Result Call(int appletId, string method, object[] args)
		{
			ChildVisualApplet applet;
			return !s_Open.TryGetValue(appletId, out applet) ? new Result(-1, ResultSeverity.Error, "No open applet " + appletId) : Call(applet, method, args);
		}

		internal static Result OpenWindow(ChildVisualApplet applet, string url, string kind)
		{
			s_Windows.Add(new KeyValuePair<string, ChildVisualApplet>(url, applet));
			NewWindows.Add(url);
			return Report(string.Format("applet {0} opened {1}: {2}", applet.AppletID, kind, url));
		}

		/// <summary>
		/// A window's load: the page that serves an applet's window url attaches that applet and
		/// runs RetrieveStateSettings, InitialLoad, ToWindowObjects and SaveStateSettings(false).
		/// </summary>
		public static void Attach(Welririx.UI.Web.Controls.Page page)
		{
			string url = page.Request.RawUrl;
			ChildVisualApplet applet = s_Windows.Where(w => !w.Value.Closed && string.Equals(w.Key, url, StringComparison.OrdinalIgnoreCase))
				.Select(w => w.Value).LastOrDefault();
			if (applet == null)
				return;
			applet.Page = page;
			applet.VContext.Page = page;
			Result result = Run(applet, true, () =>
			{
				Result loaded = applet.InitialLoad();
				if (loaded.IsSuccess && applet.ShouldExecuteToWindow())
					loaded = applet.ToWindowObjects(page);
				return loaded;
			});
			Report(string.Format("applet {0} loaded: {1}", applet.AppletID, result));
		}

		private static Result Run(ChildVisualApplet applet, bool retrieve, Func<Result> work)
		{
			applet.ControlValues = new Dictionary<string, object>(Posted);
			applet.VContext.SourceID = Source;
			if (retrieve)
				applet.RetrieveStateSettings();
			Result result = work();
			if (!applet.Closed)
				applet.SaveStateSettings(false);
			return result;
		}

		internal static void End(ChildVisualApplet applet)
		{
			applet.CleanUpStateSettings();
			applet.Closed = true;
			s_Open.Remove(applet.AppletID);
			Report(string.Format("applet {0} closed", applet.AppletID));
		}

		internal static Result Close(ChildVisualApplet applet, object[] values)
		{
			End(applet);
			if (applet.Opener == null)
				return Report("returned", values);
			return Run(applet.Opener, true, () => applet.Callback(values));
		}

		/// <summary>
		/// Calls the public method of that name whose parameters fit the args (a params array
		/// takes them all).
		/// </summary>
		public static object Invoke(object target, string name, object[] args)
		{
			foreach (MethodInfo method in target.GetType().GetMethods().Where(m => m.Name == name))
			{
				ParameterInfo[] parameters = method.GetParameters();
				if (parameters.Length == 1 && parameters[0].IsDefined(typeof(ParamArrayAttribute), false))
					return method.Invoke(target, new object[] { args });
				if (parameters.Length == args.Length && parameters.Select((p, i) => Fits(p.ParameterType, args[i])).All(f => f))
					return method.Invoke(target, args);
			}
			throw new MissingMethodException(target.GetType().FullName, name);
		}

		private static bool Fits(Type type, object arg)
		{
			return arg == null ? !type.IsValueType : type.IsInstanceOfType(arg);
		}
	}
}

namespace Welririx.UI.Web.Events
{
	public delegate Result EventDelegate(params object[] parameters);
}
