// Stand-in for the Welririx framework, which is not available: monikers, business components and the
// server application that finds their types and the page extensions in Welririx.config.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Xml;
using Welririx.Core.AgencyUtils;
using Welririx.Core.Data;
using Welririx.Core.Logging;

namespace Welririx.Core.Business
{
	/// <summary>
	/// A moniker is the dotted full name of a type, such as "Sample.Order".
	/// </summary>
	public class Moniker
	{
		internal Moniker(Type type)
		{
			MonikerName = type.FullName;
			Namespace = type.Namespace;
			ClassName = type.Name;
			Assembly = type.Assembly;
		}

		public static string GetCompName(string moniker) { return moniker.Substring(moniker.LastIndexOf('.') + 1); }
		public static string GetFamilyName(string moniker) { return moniker.Split('.')[0]; }
		public static string GetMonikerName(Type type) { return type.FullName; }
		public string Namespace { get; private set; }
		public string ClassName { get; private set; }
		public string MonikerName { get; private set; }
		public Assembly Assembly { get; private set; }
	}

	public interface IComponent
	{
		object GetProperty(string name);
		T GetProperty<T>(string name);
		string MonikerName { get; }
		SchemaTable GetTheSchemaTable();
	}

	public interface IComponentCollection : IComponent
	{
		IComponent NewChild();
	}

	public interface IComponentCode { }
	public interface IEmployee { }

	/// <summary>
	/// The base of business components here: properties read by reflection, the moniker of its
	/// type and the schema its type's static GetSchemaTable fills in.
	/// </summary>
	public abstract class Component : IComponent
	{
		public object GetProperty(string name)
		{
			PropertyInfo property = GetType().GetProperty(name);
			return property == null ? null : property.GetValue(this, null);
		}

		public T GetProperty<T>(string name)
		{
			object value = GetProperty(name);
			return value is T ? (T)value : default(T);
		}

		public string MonikerName { get { return Moniker.GetMonikerName(GetType()); } }

		public SchemaTable GetTheSchemaTable()
		{
			SchemaTable table = new SchemaTable();
			MethodInfo method = GetType().GetMethod("GetSchemaTable", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
			if (method == null)
				return null;
			method.Invoke(null, new object[] { table });
			return table;
		}
	}

	/// <summary>
	/// A collection component; its child components' moniker is its own less "Collection".
	/// </summary>
	public abstract class ComponentCollection : Component, IComponentCollection
	{
		public abstract IComponent NewChild();

		public string ChildListCompMoniker { get { return Moniker.GetMonikerName(NewChild().GetType()); } }
	}

	public abstract class ComponentCodeCollection : Component, IComponentCollection
	{
		public abstract IComponent NewChild();

		public string ChildListCompMoniker { get { return Moniker.GetMonikerName(NewChild().GetType()); } }
	}

	public class AgencyPageExtension
	{
		internal AgencyPageExtension(string parentMoniker, string childMoniker)
		{
			ParentMoniker = parentMoniker;
			ChildMoniker = childMoniker;
		}

		public string ParentMoniker { get; private set; }
		public string ChildMoniker { get; private set; }
	}

	public class AgencyPageExtensionColl : IEnumerable
	{
		public AgencyPageExtensionColl() { List = new ArrayList(); }
		public ArrayList List { get; private set; }
		public IEnumerator GetEnumerator() { return List.GetEnumerator(); }
	}

	public class MonikerConfig
	{
		public Result LoadMoniker(string moniker, bool flag, ref Moniker mon)
		{
			return ServerApplication.GetMoniker(moniker, flag, ref mon);
		}
	}

	/// <summary>
	/// Writes log entries to standard error.
	/// </summary>
	internal class ErrorLog : ILog
	{
		public void Error(object message) { Console.Error.WriteLine("error: " + message); }
		public void ErrorFormat(string format, params object[] args) { Error(string.Format(format, args)); }
	}

	/// <summary>
	/// Finds component types among the loaded assemblies and those in bin/, creates components,
	/// and reads the page extensions of Welririx.config.
	/// </summary>
	public static class ServerApplication
	{
		private static readonly ILog s_Log = new ErrorLog();
		private static readonly MonikerConfig s_MonkConfig = new MonikerConfig();

		public static ILog Log { get { return s_Log; } }
		public static MonikerConfig MonkConfig { get { return s_MonkConfig; } }

		/// <summary>
		/// The page extensions configured for a family, component and page.
		/// </summary>
		public static Result GetPageExtensionCollection(string familyName, string compName, string parentPageName, ref AgencyPageExtensionColl coll)
		{
			coll = new AgencyPageExtensionColl();
			XmlDocument config = AgencyConfig.OpenDocToRead();
			if (config == null)
				return new Result(44105, ResultSeverity.Error, "Welririx.config could not be read.");
			foreach (XmlElement extension in config.SelectNodes("/welririx/pageExtension"))
			{
				if (string.Equals(extension.GetAttribute("family"), familyName, StringComparison.OrdinalIgnoreCase)
					&& string.Equals(extension.GetAttribute("component"), compName, StringComparison.OrdinalIgnoreCase)
					&& string.Equals(extension.GetAttribute("page"), parentPageName, StringComparison.OrdinalIgnoreCase))
					coll.List.Add(new AgencyPageExtension(extension.GetAttribute("parent"), extension.GetAttribute("child")));
			}
			return Result.Success;
		}

		public static Result GetType(string moniker, ref Type type)
		{
			Type found = FindType(moniker);
			if (found == null)
				return new Result(44020, ResultSeverity.Error, "No type for moniker " + moniker);
			type = found;
			return Result.Success;
		}

		public static Result GetMoniker(string moniker, bool flag, ref Moniker m)
		{
			Type type = null;
			Result result = GetType(moniker, ref type);
			if (result.IsSuccess)
				m = new Moniker(type);
			return result;
		}

		public static Result LoadMonikerAssembly(Moniker m)
		{
			return m.Assembly != null ? Result.Success : new Result(44021, ResultSeverity.Error, "No assembly for moniker " + m.MonikerName);
		}

		public static IComponent NewComponent(string moniker, IUser user)
		{
			Type type = FindType(moniker);
			return type == null || type.IsAbstract || !typeof(IComponent).IsAssignableFrom(type) ? null : (IComponent)Activator.CreateInstance(type);
		}

		public static IComponent NewComponent(string moniker, object provider, IUser user)
		{
			return NewComponent(moniker, user);
		}

		public static Result NewProviderlessComponent(string moniker, ref IComponent component)
		{
			component = NewComponent(moniker, null);
			return component != null ? Result.Success : new Result(44022, ResultSeverity.Error, "No component for moniker " + moniker);
		}

		public static void LogEntry(ResultSeverity severity, string message)
		{
			Console.Error.WriteLine(severity + ": " + message);
		}

		public static void LogEntry(string source, ResultSeverity severity, int code, string message)
		{
			Console.Error.WriteLine(string.Format("{0} {1} {2}: {3}", source, severity, code, message));
		}

		private static Type FindType(string moniker)
		{
			return Assemblies().Select(a => a.GetType(moniker)).FirstOrDefault(t => t != null);
		}

		private static bool s_BinLoaded;

		/// <summary>
		/// The loaded assemblies, after loading those in bin/ (once).
		/// </summary>
		internal static Assembly[] Assemblies()
		{
			string bin = HttpRuntime.BinDirectory;
			if (!s_BinLoaded && bin != null && Directory.Exists(bin))
				foreach (string file in Directory.GetFiles(bin, "*.dll").Concat(Directory.GetFiles(bin, "*.exe")))
					Assembly.Load(AssemblyName.GetAssemblyName(file));
			s_BinLoaded = true;
			return AppDomain.CurrentDomain.GetAssemblies();
		}
	}
}
