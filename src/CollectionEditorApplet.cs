/*
 * Opens a modal collection editor and carries the caller's context across to it in applet state.
 * InitView saves eleven values and opens CollectionEditor.aspx. InitialLoad reads those values
 * back when that page loads: it injects the collection markup, labels the new-item button and
 * emits script that sets client globals. DefaultSaveRule escapes the edited properties and hands
 * them back to the opener through CloseModalView. CleanUpStateSettings clears every key that
 * InitView set.
 */
using System;
using System.Web;
using System.Web.UI;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Content.Editor
{
	public class CollectionEditorApplet : PageEditorApplet
	{
		/// <summary>
		/// These are state keys. A key added here needs a matching SaveStateValue in InitView, a
		/// read in InitialLoad or DefaultSaveRule, and a ClearStateValue in CleanUpStateSettings.
		/// </summary>
		private const string m_CollectionHtml = "CollectionHtml";
		private const string m_PropertyId = "PropertyIdentifier";
		private const string m_CtrlId = "ControlIdentifier";
		private const string m_CollectionProxyManager="CollectionProxyManager";
		private const string m_ExistingIds="ExistingIdentifiers";
		private const string m_PropertyDisplayName="PropertyDisplayName";
		private const string m_PageName="PageName";
		private const string m_ParentPageName="ParentPageName";
		private const string m_Moniker = "PrimaryCompOrAppMoniker";
		private const string m_IsCompMon = "IsComponentOrAppletMoniker";
		private const string m_ParentsBind = "ParentsBind";


		/// <summary>
		/// Every argument is stored under its key before the window opens, because the editor page
		/// can only read them back later in InitialLoad.
		/// </summary>
		public Result InitView( string ctrlId, string propertyId, string propertyDisplayName, string collectionHtml, string childItemProxyManagerName, string existingIds, string pageName, string moniker, bool isCompMon, string parentsBind, string parentPageName )
		{

			//Save off some state for our client...
			SaveStateValue(m_CollectionHtml, collectionHtml);
			SaveStateValue(m_PropertyId, propertyId);
			SaveStateValue(m_CtrlId, ctrlId );
			SaveStateValue(m_CollectionProxyManager, childItemProxyManagerName);
			SaveStateValue(m_ExistingIds, existingIds );
			SaveStateValue(m_PropertyDisplayName, propertyDisplayName );
			SaveStateValue(m_PageName, pageName );
			SaveStateValue(m_ParentPageName, parentPageName );
			SaveStateValue(m_Moniker, moniker );
			SaveStateValue(m_IsCompMon, isCompMon );
			SaveStateValue(m_ParentsBind, parentsBind );
			// The property id is URL-encoded into the title parameter, and the window is 850 by
			// 650. For example, display name Rows gives a window captioned Rows Collection.
			return OpenModalWindow( string.Format("{0}/CollectionEditor.aspx?title={1}", PagePath, HttpUtility.UrlEncode(propertyId)), 850, 650, propertyDisplayName + " Collection" );
		}

		#region Startup
		protected override Result InitialLoad()
		{
			Welririx.UI.Web.Controls.Page p = Page;
			string s = GetStateValue(m_CollectionHtml) as string;
			LiteralControl c = new LiteralControl( s);
			// Index 0 puts the saved collection markup ahead of every control already on the form.
			p.Form.Controls.AddAt(0,c);
			string childItemProxyManagerName = GetStateValue( m_CollectionProxyManager ) as string;
			Button newButton = p.FindControl( "ActionButton" ) as Button;

			string name = GetStateValue(m_PropertyDisplayName) as string;
			// A non-empty display name is used in the button label, so Orders gives New Orders. A
			// null or empty name falls back to New Item.
			if(name!=null && name.Length>0)
			{
				newButton.ButtonText = "New " + name;
			}
			else
			{
				newButton.ButtonText = "New Item";
			}

			// The manager name is escaped for JavaScript because it sits inside a single-quoted
			// literal in the click rule.
			newButton.JavaScriptRule = "GetCurrentView()._propertyEditor.addNewControl('" + HttpUtility.JavaScriptStringEncode(childItemProxyManagerName) + "');";

			//Init client side script...
			string ids = GetStateValue( m_ExistingIds ) as string;
			// The saved existing ids are quoted as a script literal and passed to the client-side
			// initializer.
			Command cmd =  new CmdRenderScript( string.Format("if( initCollectionEditor ) initCollectionEditor( {0} );", JSUtils.Quote( ids ) ));
			p.AddCommand(cmd);

			// InitView must have run first, because this unboxing cast needs the IsCompMon value
			// to be in state.
			bool isCompMon = (bool)GetStateValue( m_IsCompMon );
			string moniker = GetStateValue( m_Moniker ) as string;
			// A component moniker sets _bindComponent and _isCompMon. Any other moniker is treated
			// as a page applet moniker and sets _pageAppletMoniker, the same split PageEditor
			// makes between its extComp and moniker parameters.
			if( isCompMon )
			{
				Page.AddCommand( new CmdRenderScript("_bindComponent='" + HttpUtility.JavaScriptStringEncode(moniker) + "';" ));
				Page.AddCommand( new CmdRenderScript("_isCompMon=true;" ));
			}
			else
			{
				Page.AddCommand( new CmdRenderScript("_pageAppletMoniker='" + HttpUtility.JavaScriptStringEncode(moniker) + "';" ));
			}
			string pageName = GetStateValue( m_PageName ) as string;
			Page.AddCommand( new CmdRenderScript("_pageName='" + HttpUtility.JavaScriptStringEncode(pageName) + "';" ));
			string parentPageName = GetStateValue( m_ParentPageName ) as string;
			Page.AddCommand( new CmdRenderScript("_parentPageName='" + HttpUtility.JavaScriptStringEncode(parentPageName) + "';" ));
			string parentBindName = GetStateValue( m_ParentsBind ) as string;
			Page.AddCommand( new CmdRenderScript("window._parentsBind='" + HttpUtility.JavaScriptStringEncode(parentBindName) + "';" ));

			return Result.Success;
		}

		/// <summary>
		/// The base cleanup runs first, then all eleven keys saved by InitView are removed.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings ();
			ClearStateValue( m_CollectionHtml );
			ClearStateValue( m_PropertyId );
			ClearStateValue( m_CtrlId );
			ClearStateValue( m_CollectionProxyManager );
			ClearStateValue( m_ExistingIds );
			ClearStateValue( m_PropertyDisplayName );
			ClearStateValue( m_PageName );
			ClearStateValue( m_Moniker );
			ClearStateValue( m_IsCompMon );
			ClearStateValue( m_ParentsBind );
			ClearStateValue( m_ParentPageName );
		}
		#endregion

		#region Save Logic

		/// <summary>
		/// Encodes the edited properties and hands them back to the opener
		/// </summary>
		/// <returns>Result</returns>
		public override Result DefaultSaveRule()
		{
			// The control and property ids come from state saved by InitView, while the edited
			// properties come from the posted properties control.
			string ctrlId = GetStateValue( m_CtrlId ) as string;
			string propertyId = GetStateValue( m_PropertyId ) as string;
			string properties = GetControlValue( "properties" ) as string;
			string childItemProxyManagerName = GetControlValue("childItemProxyManagerName") as string;

			// Underscores are escaped before angle brackets so that the underscore in each new _lt
			// marker is not escaped again. For example, a_b<c becomes a_unb<c and then a_unb_ltc.
			properties = properties.Replace("_", "_un").Replace("<", "_lt");
			// UpdateCollection is passed to the opener together with the control id, the property
			// id and the escaped properties.
			CloseModalView( "UpdateCollection", ctrlId, propertyId, properties );
			
			return Result.Success;
		}
		#endregion
	}
}
