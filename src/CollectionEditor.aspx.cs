/*
 * Registers the page's combined script and style includes in the constructor and wires Page_Load
 * during OnInit. On load it sets the browser window title from the optional "title" query value.
 * Before the base pre-render runs, it hands the includes to the script manager.
 */
using System;
using System.ComponentModel;
using System.Resources;

using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Core;
using Welririx.UI.Web.Resources;

namespace Welririx.Content.Editor
{
	public class CollectionEditor : Page
	{
		//***************************************************

		protected NavigationBar NavigationBar1;

		protected GroupBox EditorPane;

		protected GroupBox PropertiesPane;

		protected Splitter Splitter1;

		protected GroupBox EditorPaneOuter;

		protected Button btnMoveUp;

		protected Button btnMoveDown;

		//***************************************************

		// declare our script manager
		protected ScriptManager m_ScriptManager;

		//***************************************************


		private void Page_Load(object sender, System.EventArgs e)
		{
			string windowTitle = "Content Manager";

			// Without a "title" query value the default title stays.
			if (Request.QueryString.Get("title") != null)
				windowTitle = Request.QueryString.Get("title");

			// The title goes through JSUtils.Quote before being placed in the client-side
			// document.title assignment.
			AddCommand(new CmdRenderScript("document.title=" + JSUtils.Quote(windowTitle)
				+";"));
		}

		//*****************************************
		// Setup our script references

		public CollectionEditor()
		{
			// The manager is built in the constructor, so both includes are registered before any
			// page event runs.
			m_ScriptManager = new ScriptManager(this,ViewState,Context);
			m_ScriptManager.Includes.Add(new ScriptFileReference("contentManagerCombined.js",true,"h"));
			m_ScriptManager.Includes.Add(new ScriptFileReference("contentManagerCombined.css",true,"h"));
		}

		protected override void OnPreRender(EventArgs e)
		{
			// Includes are handed over before the base pre-render, while output can still be
			// changed.
			m_ScriptManager.PreRenderScripts(ViewState,Page,Context);
			base.OnPreRender(e);
		}
		//******************************************

		protected override void OnInit(System.EventArgs e)
		{
			// Page_Load is attached before base.OnInit, so the handler is in place when Load
			// fires.
			InitializeComponent();

			base.OnInit(e);
		}

        #region Web Form Designer generated code
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
        #endregion
	}
}
