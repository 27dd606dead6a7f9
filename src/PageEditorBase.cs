/*
 * Shared base for the page-editing applets. It relays collection, binding and property edits to
 * the client view as generated script, saves edits through a page manager, and reads agency class
 * details from the agency configuration. Subclasses supply CreatePageManager; InitialLoad and
 * SavePageContent each call it, so every call builds a new manager instead of reusing one.
 * CreateGeneralManager loads the control file into the host page's editor box when the page is a
 * PageEditor, and into VContext.Page otherwise. The generated scripts call methods on the object
 * returned by GetCurrentView().
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;

using Welririx.Core;
using Welririx.Core.AgencyUtils;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.ContentManager;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Resources;

namespace Welririx.Content.Editor
{
	public abstract class PageEditorBase : ChildVisualApplet, IWelririxPageEditor
	{
        //***********************************************

        protected override Result InitialLoad()
        {	
            Result result = Result.Success;
                
            PageManager pageManager;
            // The manager is built so the control gets loaded; the instance itself is not kept,
            // and only the result is returned.
            result = CreatePageManager (out pageManager);
            
            return result;
        }

        //***********************************************

        public override bool ShouldExecuteToWindow()
        {
            return false;
        }

        //***********************************************

        protected override bool GetCopyFlag(bool copyFlag)
        {
            return false;
        }

        //***********************************************

        protected override Result ToWindowObjects(Control ctrl)
        {
            // Nothing is transferred to window objects; success is returned unconditionally.
            return Result.Success;
        }

        //***********************************************

        public Result EditCollection(string ctrlId, string propertyName, string propertyDisplayName,
            string childItemProxyManagerName, string existingIds, string pageName, string moniker, bool isCompMoniker,
            string parentsBind, string parentPageName)
		{
            // The posted collectionValues XML goes to the child applet, and UpdateCollection is
            // registered as the callback for its result.
            string xmlString = GetControlValue("collectionValues") as string;

            EventDelegate updateDocDelegate = new EventDelegate(UpdateCollection );

            return CallChildApplet("Welririx.Content.Editor.CollectionEditorApplet",
                updateDocDelegate, ctrlId, propertyName, propertyDisplayName,
                xmlString, childItemProxyManagerName, existingIds, pageName, moniker, isCompMoniker, 
                parentsBind, parentPageName);
		}

        //***********************************************

        public Result UpdateCollection(params object[] parameters)
        {
            // Parameters are read by position: source control name, property name, then escaped
            // XML.
            if (parameters.Length > 0)
            {
                int iChangeCount = 0;
                bool bUpdateView = false;

                string srcName = parameters[0] as string;
                string propName = parameters[1] as string;

                string xmlString = parameters[2] as string;
                // "_lt" stands for '<' and "_un" for '_'. Replacing "_lt" first keeps an escaped
                // underscore from forming a new "_lt", so "_ltA_unlt/>" becomes "<A_lt/>".
                string unescapedString = xmlString.Replace("_lt", "<").Replace("_un", "_");

                XmlDocument collectionValues = new XmlDocument();

                collectionValues.LoadXml(unescapedString);
                StringBuilder script = new StringBuilder ();
                script.Append("var doc = GetCurrentView();\n");
                
                // loop through the documents nodes

                foreach (XmlElement valuesElement in (collectionValues.DocumentElement.GetElementsByTagName("PROPERTIES")))
                {
                    // Each PROPERTIES element is one item: an empty oldId means new, and any
                    // non-empty deleted attribute marks a deletion.
                    string strNewId = valuesElement.GetAttribute("newId");
                    string strOldId = valuesElement.GetAttribute("oldId");
                    string strId = valuesElement.GetAttribute("id");

                    bool bIsDeleteFlagSet = valuesElement.GetAttribute("deleted").Length > 0;
                    bool bIsNew = false;

                    // An item with no oldId that is also deleted produces no script and is not
                    // counted.
                    if (strOldId == "" && bIsDeleteFlagSet)
                        continue;

                    iChangeCount++;

                    // A new item is inserted before its properties are set, and those updates
                    // carry the new flag.
                    if (strOldId == "")
                    {
                        bIsNew = true;
                        bUpdateView = true;

                        script.Append(String.Format(
                            "doc.insertCollectionItem({0},{1},{2});",
                            JSUtils.Quote(srcName),
                            JSUtils.Quote(propName),
                            JSUtils.Quote(strId) ));
                    }

                    // loop through the attributes
                    if (!bIsDeleteFlagSet)
                    {
                        foreach (XmlAttribute attribute in valuesElement.Attributes)
                        {
                            // Every attribute except id, oldId and controltype (the last compared
                            // ignoring case) becomes a property update.
                            if (attribute.Name != "id"
                                && attribute.Name != "oldId"
                                && attribute.Name.ToLower() != "controltype")
                            {
                                bUpdateView = true;
                                script.Append(String.Format(
                                    "doc.updateCollectionItemProperty({0},{1},{2},{3},{4},{5});",
                                    JSUtils.Quote(srcName),
                                    JSUtils.Quote(propName),
                                    JSUtils.Quote(strId),
                                    JSUtils.Quote(attribute.Name),
                                    JSUtils.Quote(attribute.Value),
                                    JSUtils.Quote(bIsNew.ToString()) ));
                            }
                        }
                    }
                    else // is a delete flag
                    {
                        // The count is taken back for deletions, so it counts only non-deleted
                        // items. Example: two updated items and one deleted existing item give 2.
                        iChangeCount--;
                        bUpdateView = true;
                        script.Append(String.Format(
                            "doc.deleteCollectionItem({0},{1},{2}, {3});",
                            JSUtils.Quote(srcName),
                            JSUtils.Quote(propName),
                            JSUtils.Quote(strId),
                            JSUtils.Quote (bIsNew.ToString () )));
                    }
                }


                // The count update is sent only when some statement for the view was generated; an
                // item with only skipped attributes adds none.
                if (bUpdateView)
                {
                    if (iChangeCount < 0)
                        iChangeCount = 0;

                     script.Append(String.Format(
                            "doc.updateCollectionItemsCount( {0} , {1} , {2} );",
                            JSUtils.Quote(srcName),
                            JSUtils.Quote(propName),
                            iChangeCount));
                }

                // All statements go out as one command, after the line that fetches the current
                // view.
                return Page.AddCommand(new CmdRenderScript(script.ToString()));
            }

            // An empty parameter list renders nothing.
            return Result.Success;
        }

        //***********************************************

        public Result UpdateBindAndType(
            string ctrlId, string propId, string bind, string moniker, string type, string pkOfParent,
            string pkOfSelected, string columnType)
        {
            Result result = Result.Success;

            // Example: "Order.SearchItem.Id" becomes "Order.Id".
            string colonlessBind = bind.Replace(".SearchItem", "");

            // Acceptable types are updated only for the Bind and FromBind properties, and that
            // command is queued before the bind update.
            if (propId == "Bind" || propId == "FromBind")
            {
                result += Page.AddCommand(new CmdRenderScript(String.Format(
                    "GetCurrentView().updateAcceptableTypes({0}, {1}, {2}, {3});",
                    JSUtils.Quote(ctrlId),
                    JSUtils.Quote(propId),
                    JSUtils.Quote(type),
                    JSUtils.Quote(columnType))));
            }

            result += Page.AddCommand(new CmdRenderScript(String.Format(
                "GetCurrentView().updateBindProperty({0},{1},{2}, {3}, {4}, {5});",
                JSUtils.Quote(ctrlId),
                JSUtils.Quote(propId),
                JSUtils.Quote(colonlessBind),
                JSUtils.Quote(moniker),
                JSUtils.Quote(pkOfParent),
                JSUtils.Quote(pkOfSelected))));

            return result;
        }

        //*****************************************

        protected Result SavePageContent(string propertiesTags)
        {
            Result result = Result.Success;

            PageManager manager;
            // A new manager loads the file, then the posted tags are merged and the file is saved.
            // A failure at any step skips the later ones.
            result = CreatePageManager(out manager);

            if (result.IsSuccess)
            {
                result = manager.MergeChanges(propertiesTags);

                if (result.IsSuccess)
                    result = manager.Save();
            }

            return result;
        }

        //***********************************************

		protected void BuildUpdateScript(string ctrlName, XmlElement element, 
			Stack nestedPropertyNames, StringBuilder script)
		{
			// Walks the XML depth first. Each attribute other than id becomes an
			// updateDeepProperty call whose path lists the enclosing element ids, starting with
			// the innermost. Example: <a id='p'><b id='q' c='1'/></a> emits c for b with path
			// ['p'], plus whatever ids the caller pushed.
			foreach (XmlNode curNode in element.ChildNodes)
			{
				if (curNode is XmlElement)
				{
					XmlElement el = curNode as XmlElement;
					foreach (XmlAttribute attr in el.Attributes)
					{
						if (attr.Name != "id")
						{
							script.Append(string.Format("doc.updateDeepProperty('{0}', '{1}', {2}, [",
								ctrlName,attr.Name,JSUtils.Quote(attr.Value)));
							bool firstPass = false;
							// Stack enumeration runs from the innermost id outward, and the ids
							// are separated by ", ".
							foreach(string prop in nestedPropertyNames)
							{
								if(!firstPass)
								{
									firstPass = true;
								}
								else
								{
									script.Append(", ");
								}
								script.Append(string.Format("'{0}'",prop));
							}
							script.Append("]);\n");
						}
					}
					// The id is pushed before recursing and popped after, so on return the stack
					// again matches this depth.
					nestedPropertyNames.Push( el.GetAttribute("id"));
					BuildUpdateScript(ctrlName, el, nestedPropertyNames, script);
					nestedPropertyNames.Pop();
				}
			}
		}

        //***********************************************

        protected Result GetAgencyClassInfo(
            string agencyNamespace, 
            string agencyClassName, 
            out string compMoniker, 
            out string fileName,
            out string rootPath)
        {
            // fileName's resulting format: <fullNamespace>_<className>Control.ascx

            Result result = Result.Success;

            compMoniker = null;
            fileName = null;
            rootPath = null;

            // The class node is looked up by namespace and class name in the agency configuration
            // document.
            XmlDocument configDoc = AgencyConfig.OpenDocToRead();
            XmlNode extClassNode = AgencyConfig.GetExtClassNode(
                    configDoc, agencyNamespace, agencyClassName);

            if (extClassNode != null)
            {
                // The childmonk attribute is required. Without it, error 44091 is returned, and
                // fileName and rootPath stay null.
                const string childMonAttr = "childmonk";
                if (extClassNode.Attributes[childMonAttr] != null)
                    compMoniker = extClassNode.Attributes[childMonAttr].Value;
                else
                    result = new Result(44091, ResultSeverity.Error,
                        "No child component moniker was found for the agency class.");

                // Example: namespace "A.B" and class "C" give "A_B_CControl.ascx".
                if (result.IsSuccess)
                    fileName = agencyNamespace.Replace(".", "_") + "_" + agencyClassName + "Control.ascx";

                // rootpath is optional and stays null when absent.
                const string attrName = "rootpath";
                if (result.IsSuccess)
                    if(extClassNode.Attributes[attrName] != null)
                        rootPath = extClassNode.Attributes[attrName].Value;
            }
            else
            {
                // No matching class node gives error 44092, and all outputs stay null.
                result = new Result(44092, ResultSeverity.Error,
                        String.Format(
                        "Unable to find the agency class for namespace {0} and class name {1}",
                        agencyNamespace, agencyClassName));
            }

            return result;
        }

        //***********************************************

        public virtual Result CreatePageManager(out PageManager manager)
        {
            // The base returns success with a null manager; subclasses override it to build one.
            manager = null;
            return Result.Success;
        }

        //***********************************************

        protected Result CreateGeneralManager(
            string filePath, 
            out PageManager manager)
        {
            // Short form: no root path, no page item and no temporary files.
            return CreateGeneralManager(filePath, null, null, false, out manager);
        }

        //***********************************************

        protected Result CreateGeneralManager(
            string filePath,
            string rootPath,
            BusObjPageItem pageItem,
            bool useTempFiles,
            out PageManager manager)
        {
            Result result = Result.Success;

            manager = null;

            // Inside a PageEditor host, the control loads into its editor group box and navigation
            // holder, and the box title shows the unmapped path.
            if (Page is PageEditor)
            {
                PageEditor masterPage = Page as PageEditor;
                GroupBox editorBox = masterPage.Editor;
                NavBarHolder navHolder = masterPage.NavBarHolder;

                editorBox.GroupBoxTitle = filePath;

                manager = new PageManager(Page, useTempFiles);

                if (pageItem != null)
                {
                    // MapPath turns the virtual path into a physical one. The page item and root
                    // path are passed only when a page item exists.
                    result = manager.LoadAS_X(editorBox, navHolder, masterPage.Server.MapPath(
                    filePath), pageItem, rootPath);

                }
                else
                {
                    result = manager.LoadAS_X(editorBox, navHolder, masterPage.Server.MapPath(
                        filePath));
                }
                
            }
            else
            {
                // Outside a PageEditor, the manager is built on VContext.Page and loads with no
                // editor box or navigation holder.
                manager = new PageManager(VContext.Page, useTempFiles);

                if (pageItem != null)
                {
                    result = manager.LoadAS_X(null, null, VContext.Page.MapPath(filePath),
                        pageItem, rootPath);
                }
                else
                {
                    result = manager.LoadAS_X(null, null, VContext.Page.MapPath(filePath));
                }
            }
                

            return result;
        }

        //***********************************************

	}
}
