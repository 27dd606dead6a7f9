/*
 * Sets up the page editor from its query string. The constructor registers the combined
 * content-manager script and stylesheet. Page_Load, attached in OnInit, turns the query parameters
 * into script commands that set client globals. OnPreRender has the script manager emit its
 * includes before the base pre-render step runs.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Content.Editor
{
	public class PageEditor : Welririx.UI.Web.Controls.Page
	{
		protected GroupBox PropertiesPane;
		protected Button bUp;
		protected Button bRight;
		protected Button bLeft;
		protected Button bDown;
		protected DropDownBox ddbProperty;
		protected DropDownBox ddbControl;
		protected EditBox EditBox1;
		protected Splitter Splitter1;
		protected NavigationBar NavigationBar1;
		protected Button button1;
		protected Button button2;
		protected Button button3;
		protected GroupBox EditorPane;
		protected NavigationBar PageEditorNavBar;
		protected GroupBox EditorPaneOuter;
		protected NavBarHolder NavBarProxy;
		protected Button button4;
		/// <summary>
		/// These internal accessors expose the editor pane, the control list and the navigation-bar
		/// holder to code elsewhere in the assembly.
		/// </summary>
		internal GroupBox Editor 
		{
			get { return EditorPane; }
		}

		internal DropDownBox ControlList 
		{
			get{ return ddbControl; }
		}

		private ScriptManager m_ScriptManager;

		internal NavBarHolder NavBarHolder
		{
			get { return NavBarProxy; }
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The empty defaults mean _pageName is still written, as an empty string, when no page
			// parameter is given.
			string moniker="", compMoniker="", page="";

			// extComp takes precedence over moniker. When both are present, only _bindComponent
			// and _isCompMon are set.
			if( Request.QueryString.Get("extComp") != null )
			{
				compMoniker = Request.QueryString.Get("extComp" );
				AddCommand( new CmdRenderScript("_bindComponent='" + HttpUtility.JavaScriptStringEncode(compMoniker) + "';" ));
				AddCommand( new CmdRenderScript("_isCompMon=true;" ));
			}
			else if( Request.QueryString.Get("moniker") != null )
			{
				moniker = Request.QueryString.Get("moniker" );
				AddCommand( new CmdRenderScript("_pageAppletMoniker='" + HttpUtility.JavaScriptStringEncode(moniker) + "';" ));
			}
			if( Request.QueryString.Get("page") != null )
			{		
				page = Request.QueryString.Get("page");
			}
			AddCommand( new CmdRenderScript("_pageName='" + HttpUtility.JavaScriptStringEncode(page) + "';" ));

			// Without a parentPage parameter the parent defaults to the page itself, so page=Home
			// alone gives _parentPageName='Home'.
			string parentPage = null;
			if (Request.QueryString.Get("parentPage") != null)
			{
				parentPage = Request.QueryString.Get("parentPage");
			}
			else
			{
				parentPage = page;
			}

			AddCommand(new CmdRenderScript("_parentPageName='" + HttpUtility.JavaScriptStringEncode(parentPage) + "';"));

			// Only the presence of the lite parameter matters, not its value.
			if( Request.QueryString.Get("lite") != null )
			{
				AddCommand( new CmdRenderScript("_liteMode = true;") );
			}

			// When a title parameter is present, it replaces the page title.
			if( Request.QueryString.Get("title") != null )
				Title = Request.QueryString.Get("title");
		}

		public PageEditor()
		{
			// The script manager is built in the constructor, so its includes are registered
			// before OnPreRender asks it to render them.
			m_ScriptManager = new ScriptManager(this, ViewState, Context);
			m_ScriptManager.Includes.Add(new ScriptFileReference( "contentManagerCombined.js", true, "h" ));
			m_ScriptManager.Includes.Add(new ScriptFileReference( "contentManagerCombined.css", true, "h" ));
		}

		protected override void OnPreRender(EventArgs e)
		{
			m_ScriptManager.PreRenderScripts(ViewState, Page, Context);
			base.OnPreRender (e);
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent wires Page_Load during Init, ahead of the Load event it handles.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
