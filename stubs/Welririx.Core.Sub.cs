// Stand-in for the Welririx framework, which is not available: Welririx.config and its agency
// extension classes, client visibility, member descriptions, logging and component schemas.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Xml;

namespace Welririx.Core.AgencyUtils
{
	/// <summary>
	/// Welririx.config, at the web folder's root, and its agency extension classes.
	/// </summary>
	public static class AgencyConfig
	{
		public static XmlDocument OpenDocToRead()
		{
			string file = Path.Combine(HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory, "Welririx.config");
			if (!File.Exists(file))
				return null;
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			return doc;
		}

		public static XmlNode GetExtClassNode(XmlDocument configDoc, string agencyNamespace, string agencyClassName)
		{
			return configDoc == null ? null : configDoc.SelectNodes("/welririx/agency/extClass").Cast<XmlElement>().FirstOrDefault(e =>
				e.GetAttribute("namespace") == agencyNamespace && e.GetAttribute("className") == agencyClassName);
		}

		/// <summary>
		/// The folder of the agency extension classes' source files.
		/// </summary>
		public static string RelativeSourceFilePath
		{
			get
			{
				XmlDocument config = OpenDocToRead();
				XmlElement agency = config == null ? null : config.SelectSingleNode("/welririx/agency") as XmlElement;
				return agency == null ? "" : agency.GetAttribute("sourcePath");
			}
		}
	}
}

namespace Welririx.Core.Attributes
{
	[AttributeUsage(AttributeTargets.All)]
	public class ClientVisibility : Attribute
	{
		[Flags]
		public enum VisibilityLevel { Invisible = 1 }

		private readonly VisibilityLevel m_Level;

		public ClientVisibility(VisibilityLevel level) { m_Level = level; }

		public bool IsOptionSet(VisibilityLevel level) { return (m_Level & level) == level; }
	}
}

namespace Welririx.Core.CXD
{
	/// <summary>
	/// Reads a type's or member's [Description] text.
	/// </summary>
	public class WelririxCXDReader : IDisposable
	{
		public string GetDescForMember(Type type, string memberName)
		{
			MemberInfo member = string.IsNullOrEmpty(memberName) ? type : type.GetMember(memberName).FirstOrDefault();
			DescriptionAttribute description = member == null ? null
				: member.GetCustomAttributes(typeof(DescriptionAttribute), true).OfType<DescriptionAttribute>().FirstOrDefault();
			return description == null ? "" : description.Description;
		}

		public void Dispose() { }
	}
}

namespace Welririx.Core.Logging
{
	public interface ILog
	{
		void Error(object message);
		void ErrorFormat(string format, params object[] args);
	}
}

namespace Welririx.Core.Data
{
	/// <summary>
	/// A component's table: its columns, primary key column names, product family, name and
	/// common id.
	/// </summary>
	public class SchemaTable
	{
		public SchemaTable()
		{
			Columns = new SchemaColumnCollection();
			PrimaryKeyColl = new ArrayList();
		}

		public SchemaColumnCollection Columns { get; private set; }
		public ArrayList PrimaryKeyColl { get; private set; }
		public string ProductFamily { get; set; }
		public string Name { get; set; }
		public string CommonID { get; set; }
	}

	public class SchemaColumnCollection
	{
		private readonly List<SchemaColumn> m_Columns = new List<SchemaColumn>();

		public void Add(SchemaColumn column) { m_Columns.Add(column); }
		public int Count { get { return m_Columns.Count; } }
		public SchemaColumn this[int index] { get { return m_Columns[index]; } }
		public bool ContainsCommonId(string commonId) { return GetByCommonId(commonId) != null; }
		public SchemaColumn GetByCommonId(string commonId) { return m_Columns.FirstOrDefault(c => c.CommonID == commonId); }
		public SchemaColumn GetByName(string name) { return m_Columns.FirstOrDefault(c => c.Name == name); }
	}

	/// <summary>
	/// A column: its name, the property it stands for (common id), its data type and the
	/// "family.table" its foreign key points to.
	/// </summary>
	public class SchemaColumn
	{
		public SchemaColumn(string name, string commonId, string dataType, string fKey)
		{
			Name = name;
			CommonID = commonId;
			DataType = dataType;
			FKey = fKey;
		}

		public string Name { get; private set; }
		public string FKey { get; private set; }
		public string CommonID { get; private set; }
		public string DataType { get; private set; }
	}

	public class RelationPool : Hashtable { }

	public class CRelation
	{
		public CRelation(string toProdFamAndTable) { ToProdFamAndTable = toProdFamAndTable; }
		public string ToProdFamAndTable { get; private set; }
	}
}
