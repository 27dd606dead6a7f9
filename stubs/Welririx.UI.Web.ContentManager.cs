// Stand-in for the Welririx framework, which is not available: the content manager's page files and
// the pages configured for each applet in Welririx.config.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Xml;
using Welririx.Core;
using Welririx.Core.AgencyUtils;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web.ContentManager
{
	/// <summary>
	/// Loads a page file's markup, shows it in the editor box, merges posted control properties
	/// into it and saves it (to its working copy, "file.tmp", with temporary files).
	/// </summary>
	public class PageManager
	{
		private readonly bool m_UseTempFiles;
		private string m_Path;
		private string m_Markup;
		private GroupBox m_EditorBox;

		public PageManager(System.Web.UI.Page page, bool useTempFiles)
		{
			m_UseTempFiles = useTempFiles;
		}

		public Result LoadAS_X(GroupBox editorBox, NavBarHolder navHolder, string physicalPath)
		{
			string file = m_UseTempFiles && File.Exists(physicalPath + ".tmp") ? physicalPath + ".tmp" : physicalPath;
			if (!File.Exists(file))
				return new Result(44101, ResultSeverity.Error, "The page file " + physicalPath + " does not exist.");
			m_Path = physicalPath;
			m_Markup = File.ReadAllText(file);
			m_EditorBox = editorBox;
			if (editorBox != null)
				editorBox.Controls.Add(new LiteralControl("<pre>" + HttpUtility.HtmlEncode(m_Markup) + "</pre>\n"));
			return Result.Success;
		}

		public Result LoadAS_X(GroupBox editorBox, NavBarHolder navHolder, string physicalPath, BusObjPageItem pageItem, string rootPath)
		{
			return LoadAS_X(editorBox, navHolder, physicalPath);
		}

		/// <summary>
		/// Each element of the posted XML with an id sets its other attributes on the server
		/// control of that id in the markup.
		/// </summary>
		public Result MergeChanges(string propertiesTags)
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(propertiesTags ?? "");
			}
			catch (XmlException e)
			{
				return new Result(44102, ResultSeverity.Error, "The page properties are not valid XML: " + e.Message);
			}
			string markup = m_Markup;
			foreach (XmlElement element in doc.SelectNodes("//*[@id]"))
			{
				string id = element.GetAttribute("id");
				Regex tag = new Regex("<[\\w:.]+(?=[^<>]*\\brunat\\s*=\\s*\"server\")[^<>]*?\\bid\\s*=\\s*\"" + Regex.Escape(id) + "\"[^<>]*?(?=\\s*/?>)", RegexOptions.IgnoreCase);
				Match match = tag.Match(markup);
				if (!match.Success)
					return new Result(44103, ResultSeverity.Error, "The page has no server control " + id + ".");
				string text = match.Value;
				foreach (XmlAttribute attribute in element.Attributes)
				{
					if (attribute.Name == "id")
						continue;
					string value = HttpUtility.HtmlAttributeEncode(attribute.Value);
					Regex existing = new Regex("\\s" + Regex.Escape(attribute.Name) + "\\s*=\\s*\"[^\"]*\"", RegexOptions.IgnoreCase);
					text = existing.IsMatch(text)
						? existing.Replace(text, " " + attribute.Name + "=\"" + value.Replace("$", "$$") + "\"", 1)
						: text + " " + attribute.Name + "=\"" + value + "\"";
				}
				markup = markup.Substring(0, match.Index) + text + markup.Substring(match.Index + match.Length);
			}
			m_Markup = markup;
			return Result.Success;
		}

		public Result Save()
		{
			if (m_Path == null)
				return new Result(44104, ResultSeverity.Error, "No page file is loaded.");
			File.WriteAllText(m_UseTempFiles ? m_Path + ".tmp" : m_Path, m_Markup);
			return Result.Success;
		}

		/// <summary>
		/// Shows a line in the editor box for each page extension of the applet's page.
		/// </summary>
		public Result AddPageExtensionsToForm(string moniker, string pageName)
		{
			AgencyPageExtensionColl coll = null;
			Result result = ServerApplication.GetPageExtensionCollection(Moniker.GetFamilyName(moniker), Moniker.GetCompName(moniker), pageName, ref coll);
			if (result.IsSuccess && m_EditorBox != null)
				foreach (AgencyPageExtension extension in coll)
					m_EditorBox.Controls.Add(new LiteralControl(string.Format("<div class=\"pageExtension\">Page extension {0} (parent {1})</div>\n",
						HttpUtility.HtmlEncode(extension.ChildMoniker), HttpUtility.HtmlEncode(extension.ParentMoniker))));
			return result;
		}
	}

	/// <summary>
	/// Reads the pages configured for an applet moniker in Welririx.config.
	/// </summary>
	public static class PageFinder
	{
		public static Result ReturnPagesForMoniker(System.Web.UI.Page page, string moniker, out string defaultRootPath, out BusObjPageCollection pages)
		{
			defaultRootPath = null;
			pages = new BusObjPageCollection();
			XmlDocument config = AgencyConfig.OpenDocToRead();
			if (config == null)
				return new Result(44105, ResultSeverity.Error, "Welririx.config could not be read.");
			foreach (XmlElement applet in config.SelectNodes("/welririx/applet"))
			{
				if (!string.Equals(applet.GetAttribute("moniker"), moniker, StringComparison.OrdinalIgnoreCase))
					continue;
				defaultRootPath = applet.GetAttribute("rootPath");
				foreach (XmlElement element in applet.SelectNodes("page"))
					pages.Add(new BusObjPageItem(element));
			}
			return Result.Success;
		}

		public static Result ReturnPagesForMoniker(System.Web.UI.Page page, string moniker, out BusObjPageCollection pages)
		{
			string defaultRootPath;
			return ReturnPagesForMoniker(page, moniker, out defaultRootPath, out pages);
		}
	}

	public class BusObjPageCollection : ArrayList { }

	/// <summary>
	/// A configured page: its name, root path, business objects (id to component moniker) and its
	/// user and tab container sub-documents.
	/// </summary>
	public class BusObjPageItem
	{
		internal BusObjPageItem(XmlElement page)
		{
			PageName = page.GetAttribute("name");
			PageTitle = page.GetAttribute("title");
			RootPath = page.GetAttribute("rootPath");
			BusinessObjects = page.SelectNodes("businessObject").Cast<XmlElement>().ToDictionary(b => b.GetAttribute("id"), b => b.GetAttribute("moniker"));
			UserContainerItems = new ArrayList(page.SelectNodes("userContainer").Cast<XmlElement>().Select(c => new UserContainerPageItem(c)).ToList());
			TabContainers = new ArrayList(page.SelectNodes("tabContainer").Cast<XmlElement>().Select(c => new TabContainerPageItem(c)).ToList());
		}

		public string PageName { get; private set; }
		public string PageTitle { get; set; }
		public string RootPath { get; private set; }
		public ArrayList UserContainerItems { get; private set; }
		public ArrayList TabContainers { get; private set; }
		public Dictionary<string, string> BusinessObjects { get; private set; }
	}

	public class UserContainerPageItem
	{
		internal UserContainerPageItem(XmlElement container)
		{
			UccName = container.GetAttribute("name");
			UserControlName = container.GetAttribute("control");
			UserControlPath = container.GetAttribute("path");
		}

		public string UserControlName { get; private set; }
		public string UccName { get; private set; }
		public string UserControlPath { get; private set; }
	}

	public class TabContainerPageItem
	{
		internal TabContainerPageItem(XmlElement container)
		{
			TabPaneName = container.GetAttribute("pane");
			UserControlName = container.GetAttribute("control");
			UserControlPath = container.GetAttribute("path");
		}

		public string UserControlName { get; private set; }
		public string TabPaneName { get; private set; }
		public string UserControlPath { get; private set; }
	}
}
