// Stand-in for the Welririx framework, which is not available: the page base class and the web
// controls the views declare, rendering plainly, and the tree's commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.UI.Web;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// A page that keeps client commands and renders their scripts in a script block; its load
	/// attaches the applet whose window it serves.
	/// </summary>
	public class Page : System.Web.UI.Page
	{
		private readonly List<Command> m_Commands = new List<Command>();

		public Result AddCommand(Command command)
		{
			m_Commands.Add(command);
			return Applets.Report("script: " + command.Script);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Applets.Attach(this);
		}

		protected override void OnPreRenderComplete(EventArgs e)
		{
			base.OnPreRenderComplete(e);
			string script = string.Join("\n", m_Commands.Select(c => c.Script));
			((Control)Form ?? this).Controls.Add(new LiteralControl("<script type=\"text/javascript\">\n" + script + "\n</script>\n"));
		}
	}

	/// <summary>
	/// A titled box: a fieldset with its title as legend.
	/// </summary>
	[ParseChildren(false), PersistChildren(true)]
	public class GroupBox : WebControl
	{
		public GroupBox() : base("fieldset") { }

		public string GroupBoxTitle { get; set; }

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.Write("<legend>" + HttpUtility.HtmlEncode(GroupBoxTitle) + "</legend>");
			base.RenderContents(writer);
		}
	}

	[ParseChildren(false), PersistChildren(true)]
	public class TextTemplate : WebControl { }

	public class Splitter : WebControl { }

	public class DropDownBox : WebControl
	{
		public DropDownBox() : base("select") { }
	}

	public class EditBox : WebControl
	{
		public EditBox() : base("input") { }
	}

	public class NavBarHolder : WebControl { }

	/// <summary>
	/// A button with its text, its client rule and a context menu of the commands declared in it.
	/// </summary>
	[ParseChildren(false)]
	public class Button : WebControl
	{
		public Button() : base("button") { ContextMenu = new List<MenuCommand>(); }

		public string ButtonText { get; set; }
		public string JavaScriptRule { get; set; }
		public List<MenuCommand> ContextMenu { get; private set; }

		protected override void AddParsedSubObject(object obj)
		{
			if (obj is MenuCommand)
				ContextMenu.Add((MenuCommand)obj);
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			if (!string.IsNullOrEmpty(JavaScriptRule))
				writer.AddAttribute(HtmlTextWriterAttribute.Onclick, JavaScriptRule);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.Write(HttpUtility.HtmlEncode(ButtonText));
			foreach (MenuCommand command in ContextMenu)
				command.RenderControl(writer);
		}
	}

	/// <summary>
	/// One command of a button's context menu.
	/// </summary>
	public class MenuCommand : Control
	{
		public string Text { get; set; }

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<menu id=\"" + HttpUtility.HtmlAttributeEncode(ID) + "\">" + HttpUtility.HtmlEncode(Text) + "</menu>");
		}
	}

	[ParseChildren(false), PersistChildren(true)]
	public class NavigationBar : WebControl
	{
		public ArrayList Items
		{
			get { return new ArrayList(Controls.OfType<Button>().ToList()); }
		}
	}

	/// <summary>
	/// A tree rendered as nested lists of its nodes' texts and ids.
	/// </summary>
	public class Tree : WebControl
	{
		public Tree() : base("div") { RootNode = new TreeNodeWeb("Root", ""); }

		public bool HasCheckboxes { get; set; }
		public TreeNodeWeb RootNode { get; private set; }

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.Write("<ul>" + RootNode.ToHtml() + "</ul>");
		}
	}

	public class TreeNodeWeb
	{
		public TreeNodeWeb(string nodeId, string text)
		{
			NodeId = nodeId;
			DisplayText = text;
			Children = new List<TreeNodeWeb>();
		}

		public string NodeId { get; private set; }
		public string DisplayText { get; set; }
		public string ToolTip { get; set; }
		public string IconUrl { get; set; }
		public bool IsSortedByText { get; set; }
		public bool IsInitiallyExpanded { get; set; }
		public bool HasCheckBox { get; set; }
		public bool MightHaveChildren { get; set; }
		public List<TreeNodeWeb> Children { get; private set; }

		internal string ToHtml()
		{
			IEnumerable<TreeNodeWeb> children = IsSortedByText ? Children.OrderBy(c => c.DisplayText) : (IEnumerable<TreeNodeWeb>)Children;
			string nested = Children.Count == 0 ? "" : "<ul>" + string.Concat(children.Select(c => c.ToHtml())) + "</ul>";
			return string.Format("<li id=\"{0}\" title=\"{1}\">{2}{3}</li>", HttpUtility.HtmlAttributeEncode(NodeId),
				HttpUtility.HtmlAttributeEncode(ToolTip), HttpUtility.HtmlEncode(DisplayText), nested);
		}
	}

	/// <summary>
	/// The tree's posted state: the node acted on, and the selected and checked nodes.
	/// </summary>
	public class TreeSelectionState
	{
		public TreeSelectionState()
		{
			SelectedNodeIds = new List<string>();
			CheckedNodeIds = new List<string>();
		}

		public string ActionNodeId { get; set; }
		public List<string> SelectedNodeIds { get; private set; }
		public List<string> CheckedNodeIds { get; private set; }
	}

	public class CmdAddTreeNode : Command
	{
		private readonly string m_Script;

		public CmdAddTreeNode(string treeId, string parentNodeId, TreeNodeWeb node) : this(treeId, parentNodeId, node, false) { }

		public CmdAddTreeNode(string treeId, string parentNodeId, TreeNodeWeb node, bool focus)
		{
			m_Script = string.Format("addTreeNode({0}, {1}, {2}, {3});", JSUtils.Quote(treeId), JSUtils.Quote(parentNodeId),
				JSUtils.Quote(node.NodeId), JSUtils.Quote(node.DisplayText));
		}

		public override string Script { get { return m_Script; } }
	}

	public class CmdTreeSetFocusNode : Command
	{
		private readonly string m_Script;

		public CmdTreeSetFocusNode(string treeId, string nodeId)
		{
			m_Script = string.Format("treeSetFocusNode({0}, {1});", JSUtils.Quote(treeId), JSUtils.Quote(nodeId));
		}

		public override string Script { get { return m_Script; } }
	}
}
