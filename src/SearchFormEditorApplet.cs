using System;
using System.Collections;
using System.Web;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.ContentManager;


namespace Welririx.Content.Editor
{
	/// <summary>
	/// Page editor for search forms. It offers only the control types listed in ValidControls and
	/// saves the result as page content.
	/// </summary>
	public class SearchFormEditorApplet : PageEditorBase
	{
		/// <summary>
		/// Matched as a substring by IndexOf, so any command ID that appears anywhere in this text
		/// is kept. The separators only make the list readable.
		/// </summary>
		static private readonly string ValidControls="newEditBox | newLabel | newHtmlArea | newCheckBox | newDropDownBox | newSearchRange | newAddress";
		static private readonly string FileNameSession = "FileName";
		static private readonly string RelativePathSession = "RootFilePath";

		/// <summary>
		/// Initializes Search Form Editor.
		/// </summary>
		/// <param name="fullRelPath">full ralative path(with page Name), it should be such that the page is directly under specified folder.</param>
		/// <param name="fileName">Page Name</param>
		/// <param name="title">Title of the popup window.</param>
		/// <returns></returns>
		
		public Result InitView( string fullRelPath, string fileName, string title)
		{
			SaveStateValue(FileNameSession, fileName);
			SaveStateValue(RelativePathSession, fullRelPath);
			// The title and file name are URL-encoded. Lite mode makes PageEditor set _liteMode.
			return OpenWindow( string.Format("{0}/pageEditor.aspx?title={1}&page={2}&lite=true", PagePath, HttpUtility.UrlEncode(title) , HttpUtility.UrlEncode(fileName)), 800, 600 );
		}

		/// <summary>
		/// Loads the editor and initializes the controls.
		/// Removes the commands for control types a search form does not support.
		/// </summary>
		/// <returns></returns>
		protected override Result InitialLoad()
		{
			Result result = Result.Success;
			// The menu is pruned only after a successful base load, because the navigation bar is
			// looked up from the controls it sets up.
			result = base.InitialLoad ();

			if (result.IsSuccess)
			{
				NavigationBar navBar = FindControl("PageEditorNavBar") as NavigationBar;
				if (navBar != null)
				{
					Button actionButton = null;
					foreach (Button button in navBar.Items)
					{
						if (button != null && button.ID == "ActionButton")
						{
							actionButton = button;
							break;
						}
					}
					if (actionButton != null)
					{
						// The commands to remove are gathered first and removed afterwards, so the
						// context menu is never changed while it is being enumerated.
						ArrayList commandsToRemove = new ArrayList();
						foreach (MenuCommand command in actionButton.ContextMenu)
						{
							if (ValidControls.IndexOf(command.ID) == -1)
							{
								commandsToRemove.Add(command);
							}
						}
						foreach (MenuCommand command in commandsToRemove)
						{
							actionButton.ContextMenu.Remove(command);
						}
					}
				}
			}
			return result;
		}


		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings ();
            ClearStateValue( FileNameSession );
            ClearStateValue(RelativePathSession);
        }

		/// <summary>
		/// Saves the controls in the page.
		/// </summary>
		/// <returns></returns>
		public override Result DefaultSaveRule()
		{
			Result result = Result.Success;
			string xhtml = GetControlValue("properties") as string;
			// The posted "properties" value is saved as-is as the page's XHTML content.
			result=SavePageContent(xhtml);
			return result;
		}

		
		/// <summary>
		/// Closes the Search Form applet.
		/// </summary>
		public Result CloseApplet()
		{
			return CloseView();
		}
	
		public override Result CreatePageManager( out PageManager manager )
		{
			Result result = Result.Success;
			manager = null;
			string fullrelpath = GetStateValue( RelativePathSession ) as string;
			// The manager is built for the path saved by InitView, and its load's result is returned.
			result = CreateGeneralManager(fullrelpath,out manager);
			return result;
		}

	}
}
