/*
 * Starts a page-editing session in a separate window, builds the page manager that loads the
 * edited control, and ends the session. Each InitView overload stores its inputs as named state
 * values and opens pageEditor.aspx with URL-encoded query values. The applet-moniker,
 * sub-document, component and agency paths differ in which keys they set. CreatePageManager later
 * reads those keys to decide how the control's file path is built, and DefaultSaveRule saves
 * through that manager. CloseApplet passes the stored values to CloseView only after a successful
 * save has been recorded, and CleanUpStateSettings clears every key this class sets.
 */
using System;
using System.ComponentModel;
using System.Resources;
using System.Web;
using System.Web.UI;

using Welririx.Core;
using Welririx.Core.AgencyUtils;
using Welririx.Core.Business;
using Welririx.Core.Logger;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.ContentManager;
using Welririx.UI.Web.Resources;

namespace Welririx.Content.Editor
{
	public class PageEditorApplet : PageEditorBase
	{
        /// <summary>
        /// Keys for values kept in applet state between requests; CreatePageManager, CloseApplet
        /// and CleanUpStateSettings read or clear them by these names.
        /// </summary>
        private static readonly string OrigFileName = "OrigName";
        private static readonly string PagesAppletMoniker = "AppletMoniker";
        private static readonly string ComponentMoniker = "ComponentMoniker";
        private static readonly string SubDocCont = "SubDocumentContainer"; 
        private static readonly string AgencyMoniker = "AgencyMoniker";
        private static readonly string WelririxMoniker = "WelririxMonikerValue";
        private static readonly string WelririxPage = "WelririxPageValue";
        private static readonly string RootPath = "RootFilePath";
        private static readonly string UseTempFiles = "TemporaryFileUse";
        /// <summary>
        /// Set only by a successful DefaultSaveRule; CloseApplet uses it to choose between a
        /// detailed and a bare CloseView.
        /// </summary>
        private static readonly string SessionSaveOccured = "SessionSaveOccured"; 
        /// <summary>
        /// Marks a sub-document session, which changes page lookup and root-path resolution in
        /// CreateManagerForApplet.
        /// </summary>
        private static readonly string IsSubDocument = "SessionIsSubDocItem";

        //***********************************************

        public PageEditorApplet()
        {
            PageValidationMode = PageValidationMode.ProcessValidationBeforeEvents;
        }

        //***********************************************

        public Result InitView(string originalFileName, string title, 
            string description, string appletMoniker)
        {
            // The applet-moniker path uses temporary files unless the five-argument overload is
            // called with false.
            return InitView(originalFileName, title, 
                description, appletMoniker, true);
        }

        //***********************************************

        public Result InitView(string originalFileName, string title, 
            string description, string appletMoniker, bool useTempFiles)
        {
            // With PagesAppletMoniker stored, CreatePageManager chooses CreateManagerForApplet
            // over the component path.
            SaveStateValue(OrigFileName, originalFileName);
            SaveStateValue(PagesAppletMoniker, appletMoniker);
            
            SaveStateValue(UseTempFiles, useTempFiles);

            // Example: PagePath "/ed", title "A&B", moniker "m" and file "x.ascx" give
            // "/ed/pageEditor.aspx?title=A%26B&moniker=m&page=x.ascx".
            const string startScript = 
                "{0}/pageEditor.aspx?title={1}&moniker={2}&page={3}"; 

            // Query string values are URL-encoded, so an '&' or '#' in the title or name stays in
            // its value.
            return OpenWindow(String.Format(startScript, PagePath, 
                HttpUtility.UrlEncode(title), HttpUtility.UrlEncode(appletMoniker), HttpUtility.UrlEncode(originalFileName)), 800, 600);
        }

        //***********************************************

        public Result InitView(string subDocContainer, string subDocName, string welririxPage,
            string title, string description, string moniker)
        {
            Result result = Result.Success;

            // The sub-document flag makes CreateManagerForApplet find the page by the parent page
            // name and resolve the root path from the container. It also keeps page extensions
            // from being added.
            SaveStateValue(IsSubDocument, true);
            SaveStateValue(SubDocCont, subDocContainer);
            SaveStateValue(OrigFileName, subDocName);
            SaveStateValue(PagesAppletMoniker, moniker);
            // WelririxPage holds the parent page name. It is used for the page lookup and is
            // passed to CloseView on close.
            SaveStateValue(WelririxPage, welririxPage);

            // Sub-document sessions always use temporary files.
            SaveStateValue(UseTempFiles, true);

            // parentPage carries the parent page name; page carries the sub-document name.
            const string startScript =
                "{0}/pageEditor.aspx?title={1}&moniker={2}&page={3}&parentPage={4}";

            return OpenWindow(String.Format(startScript, PagePath,
                HttpUtility.UrlEncode(title), HttpUtility.UrlEncode(moniker), HttpUtility.UrlEncode(subDocName), HttpUtility.UrlEncode(welririxPage)), 800, 600);
        }

        //***********************************************

        public Result InitView(bool useTempFiles, string originalFileName, 
            string title, string description, string compMoniker)
        {
            // Storing ComponentMoniker without PagesAppletMoniker routes CreatePageManager to
            // CreateManagerForComp.
            SaveStateValue(OrigFileName, originalFileName);
            SaveStateValue(ComponentMoniker, compMoniker);
            
            SaveStateValue(UseTempFiles, useTempFiles);

            // This query passes the component moniker as extComp, where the applet overloads pass
            // a moniker value.
            const string startScript = 
                "{0}/pageEditor.aspx?title={1}&extComp={2}&page={3}"; 

            return OpenWindow(String.Format(startScript, PagePath, 
                HttpUtility.UrlEncode(title), HttpUtility.UrlEncode(compMoniker), HttpUtility.UrlEncode(originalFileName)), 800, 600);
        }

        //***********************************************

        public Result InitView(bool useTempFiles, string welririxMoniker, string welririxPage,
            string agencyMoniker, string title, string description)
        {
            // This overload defaults to a modal window.
            return InitView (useTempFiles, true, welririxMoniker, welririxPage, agencyMoniker, title,
                description);
        }

        public Result InitView(bool useTempFiles, bool isModal, string welririxMoniker, string welririxPage,
            string agencyMoniker, string title, string description)
        {
            // WelririxMoniker is read back only by CloseApplet, which passes it to CloseView.
            SaveStateValue(WelririxMoniker, welririxMoniker);
            SaveStateValue(WelririxPage, welririxPage);
            return InitView(useTempFiles, isModal, agencyMoniker, title, description);
        }

        //***********************************************
        public Result InitView(bool useTempFiles, string agencyMoniker,
            string title, string description)
        {
            // This overload also defaults to a modal window.
            return InitView(useTempFiles, true, agencyMoniker, title, description);

        }
        public Result InitView(bool useTempFiles, bool isModal, string agencyMoniker,
            string title, string description)
        {

            Result result = Result.Success;

            string rootPath;
            string fileName;
            string componentMoniker;
            // The namespace is everything before the last dot: "A.B.C" gives "A.B". The class name
            // comes from Moniker.GetCompName.
            result = GetAgencyClassInfo(
                    agencyMoniker.Substring(0, agencyMoniker.LastIndexOf(".")),
                    Moniker.GetCompName(agencyMoniker),
                    out componentMoniker,
                    out fileName,
                    out rootPath);

            // If the lookup fails, nothing is stored, no window opens, and the lookup's error is
            // returned.
            if (result.IsSuccess)
            {
                SaveStateValue(RootPath, rootPath);
                SaveStateValue(OrigFileName, fileName);
                // CreateManagerForComp appends the stored RootPath to
                // AgencyConfig.RelativeSourceFilePath and puts the result in front of this
                // generated file name.
                SaveStateValue(ComponentMoniker, componentMoniker);

                // Since this path stores no PagesAppletMoniker, CloseApplet reports this agency
                // moniker instead.
                SaveStateValue(AgencyMoniker, agencyMoniker);

                SaveStateValue(UseTempFiles, useTempFiles);

                // Both branches open the same URL; only the modal window also receives the title.
                if (isModal)
                {
                    const string startScript =
                        "{0}/pageEditor.aspx?title={1}&extComp={2}&page={3}";

                        result = OpenModalWindow(String.Format(startScript, PagePath,
                        HttpUtility.UrlEncode(title), HttpUtility.UrlEncode(componentMoniker), HttpUtility.UrlEncode(fileName)), 800, 600, title);
                        
                }
                else
                {

                    const string startScript =
                        "{0}/pageEditor.aspx?title={1}&extComp={2}&page={3}";

                    result = OpenWindow(String.Format(startScript, PagePath,
                        HttpUtility.UrlEncode(title), HttpUtility.UrlEncode(componentMoniker), HttpUtility.UrlEncode(fileName)), 800, 600);

                    
                }

            }

            return result;
        }

        //***********************************************

        protected override void CleanUpStateSettings()
        {
            // The base cleanup runs first, then each key this class stores is cleared.
            base.CleanUpStateSettings();

            ClearStateValue(OrigFileName);
            ClearStateValue(PagesAppletMoniker);
            ClearStateValue(UseTempFiles);
            ClearStateValue(ComponentMoniker);
            ClearStateValue(RootPath);
            ClearStateValue(AgencyMoniker);
            ClearStateValue(SessionSaveOccured);

            ClearStateValue(IsSubDocument);

            ClearStateValue(WelririxMoniker);
            ClearStateValue(WelririxPage);
            ClearStateValue(SubDocCont);
        }

		//***********************************************

        public Result OnClickSaveAndClose()
        {
            Result result = Result.Success;

            // The applet closes only after a successful save. A failed save leaves the window open
            // and returns the failure.
            result += DefaultSaveRule ();
            if (result.IsSuccess)
                result += CloseApplet ();

            return result;
        }

        //***********************************************

        public override Result DefaultSaveRule()
        {
            Result result = Result.Success;

            // The posted "properties" value holds the property tags that SavePageContent merges
            // into the loaded control before saving.
            string props = GetControlValue("properties") as string;
            result = SavePageContent(props);

            if (result.IsSuccess)
            {
                // Recording the save makes CloseApplet send the file, monikers and sub-document
                // details to CloseView rather than closing without them.
                IsClean = true;
                SaveStateValue(SessionSaveOccured, true);
            }

            return result;
        }

        //******************************************

        public Result CloseApplet()
        {
            Result result = Result.Success;

            // The flag is absent until a save succeeds in this session. Without it, CloseView is
            // called with no arguments.
            if (GetStateValue(SessionSaveOccured) != null &&
                (bool)GetStateValue(SessionSaveOccured))
            {
                string fileName = GetStateValue(OrigFileName) as string;

                string moniker = null;
				// Applet sessions report the applet moniker and agency sessions the agency
				// moniker. A component-only session stores neither, so moniker stays null.
				if (GetStateValue(PagesAppletMoniker) != null)
				{
					moniker = GetStateValue(PagesAppletMoniker) as string;
				}
				else
				{
					moniker = GetStateValue(AgencyMoniker) as string;
				}
				

                string compMoniker = null;
                if (GetStateValue(ComponentMoniker) != null)
                    compMoniker = GetStateValue(ComponentMoniker) as string;

                // A missing flag counts as not a sub-document.
                bool isSubDocument = false;
                if (GetStateValue(IsSubDocument) != null)
                    isSubDocument = (bool)GetStateValue (IsSubDocument);

                result = CloseView(fileName, moniker, compMoniker, isSubDocument,
                                  GetStateValue(WelririxMoniker), GetStateValue(WelririxPage),
                                  GetStateValue(SubDocCont));
            }
            else
            {
                result = CloseView();
            }

            return result;
        }

        //***********************************************

        public override Result CreatePageManager(out PageManager manager)
        {
            Result result = Result.Success;

            manager = null;

            // A stored applet moniker takes precedence; the component moniker is used only when
            // none is stored.
            string appletMoniker = GetStateValue (PagesAppletMoniker) as string;
            if (appletMoniker != null)
            {
                result = CreateManagerForApplet (appletMoniker, out manager);
            }
            else
            {
                string componentMoniker = GetStateValue(ComponentMoniker) as string;
                if (componentMoniker != null)
                {
                    result = CreateManagerForComp(componentMoniker,
                        AgencyConfig.RelativeSourceFilePath, out manager);
                }
                else
                {
                    // Reached when neither moniker is in state, for example after
                    // CleanUpStateSettings has run.
                    result = new Result (44132, ResultSeverity.Error,
                        "Missing applet and component moniker for page editing session.");
                }
            }

            return result;
        }

        //***********************************************

        private Result CreateManagerForApplet(string moniker, out PageManager manager)
        {
            Result result = Result.Success;

            manager = null;

            bool isSubDocumentUpdate = false;
            if (GetStateValue(IsSubDocument) != null)
                isSubDocumentUpdate = (bool)GetStateValue(IsSubDocument);

            BusObjPageCollection pages = null;
            BusObjPageItem item = null;
            string pageName = null;
            string defaultRootPath = null;
            // OrigFileName holds the control file name as passed to InitView; a root path is put
            // in front of it further down.
            string userControlName = GetStateValue(OrigFileName) as string;
            // Returns the pages registered for the moniker and a default root path used when
            // neither a container nor the page item supplies one.
            result = PageFinder.ReturnPagesForMoniker(VContext.Page, moniker, 
                out defaultRootPath, out pages);
            if (result.IsSuccess)
            {
                if (pages != null && pages.Count > 0)
                {
                    // The page is matched by the file name, or by the parent page name for
                    // sub-documents. Only the part after the last backslash is compared, so
                    // "dir\Home.ascx" is matched as "Home.ascx".
                    pageName = userControlName;
					
					if (isSubDocumentUpdate)
					{
						pageName = (string)GetStateValue (WelririxPage);
					}
					if (pageName.IndexOf("\\") != -1)
					{
						pageName = pageName.Substring (pageName.LastIndexOf("\\") + 1);
					}
                    // The comparison ignores case via ToUpper, and the first matching page wins.
                    foreach (BusObjPageItem myItem in pages)
                    {
                        if (myItem.PageName.ToUpper() == pageName.ToUpper())
                        {
                            item = myItem;
                            break;
                        }
                    }
                }

                // The item stays null when no pages come back or none matches, which gives error
                // 44133.
                if (item != null)
                {
                    string subDocRootPath = null;
                    if (isSubDocumentUpdate)
                    {
                        // The container path can stay null when nothing matches, and the fallbacks
                        // below then apply.
                        result = GetSubDocRootPath(out subDocRootPath, item, userControlName);
                    }

                    if (result.IsSuccess)
                    {
                        // Root-path order is the sub-document container path, then the page item's
                        // non-empty root path, then the default root path. Example: item.RootPath
                        // "~/ctl/" with "X.ascx" gives "~/ctl/X.ascx".
                        if (subDocRootPath != null)
                        {
                            userControlName = subDocRootPath + userControlName;
                        }
                        else
                        if(item.RootPath != null && item.RootPath.Length > 0)
                            userControlName = item.RootPath + userControlName;
                        else
                            userControlName = defaultRootPath + userControlName;
                    }

                    if (result.IsSuccess)
                    {
                        // A missing flag means no temporary files.
                        bool useTempFiles = false;
                        if (GetStateValue(UseTempFiles) != null)
                            useTempFiles = (bool) GetStateValue(UseTempFiles);

                        // The default root path is passed here, not the path chosen above, which
                        // is already part of userControlName.
                        result = CreateGeneralManager(userControlName, defaultRootPath,
                            item, useTempFiles, out manager);
                    }

                    // Page extensions are added only for whole-page sessions, using the page name
                    // stripped of any directory part.
                    if (result.IsSuccess && !isSubDocumentUpdate)
                        result = manager.AddPageExtensionsToForm(moniker, pageName);
                }
                else
                {
                    result = new Result (44133, ResultSeverity.Error,
                        "Unable to locate the page information necessary for editing content.");
                }
            }

            return result;
        }

        //***********************************************

        private Result GetSubDocRootPath(out string rootPath, BusObjPageItem item,
            string userControlName)
        {
            // Always returns success. rootPath stays null when no container matches, so the caller
            // falls back to the page or default root path.
            Result result = Result.Success;

            rootPath = null;

            // The container name stored by the sub-document InitView overload.
            string containerToLookFor = GetStateValue(SubDocCont).ToString();
            // User-container items are searched first. Both the control name and the container
            // name must match, ignoring case, and the first match's path is returned.
            foreach (UserContainerPageItem ucInfo in item.UserContainerItems)
            {

                if (ucInfo.UserControlName != null &&
                    ucInfo.UserControlName.ToUpper() == userControlName.ToUpper() &&
                    ucInfo.UccName != null &&
                    ucInfo.UccName.ToUpper() == containerToLookFor.ToUpper()
                    )
                {
                    rootPath = ucInfo.UserControlPath;
                    return result;
                }
            }

            // Tab containers are checked only when no user container matched, using the tab pane
            // name as the container name.
            foreach (TabContainerPageItem ucInfo in item.TabContainers)
            {
                if (ucInfo.UserControlName != null &&
                    ucInfo.UserControlName.ToUpper() == userControlName.ToUpper() &&
                    ucInfo.TabPaneName != null &&
                    ucInfo.TabPaneName.ToUpper() == containerToLookFor.ToUpper()
                    )
                {
                    rootPath = ucInfo.UserControlPath;
                    return result;
                }
            }


            return result;
        }

        //***********************************************

        private Result CreateManagerForComp(string moniker, string rootPath, out PageManager manager)
        {
            Result result = Result.Success;

            manager = null;

            string userControlName = GetStateValue (OrigFileName) as string;

            // Example: base "~/src/" plus stored "agency/" and file "A_BControl.ascx" gives
            // "~/src/agency/A_BControl.ascx".
            if (GetStateValue(RootPath) != null && GetStateValue(RootPath).ToString().Length > 0)
                rootPath += GetStateValue(RootPath).ToString();
            
            userControlName = rootPath + userControlName;           

            bool useTempFiles = false;
            if (GetStateValue(UseTempFiles) != null)
                useTempFiles = (bool) GetStateValue(UseTempFiles);

            // With a null page item, CreateGeneralManager uses the three-argument load, so the
            // root path passed here is not forwarded.
            result = CreateGeneralManager(userControlName, rootPath, 
                null, useTempFiles, out manager);

            return result;
        }

        //***********************************************
	}
}
