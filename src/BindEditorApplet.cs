/*
 * Lets a user pick a bind expression from a tree of component properties and methods in a modal
 * window, and returns it with a filter bind and a reverse bind to the applet that opened the
 * window. The InitView overloads store their arguments in state and open the window. InitialLoad
 * then builds the top nodes, either from one component moniker or from an applet page's business
 * objects and page extensions. Expanding a node runs PopulateTypes, PopulateType and
 * AddTreeTypeNode, which also pre-expand toward the incoming bind. Each node id packs a type
 * letter, a type name, monikers, key binds, a column type and a bind, and the GetPartOfID helpers
 * read them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Attributes;
using Welririx.Core.Business;
using Welririx.Core.CXD;
using Welririx.Core.Data;
using Welririx.Resources;
using Welririx.UI.Web;
using Welririx.UI.Web.ContentManager;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;     // Event delegate

namespace Welririx.Content.Editor
{

    /// <summary>
    /// Applet for choosing a bind expression from a tree of component properties.
    /// </summary>
    public class BindEditorApplet : ChildVisualApplet
    {
        #region private members

        /// <summary>
        /// Width of the applet.
        /// </summary>
        private const int m_Width = 450;

        /// <summary>
        /// Height of the applet.
        /// </summary>
        private const int m_Height = 600;
        /// <summary>
        /// State keys for the values SaveVariablesInState writes when the editor opens. Later
        /// requests read them through GetStateValue, and CleanUpStateSettings clears them. Each key
        /// text must stay distinct, because two values sharing one key would overwrite each other.
        /// </summary>
        private const string m_APPLET_MONIKER = "BindEditApplet_AppletMoniker";
        private const string m_BIND_TEMP = "BindEditApplet_Bind";
        private const string m_SOURCE_CTRL = "BindEditApplet_Src";
        private const string m_PROP_NAME = "BindEditApplet_Prop";
        private const string m_OBJ_TYPE = "BindEditApplet_ObjType";
        private const string m_IS_COMP_MONIKER = "BindEditApplet_CompMon";
        private const string m_COMP_MONIKER = "BindEditApplet_CompMoniker";
        private const string m_PAGE_NAME = "BindEditApplet_PageName";
        private const string m_PARENT_PAGE_NAME = "BindEditApplet_ParentPageName";
        /// <summary>
        /// Holds m_Assemblies. SaveStateSettings writes it and RetrieveStateSettings reads it back,
        /// so GetObjectType can search every assembly met while building earlier parts of the tree.
        /// </summary>
        private const string m_ASSEMBLY_LIST = "ASSEMBLY_LIST";
        private const string m_PARENTS_BIND = "ParentsBindString";
        private const string m_HIDE_PAGELINK = "HideLinkToPageLink";
        private const string m_HIDE_GROUPBOX = "HideMultipleSelectGB";
        private const string m_SHOW_CHECKBOX = "ShowTreeNodeCheckBox";
        private const string m_LOAD_COMP_METHODS = "LoadCompMethods";
        private const string m_LOAD_NONDB_PROPS = "LoadNonDBProps";
        private const string m_TextLinkControl = "txtLink";
        private const string m_SHOW_BASECOMP_FORCOLL = "ShowBaseCompForColl";
        /// <summary>
        /// Names a method on the opening applet that DefaultSelectRule calls to vet the chosen bind
        /// before closing. SaveVariablesInState resets it to empty, and an empty name turns the
        /// check off.
        /// </summary>
        private const string m_CHECK_RETURN_TYPE_DELEGATE_NAME = "CheckReturnTypeDelegateMethodName";
        /// <summary>
        /// True for grid binds. DefaultSelectRule then derives the filter bind from the component's
        /// foreign key relation instead of using the node's own key bind.
        /// </summary>
        private const string m_BIND_FOR_GRID = "BindForGrid";
        private const string m_SHOW_SEARCH_ITEM = "ShowSearchItemNode";
        /// <summary>
        /// These two keys store the m_parents and m_dbProdFamAndTable tables, so that
        /// DefaultSelectRule can trace a node's parent and a table's component after the tree was
        /// built in earlier requests.
        /// </summary>
        private const string m_PARENTS_LIST = "m_parents";
        private const string m_PRODFAMANDTABLE = "m_dbProdFamAndTable";

        /// <summary>
        /// Id of the tree of bindings.
        /// </summary>
        private const string m_TreeId = "BindInfo";

        /// <summary>
        /// For storing parents.  For creation and population of collection tables.
        /// </summary>
        private Hashtable m_parents = new Hashtable();

        /// <summary>
        /// For storing product families and tables.
        /// </summary>
        private Hashtable m_dbProdFamAndTable = new Hashtable();

        /// <summary>
        /// Stores the assemblies that we've used.
        /// </summary>
        private Hashtable m_Assemblies = new Hashtable();

        /// <summary>
        /// For the type name appended to the id's of nodes.
        /// </summary>
        private const string m_TypeDecorator = "-_-";

        /// <summary>
        /// File name of this applet's page.
        /// </summary>
        protected override string PageUrl
        {
            get { return PagePath + "/BindEdit.aspx"; }
        }
        #endregion private members

        #region init view

        /// <summary>
        /// Pass the parameters to this applet to open this bind edit applet on the client
        /// </summary>
        /// <param name="title">Modal window title</param>
        /// <param name="moniker">Applet moniker</param>
        /// <param name="bind">Applet control to bind to</param>
        /// <param name="pApid">id of the applet that will get the return variables, so that it may reload itself.</param>
        /// <param name="pMonk">Moniker of the applet that will get the return variables, so that it may reload itself.</param>
        /// <param name="obType">Type of object to bind to.</param>
        /// <returns>Result of the operation</returns>
        public Result InitView(string title, string moniker, string bind, string pApid, string pMonk, string obType, string pageName, bool isCompMon, string propName, string parentsBind, string parentPageName)
        {
            // Stores the defaults of the simplest opening: the group box is hidden, component
            // methods and non-database properties are loaded, there are no checkboxes, the page
            // link is not hidden and the SearchItem node is offered. The parent's
            // UpdateBindAndType method receives the result when DefaultSelectRule closes the
            // window.
            SaveVariablesInState(bind, moniker, isCompMon, propName, obType, pageName, parentPageName, parentsBind, true, true, false, true, false, false, false, true);

            ParentDelegate = new VisualDelegate(pApid, pMonk, "UpdateBindAndType");
            return OpenModalWindow(PageUrl, m_Width, m_Height, title);
        }

        /// <summary>
        /// Same as the first overload, except that bindForGrid equal to 1 marks a grid bind, so the
        /// filter bind comes from the foreign key relation. Any other number leaves grid mode off.
        /// </summary>
        public Result InitView(string title, string moniker, string bind, string pApid, string pMonk, string obType, string pageName, bool isCompMon, string propName, string parentsBind, string parentPageName, int bindForGrid)
        {
            SaveVariablesInState(bind, moniker, isCompMon, propName, obType, pageName, parentPageName, parentsBind, true, true, false, true, false, bindForGrid == 1, false, true);

            ParentDelegate = new VisualDelegate(pApid, pMonk, "UpdateBindAndType");
            return OpenModalWindow(PageUrl, m_Width, m_Height, title);
        }

        /// <summary>
        /// Pass the parameters to this applet to open this bind edit applet on the client
        /// </summary>
        /// <param name="title">Modal window title</param>
        /// <param name="moniker">Applet moniker</param>
        /// <param name="bind">Applet control to bind to</param>
        /// <param name="pApid">id of the applet that will get the return variables, so that it may reload itself.</param>
        /// <param name="pMonk">Moniker of the applet that will get the return variables, so that it may reload itself.</param>
        /// <param name="obType">Type of object to bind to.</param>
        /// <returns>Result of the operation</returns>
        public Result InitView(string title, string moniker, string bind, string pApid, string pMonk, string obType, string pageName, bool isCompMon, string propName, string parentsBind, string parentPageName, bool loadCompMethods)
        {
            // Differs from the first overload in two ways: the caller decides whether
            // parameterless methods are listed, and the page link is hidden.
            SaveVariablesInState(bind, moniker, isCompMon, propName, obType, pageName, parentPageName, parentsBind, true, loadCompMethods, false, true, false, false, true, true);

            ParentDelegate = new VisualDelegate(pApid, pMonk, "UpdateBindAndType");
            return OpenModalWindow(PageUrl, m_Width, m_Height, title);
        }

        /// <summary>
        /// Pass the parameters to this applet to open this bind edit applet on the client
        /// </summary>
        /// <param name="title">Modal window title</param>
        /// <param name="moniker">Applet moniker</param>
        /// <param name="bind">Applet control to bind to</param>
        /// <param name="pApid">id of the applet that will get the return variables, so that it may reload itself.</param>
        /// <param name="pMonk">Moniker of the applet that will get the return variables, so that it may reload itself.</param>
        /// <param name="obType">Type of object to bind to.</param>
        /// <returns>Result of the operation</returns>
        public Result InitView(string title, string moniker, string bind, string pApid, string pMonk, string obType, string pageName, bool isCompMon, string propName, string parentsBind, string parentPageName, bool loadCompMethods, bool showTreeNodeCheckBox, bool loadNonDbProps, bool showBaseCompForColl)
        {
            // Lets the caller also choose tree checkboxes, whether properties without a database
            // column are kept, and whether collections are shown as their base component.
            SaveVariablesInState(bind, moniker, isCompMon, propName, obType, pageName, parentPageName, parentsBind, true, loadCompMethods, showTreeNodeCheckBox, loadNonDbProps, showBaseCompForColl, false, true, true);

            ParentDelegate = new VisualDelegate(pApid, pMonk, "UpdateBindAndType");
            return OpenModalWindow(PageUrl, m_Width, m_Height, title);
        }

        /// <summary>
        /// Pass the parameters to this applet to open this bind edit applet on the client
        /// </summary>
        /// <param name="title">Modal window title</param>
        /// <param name="moniker">Applet moniker</param>
        /// <param name="bind">Applet control to bind to</param>
        /// <param name="pApid">id of the applet that will get the return variables, so that it may reload itself.</param>
        /// <param name="pMonk">Moniker of the applet that will get the return variables, so that it may reload itself.</param>
        /// <param name="obType">Type of object to bind to.</param>
        /// <returns>Result of the operation</returns>
        public Result InitView(string title, string moniker, string bind, string pApid, string pMonk, string obType, string pageName, bool isCompMon, string propName, string parentsBind, string parentPageName, bool hideGroupBox, bool loadCompMethods, bool showTreeNodeCheckBox)
        {
            // Here the caller also decides whether the filter/output group box is shown, which is
            // what enables the group box branch of DefaultSelectRule.
            SaveVariablesInState(bind, moniker, isCompMon, propName, obType, pageName, parentPageName, parentsBind, hideGroupBox, loadCompMethods, showTreeNodeCheckBox, true, false, false, true, true);

            // An existing ParentDelegate is kept here. The overloads without this check always
            // replace it with one that points at pApid and pMonk.
            if (ParentDelegate == null)
            {
                ParentDelegate = new VisualDelegate(pApid, pMonk, "UpdateBindAndType");
            }

            return OpenModalWindow(PageUrl, m_Width, m_Height, title);
        }

        public Result InitView(string title, string moniker, string bind, string pApid, string pMonk, string obType, string pageName, bool isCompMon, string propName, string parentsBind, string parentPageName, bool hideGroupBox, bool loadCompMethods, bool showTreeNodeCheckBox, bool loadNonDbProps, bool showBaseCompForColl)
        {
            SaveVariablesInState(bind, moniker, isCompMon, propName, obType, pageName, parentPageName, parentsBind, hideGroupBox, loadCompMethods, showTreeNodeCheckBox, loadNonDbProps, showBaseCompForColl, false, true, true);

            if (ParentDelegate == null)
            {
                ParentDelegate = new VisualDelegate(pApid, pMonk, "UpdateBindAndType");
            }

            return OpenModalWindow(PageUrl, m_Width, m_Height, title);
        }

        /// <summary>
        /// The fullest overload. It also decides whether collection nodes get a SearchItem node
        /// standing for one of their items.
        /// </summary>
        public Result InitView(string title, string moniker, string bind, string pApid, string pMonk, string obType, string pageName, bool isCompMon, string propName, string parentsBind, string parentPageName, bool hideGroupBox, bool loadCompMethods, bool showTreeNodeCheckBox, bool loadNonDbProps, bool showBaseCompForColl, bool showSearchItemNode)
        {
            SaveVariablesInState(bind, moniker, isCompMon, propName, obType, pageName, parentPageName, parentsBind, hideGroupBox, loadCompMethods, showTreeNodeCheckBox, loadNonDbProps, showBaseCompForColl, false, true, showSearchItemNode);
            if (ParentDelegate == null)
            {
                ParentDelegate = new VisualDelegate(pApid, pMonk, "UpdateBindAndType");
            }

            return OpenModalWindow(PageUrl, m_Width, m_Height, title);
        }

        /// <summary>
        /// Opens like the first overload, but names a method on the parent applet that checks the
        /// chosen bind before the window closes.
        /// </summary>
        public Result InitView(string title, string moniker, string bind, string pApid, string pMonk, string obType, string pageName, bool isCompMon, string propName, string parentsBind, string parentPageName, string checkReturnTypeDelegateMethodName)
        {
            SaveVariablesInState(bind, moniker, isCompMon, propName, obType, pageName, parentPageName, parentsBind, true, true, false, true, false, false, true, true);
            // Must follow SaveVariablesInState, which writes an empty delegate name and would
            // otherwise replace this one.
            SaveStateValue(m_CHECK_RETURN_TYPE_DELEGATE_NAME, checkReturnTypeDelegateMethodName);
            ParentDelegate = new VisualDelegate(pApid, pMonk, "UpdateBindAndType");
            return OpenModalWindow(PageUrl, m_Width, m_Height, title);
        }

        #endregion init view

        #region applet events

        /// <summary>
        /// Loads the bind tree and hides the controls that are not needed in the current mode.
        /// </summary>
        /// <returns>Result of the operation.</returns>
        protected override Result InitialLoad()
        {
            // The tree is built only after the base load succeeds, and the layout changes below
            // run only after the tree has loaded.
            Result result = base.InitialLoad();
            if (result.IsSuccess)
            {
                result = LoadBindTree();
            }

            if (result.IsSuccess)
            {
                Tree tree = FindControl(m_TreeId) as Tree;
                // A missing hide-group-box value counts as hidden, while a missing hide-page-link
                // value counts as shown. The link is also hidden whenever the editor was opened on
                // a component moniker.
                bool isCompMon = (bool)GetStateValue(m_IS_COMP_MONIKER);
                bool hidePageLink = GetStateValue(m_HIDE_PAGELINK) != null && (bool)GetStateValue(m_HIDE_PAGELINK);
                bool hideGroupBox = GetStateValue(m_HIDE_GROUPBOX) == null || (bool)GetStateValue(m_HIDE_GROUPBOX);
                if (hideGroupBox)
                {
                    GroupBox grpBinddefine = FindControl("gbSelect") as GroupBox;
                    if (grpBinddefine != null)
                    {
                        grpBinddefine.Visible = false;
                    }
                }

                if (hidePageLink || isCompMon)
                {
                    TextTemplate textLink = FindControl(m_TextLinkControl) as TextTemplate;
                    if (textLink != null)
                    {
                        textLink.Visible = false;
                    }
                }

                // When both the link and the group box are hidden, the tree is moved to the top
                // left corner of the page.
                if (hidePageLink || isCompMon)
                {
                    if (hideGroupBox && tree != null)
                    {
                        tree.Style["LEFT"] = "0px";
                        tree.Style["TOP"] = "0px";
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Removes unneccessary state settings.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            // Removes every state key this class writes after the base cleanup, including the
            // _mainComponents table. A key added to SaveVariablesInState or SaveStateSettings
            // needs a matching line here.
            base.CleanUpStateSettings();

            ClearStateValue(m_APPLET_MONIKER);
            ClearStateValue(m_BIND_TEMP);
            ClearStateValue(m_ASSEMBLY_LIST);
            ClearStateValue(m_SOURCE_CTRL);
            ClearStateValue(m_PROP_NAME);
            ClearStateValue(m_OBJ_TYPE);
            ClearStateValue(m_IS_COMP_MONIKER);
            ClearStateValue(m_COMP_MONIKER);
            ClearStateValue(m_PAGE_NAME);
            ClearStateValue(m_ASSEMBLY_LIST);
            ClearStateValue(m_PARENTS_BIND);
            ClearStateValue(m_HIDE_PAGELINK);
            ClearStateValue(m_PARENT_PAGE_NAME);
            ClearStateValue(m_PARENTS_LIST);
            ClearStateValue(m_PRODFAMANDTABLE);
            ClearStateValue(m_HIDE_GROUPBOX);
            ClearStateValue(m_LOAD_COMP_METHODS);
            ClearStateValue(m_SHOW_CHECKBOX);
            ClearStateValue(m_LOAD_NONDB_PROPS);
            ClearStateValue(m_SHOW_BASECOMP_FORCOLL);
            ClearStateValue(m_CHECK_RETURN_TYPE_DELEGATE_NAME);
            ClearStateValue(m_BIND_FOR_GRID);
            ClearStateValue(m_SHOW_SEARCH_ITEM);
            ClearStateValue("_mainComponents");
        }

        /// <summary>
        /// Retrieve state settings.
        /// </summary>
        /// <returns>result of operattion.</returns>
        protected override Result RetrieveStateSettings()
        {
            // Replaces the field tables with the ones kept in state, so values recorded while
            // building the tree in one request are seen by the handlers of the next. The casts
            // expect the keys that SaveVariablesInState and SaveStateSettings write.
            Result result = base.RetrieveStateSettings();
            m_Assemblies = (Hashtable)GetStateValue(m_ASSEMBLY_LIST);
            m_parents = (Hashtable)GetStateValue(m_PARENTS_LIST);
            m_dbProdFamAndTable = (Hashtable)GetStateValue(m_PRODFAMANDTABLE);
            _bindForGrid = (bool)GetStateValue(m_BIND_FOR_GRID);

            _mainComponents = GetStateValue<IDictionary<string, IComponent>>("_mainComponents");
            return result;
        }

        /// <summary>
        /// Saves the hashtables, or any other objects in the object state.
        /// </summary>
        /// <param name="final">if <c>true</c> [final].</param>
        protected override void SaveStateSettings(bool final)
        {
            // Stores the assembly list, the table-to-component map filled by GetCompPK and the
            // main component instances, so that later requests can resolve types, keys and binds
            // without reloading them.
            base.SaveStateSettings(final);
            SaveStateValue(m_ASSEMBLY_LIST, m_Assemblies);
            SaveStateValue(m_PRODFAMANDTABLE, m_dbProdFamAndTable);
            SaveStateValue("_mainComponents", _mainComponents);
        }

        #endregion applet events

        #region control methods

        /// <summary>
        /// Handles an node expand event.
        /// </summary>
        /// <returns>Result of the operation.</returns>
        public Result OnExpandChild()
        {
            Result result = Result.Success;

            // The bind the editor opened with. AddTreeTypeNode clears it once its node is
            // selected, so expansions after that add children without selecting anything.
            string bind = (string)GetStateValue(m_BIND_TEMP);
            TreeSelectionState tss = (TreeSelectionState)GetControlValue(m_TreeId);
            if (tss != null)
            {
                // The action node is the node being expanded, and its id yields the type name and
                // the component moniker slot. The root id has no separators, so GetNodeType
                // returns it whole as "Root" and GetPartOfID returns empty, which sends the
                // expansion to the stored component moniker.
                string typeName = GetNodeType(tss.ActionNodeId);
                string moniker = GetPartOfID(tss.ActionNodeId, 3);
                if (typeName == "Root" && string.IsNullOrEmpty(moniker))
                {
                    moniker = GetStateValue(m_COMP_MONIKER) as string;
                    typeName = moniker;
                    if (string.IsNullOrEmpty(moniker))
                    {
                        result = new Result(-1, ResultSeverity.Fatal, "There are no components defined for this page.");
                        return result;
                    }
                }
                // GetObjectType searches Type.GetType and the recorded assemblies. PopulateTypes
                // then adds the child nodes as client commands under the expanded node. The
                // returned selection state replaces tss but is not used afterwards.
                Type t = null;
                result = GetObjectType(typeName, out t);
                if (result.IsSuccess)
                {
                    result = PopulateTypes(t, bind, tss.ActionNodeId, out tss, moniker);
                }
            }
            else
            {
                result = OpenMessageBox("Tree could not be found");
            }
            return result;
        }

        /// <summary>
        /// Picks the table key of the foreign key relation that links type t, or the child type of
        /// a collection, to its parent. Relations come from the component's GetFKRelationships
        /// method, searched up the base types. The first relation is taken when the type has a
        /// schema table. A later relation replaces it when its foreign key property is typed as
        /// parent or as a component. The scan stops at a property typed as parent or as a parent
        /// named in the applet's page extensions. Returns empty when there is no relation.
        /// </summary>
        private string GetFKRelationships(Type t, string parent, TreeSelectionState tss)
        {
            string relation = string.Empty;
            Type baseNode = NewChild(t, tss);
            MethodInfo mi = baseNode.GetMethod("GetFKRelationships");
            if (mi == null)
            {
                return GetFKRelationships(baseNode.BaseType, parent, tss);
            }
            RelationPool rp = new RelationPool();
            object[] pass = new object[] { rp };
            Result rslt = mi.Invoke(baseNode, pass) as Result;
            if (rslt.IsSuccess && rp.Count > 0)
            {
                // With several relations and no parent to choose by, the choice can only be
                // guessed, so it is logged as an error and the loop below keeps the first relation
                // or a component-typed one.
                if (rp.Count > 1 && string.IsNullOrEmpty(parent))
                {
                    ServerApplication.Log.Error("Cannot deduce correct foreign key relation for type " + t.FullName + ". Selecting the first relation or the Welririx relation.");
                }

                string parentPageName = (string)GetStateValue(m_PARENT_PAGE_NAME);
                string appletMoniker = (string)GetStateValue(m_APPLET_MONIKER);
                AgencyPageExtensionColl parentsChildrenColl = null;
                // Page extensions of the applet's parent page list the monikers that count as
                // parents. With no applet moniker, as in a component-moniker opening, the
                // collection stays null and only a match on the parent name can end the search.
                if (!string.IsNullOrWhiteSpace(appletMoniker))
                {
                    rslt = ServerApplication.GetPageExtensionCollection(Moniker.GetFamilyName(appletMoniker),
                      Moniker.GetCompName(appletMoniker), parentPageName, ref parentsChildrenColl);
                }

                foreach (DictionaryEntry de in rp)
                {
                    string toProdFamAndTable = ((CRelation)de.Value).ToProdFamAndTable;
                    SchemaColumn foreignKeyColumn = null;
                    // The schema table belongs to the component that holds the relations. Each
                    // relation's foreign key column in that table gives the type of the related
                    // property.
                    SchemaTable st = GetTheSchemaTable(baseNode, tss);
                    if (st != null)
                    {
                        Type type = GetObjectFromRelation(toProdFamAndTable, baseNode, st, out foreignKeyColumn);
                        if (string.IsNullOrEmpty(relation) ||
                          (type != null &&
                          (type.FullName == parent || typeof(IComponent).IsAssignableFrom(type))))
                        {
                            relation = toProdFamAndTable;
                            // Example: relations A and then B, where A's column is a plain value
                            // and B's column is a component that the page extensions list as a
                            // parent. A is taken first, then B replaces it and ends the loop, so
                            // B's table key is returned.
                            if (type != null && (type.FullName == parent || (parentsChildrenColl != null && parentsChildrenColl.List.Count > 0 && HasAgencyConfigLinkProperty(Moniker.GetMonikerName(type), parentsChildrenColl))))
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return relation;
        }

        /// <summary>
        /// True when any page extension names parentMoniker as its parent, compared without case. A
        /// null moniker never matches.
        /// </summary>
        private bool HasAgencyConfigLinkProperty(string parentMoniker, AgencyPageExtensionColl coll)
        {
            bool flag = false;
            foreach (AgencyPageExtension apx in coll)
            {
                if (parentMoniker != null && (parentMoniker.ToUpper() == apx.ParentMoniker.ToUpper()))
                {
                    flag = true;
                    break;
                }
            }
            return flag;
        }
        /// <summary>
        /// Turns a relation's table key into the key bind of a tree node for that table. GetCompPK
        /// records each table key with its component's moniker in m_dbProdFamAndTable. Every node
        /// id stored as a value in m_parents is tested for a top moniker ending in that moniker.
        /// When several match, the one met last in the Hashtable's unordered enumeration wins.
        /// Returns empty when the table was never recorded or no node matches.
        /// </summary>
        private string FindClosestMatch(string toProdFamAndTable)
        {
            string retVal = string.Empty;
            string compMoniker = (string)m_dbProdFamAndTable[toProdFamAndTable];
            if (!string.IsNullOrEmpty(compMoniker))
            {
                foreach (string key in m_parents.Keys)
                {
                    string moniker = GetMoniker((string)m_parents[key]);
                    if (moniker.EndsWith(compMoniker))
                    {
                        retVal = GetPKBind((string)m_parents[key]);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Builds the reverse bind for a node without a recorded parent. It resolves the moniker to
        /// a type, or to the child type of a collection, finds that type's foreign key relation
        /// with no preferred parent, and maps the relation's table back to a tree node's key bind.
        /// </summary>
        private string GetForeignKeySource(string moniker, TreeSelectionState tss)
        {
            Type t = NewChild(moniker, tss);
            string rel = GetFKRelationships(t, string.Empty, tss);
            return FindClosestMatch(rel);
        }

        /// <summary>
        /// Maps a collection type to the type of its children and returns any other type unchanged.
        /// The child is first looked up by the collection's moniker name with the last ten
        /// characters (the length of "Collection") removed, so "OrderCollection" looks up "Order".
        /// If that fails, the collection instance bound to the action node creates a child, and
        /// that child's runtime type is used. Null comes back when no instance is found.
        /// </summary>
        private System.Type NewChild(System.Type possibleCollectionType, TreeSelectionState tss)
        {
            Type baseNode = possibleCollectionType;
            if (typeof(IComponentCollection).IsAssignableFrom(possibleCollectionType))
            {
                string t = Moniker.GetMonikerName(possibleCollectionType);
                t = t.Substring(0, t.Length - "Collection".Length);
                Result rslt = ServerApplication.GetType(t, ref baseNode);
                if (rslt.HasFailed)
                {
                    IComponentCollection ico = (IComponentCollection)GetInstance(GetNodeBind(tss.ActionNodeId));
                    if (ico != null)
                    {
                        return ico.NewChild().GetType();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            return baseNode;
        }

        /// <summary>
        /// Resolves a moniker to a type, and for collections on to the child type. When the moniker
        /// is unknown, the child of the collection instance behind the action node's bind is used
        /// instead.
        /// </summary>
        private System.Type NewChild(string moniker, TreeSelectionState tss)
        {
            Type t = null;
            Result rslt = ServerApplication.GetType(moniker, ref t);
            if (rslt.HasFailed)
            {
                IComponentCollection ico = (IComponentCollection)GetInstance(GetNodeBind(tss.ActionNodeId));
                if (ico != null)
                {
                    return ico.NewChild().GetType();
                }
                else
                {
                    return null;
                }
            }
            return NewChild(t, tss);
        }

        /// <summary>
        /// Finds the column whose foreign key equals relation and returns the type of the component
        /// property named by that column's common id. col is set at every step, so after a failed
        /// search it holds the last column, or null for a table without columns, and the returned
        /// type is null.
        /// </summary>
        private Type GetObjectFromRelation(string relation, Type comp, SchemaTable table, out SchemaColumn col)
        {
            Type type = null;
            col = null;
            for (int i = 0; i < table.Columns.Count; i++)
            {
                col = table.Columns[i];
                if (relation == col.FKey)
                {
                    type = comp.GetProperty(col.CommonID).PropertyType;
                    break;
                }
            }
            return type;
        }

        /// <summary>
        /// Builds the filter bind of a grid bind in the form "column.key": the foreign key column
        /// of the node's component, followed by the key of the component it points to.
        /// </summary>
        private string GetForeignKeyDestination(string id, string bind, TreeSelectionState tss)
        {
            string retVal = string.Empty;
            string prefix = string.Empty;
            // Slot 3 holds the component moniker of the node. For a nested bind, the node's top
            // moniker is passed as the preferred parent to GetFKRelationships, where it is
            // compared with type full names.
            string type = GetPartOfID(id, 3);
            if (bind.Contains("."))
            {
                prefix = GetMoniker(id);
            }

            Type t = NewChild(type, tss);

            SchemaTable st = GetTheSchemaTable(t, tss);
            if (st != null)
            {
                SchemaColumn col = null;
                string relation = GetFKRelationships(t, prefix, tss);
                Type relType = GetObjectFromRelation(relation, t, st, out col);
                // col is the matched column only when a relation was found. With no match it is
                // the last column of the table, relType is null and no filter bind is built.
                string pk = col.CommonID;

                // Example: a column DeptId typed as a component whose single key is Id gives
                // "DeptId.Id". A column typed otherwise keeps its own common id, giving
                // "DeptId.DeptId", and the mismatch is logged. A related component with zero or
                // several keys makes GetCompPK return empty, so the result ends in a dot.
                if (typeof(IComponent).IsAssignableFrom(relType))
                {
                    pk = GetCompPK(relType, tss);
                }
                else
                {
                    ServerApplication.Log.ErrorFormat("Expecting foreignkey {0} of {1} to be a component but its {2}",
                        col.CommonID, type, relType == null ? "null" : relType.FullName);
                }
                retVal = relType == null ? retVal : col.CommonID + "." + pk;
            }
            return retVal;
        }

        #endregion

        #region round applet methods

        /// <summary>
        /// Returns the selected bind, its key bind and its reverse bind to the parent applet.
        /// </summary>
        /// <returns>Result of the operation.  Will contain any messages.</returns>
        public override Result DefaultSelectRule()
        {
            Result result = Result.Success;
            // close stays true unless the parent's check rejects the bind. A rejection shows its
            // message and leaves the window open for another choice.
            bool close = true;
            TreeSelectionState tss = (TreeSelectionState)GetControlValue(m_TreeId);
            bool showCheckbox = GetStateValue(m_SHOW_CHECKBOX) != null && (bool)GetStateValue(m_SHOW_CHECKBOX);
            bool hideGroupBox = GetStateValue(m_HIDE_GROUPBOX) == null || (bool)GetStateValue(m_HIDE_GROUPBOX);
            // Three modes are handled here. A selected node with nothing checked returns one bind.
            // Otherwise a visible group box returns the filter and output choices. Otherwise
            // checked nodes are returned when checkboxes are on. Any other case returns success
            // without closing.
            if (tss.SelectedNodeIds.Count > 0 && tss.CheckedNodeIds.Count == 0)
            {
                string oType = (string)GetStateValue(m_OBJ_TYPE);
                // The node's type letter must equal the required letter, unless any type is
                // accepted ("any" in any case) or the node is typed as the IAddress interface,
                // which PopulateType expands through its Address implementation.
                if (oType.ToLower() == "any" || oType == this.GetNodeOType(tss.SelectedNodeIds[0]) || this.GetNodeType(tss.SelectedNodeIds[0]).Equals("Welririx.Property.IAddress"))
                {
                    string selectedBind = this.GetSelectedBind(tss);

                    string sourceControl = (string)GetStateValue(m_SOURCE_CTRL);
                    string propName = (string)GetStateValue(m_PROP_NAME);
                    string defaultFilterBind = string.Empty;
                    string tssNode = tss.SelectedNodeIds[0];
                    // Slot 3 of a node id holds a component moniker only for nodes that stand for
                    // components. Grid binds on plain values therefore fall back to the node's own
                    // key bind from slot 5.
                    if (_bindForGrid && !string.IsNullOrEmpty(GetPartOfID(tssNode, 3)))
                    {
                        defaultFilterBind = GetForeignKeyDestination(tssNode, selectedBind, tss);
                    }
                    else
                    {
                        defaultFilterBind = GetPKBind(tssNode);
                    }

                    // A reverse bind is built only when there is a filter bind. A node added while
                    // expanding is a key in m_parents, so its parent's key bind is used. A top
                    // component node is stored under its component id instead, so its reverse bind
                    // is derived from the foreign key relation.
                    string defaultReverseBind = string.Empty;
                    if (defaultFilterBind != string.Empty)
                    {
                        if (m_parents.ContainsKey(tssNode))
                        {
                            string parentNodeId = m_parents[tssNode] as string;
                            defaultReverseBind = GetPKBind(parentNodeId);
                        }
                        else
                        {
                            string monk = this.GetMoniker(tssNode);
                            defaultReverseBind = GetForeignKeySource(monk, tss);
                        }
                    }

                    // The name is empty unless the opening overload gave one. In that case the
                    // parent's method gets the same arguments as UpdateBindAndType, and its result
                    // decides whether the window may close.
                    string checkReturnTypeDelegateMethodName = (string)GetStateValue(m_CHECK_RETURN_TYPE_DELEGATE_NAME);
                    if (checkReturnTypeDelegateMethodName.Length > 0)
                    {
                        result = CallEventProc(base.ParentDelegate.AppletID, base.ParentDelegate.Moniker, checkReturnTypeDelegateMethodName,
                                base.VContext.Data, null, base.VContext.Page, null,
                                 sourceControl, propName, selectedBind, GetMoniker(tss.ActionNodeId), GetNodeType(tss.ActionNodeId), defaultReverseBind, defaultFilterBind, this.GetPartOfID(tssNode, 6));
                        if (!result.IsSuccess)
                        {
                            close = false;
                            // Only the text after the first colon of the failure's description is
                            // shown. For example, "Check: wrong type" shows " wrong type". With no
                            // colon, IndexOf gives -1 and the whole text is shown.
                            string error = result.Description.Substring(result.Description.IndexOf(":") + 1);
                            result = OpenMessageBox(error);
                        }
                    }

                    if (result.IsSuccess)
                    {
                        if (close)
                        {
                            // The arguments are the source control and property saved at opening,
                            // the relative bind, the top moniker and type name of
                            // tss.ActionNodeId, the reverse and filter binds, and the selected
                            // node's column type from slot 6.
                            result = CloseModalView(base.ParentDelegate.AppletID, base.ParentDelegate.Moniker, "UpdateBindAndType",
                                      sourceControl, propName, selectedBind, GetMoniker(tss.ActionNodeId), GetNodeType(tss.ActionNodeId), defaultReverseBind, defaultFilterBind, GetPartOfID(tssNode, 6));
                        }
                    }
                }
                else
                {
                    string item = null;
                    // The type letters are P for primitive, C for collection and O (the default)
                    // for object, as produced by GetNodeOType(Type).
                    switch (oType)
                    {
                        case "P": item = "primitive (number, string, date, etc.)"; break;
                        case "C": item = "collection"; break;
                        default: item = "object"; break;
                    }
                    result = OpenMessageBox(string.Format("Target object of the bind must be a {0}", item));
                }
            }
            else if (!hideGroupBox)
            {
                // Group box mode. The chkFilter and chkOutput values are read only when the page
                // posted them, and Convert.ToBoolean treats a missing value as false. At least one
                // must be set before the choices and the tree selection are returned.
                object filter = null;
                object output = null;
                if (this.ControlValues.ContainsKey("chkFilter"))
                {
                    filter = this.ControlValues["chkFilter"];
                }

                if (this.ControlValues.ContainsKey("chkOutput"))
                {
                    output = this.ControlValues["chkOutput"];
                }

                if (!Convert.ToBoolean(filter) && !Convert.ToBoolean(output))
                {
                    return OpenMessageBox("Select at least one checkbox for filter properties or output columns.");
                }
                result = CloseModalView(filter, output, tss);
            }
            else if (showCheckbox && tss.CheckedNodeIds.Count > 0)
            {
                // Checkbox mode returns the whole selection state, checked ids included, for the
                // parent to read.
                result = CloseModalView(tss);
            }
            return result;
        }

        /// <summary>
        /// Link component to page
        /// </summary>
        /// <returns>Result of the operation.</returns>
        public Result OnLinkToPageClick()
        {
            Result result = Result.Success;

            string compMon = ((string)GetStateValue(m_APPLET_MONIKER)).ToString();
            string pageName = ((string)GetStateValue(m_PAGE_NAME)).ToString();

            IList<BusObjPageItem> busObjs;
            result = GetBusinessPageItem(compMon, pageName, out busObjs);
            if (result.IsSuccess)
            {
                foreach (BusObjPageItem pageItem in busObjs)
                {
                    // Each found page item gets the page name as its title before it is handed to
                    // the link applet, whose closing calls BusinessObjectLinkAppletClosed.
                    pageItem.PageTitle = ((string)GetStateValue(m_PAGE_NAME)).ToString();
                }

                result = CallChildApplet("Welririx.Core.AgencyUtils.LinkComponentToPageApplet", new EventDelegate(BusinessObjectLinkAppletClosed),
                      busObjs, compMon, false);
            }

            return result;
        }

        /// <summary>
        /// Callback for the LinkComponentToPageApplet closing.
        /// </summary>
        /// <param name="vals">Values passed back.</param>
        /// <returns>Result of the operation.</returns>
        public Result BusinessObjectLinkAppletClosed(params object[] vals)
        {
            // Only a reply with two or more values counts. Its first value is the linked component
            // moniker, and the component is added under the root node by a client command, with
            // the component part of the moniker as its name.
            Result result = Result.Success;
            if (vals.Length > 1)
            {
                string compMon = vals[0].ToString();
                result = AddComponentToTree(compMon, Moniker.GetCompName(compMon), "Root", null, compMon);
            }
            return result;
        }
        #endregion round applet methods

        #region private methods

        /// <summary>
        /// Returns the first segment of the parents bind, which is the component the bind starts
        /// from. "Emp.Dept.Head" gives "Emp", "Emp" gives itself, and null or empty gives null.
        /// </summary>
        private string GetParentComponent(string parentsBind)
        {
            string retVal = null;
            if (!string.IsNullOrEmpty(parentsBind))
            {
                if (parentsBind.IndexOf(".") > -1)
                {
                    retVal = parentsBind.Substring(0, parentsBind.IndexOf("."));
                }
                else
                {
                    retVal = parentsBind;
                }
            }
            return retVal;
        }

        private Result LoadBindTree()
        {
            Result result = Result.Success;
            string compId = string.Empty;
            string bind = (string)GetStateValue(m_BIND_TEMP);
            string pageName = (string)GetStateValue(m_PAGE_NAME);
            string parentsBind = (string)GetStateValue(m_PARENTS_BIND);
            bool isCompMon = (bool)GetStateValue(m_IS_COMP_MONIKER);
            bool showCheckbox = GetStateValue(m_SHOW_CHECKBOX) != null && (bool)GetStateValue(m_SHOW_CHECKBOX);
            Tree tree = (Tree)FindControl(m_TreeId);

            // Checkboxes are set from the stored flag before any node is added, and top nodes are
            // kept sorted by their text.
            tree.HasCheckboxes = showCheckbox;
            tree.RootNode.IsSortedByText = true;
            string actualCompId = GetParentComponent(parentsBind);
            // Component mode: the tree gets one top node for the component moniker, named after
            // the moniker's last segment, so "A.B.Emp" gives "Emp". With a parents bind, the tree
            // starts at the component the bind leads to instead.
            if (isCompMon)
            {
                compId = (string)GetStateValue(m_COMP_MONIKER);
                string name = compId.Substring(compId.LastIndexOf(".") + 1);
                if(actualCompId != null && actualCompId.Length > 0)
                {
                    result = LoadTreeForParentsBind(tree, compId, name, parentsBind, bind);
                }
                else
                {
                    result = LoadTreeForComponent(tree, compId, name, bind, compId);
                }

                tree.RootNode.DisplayText = "Component Bind Applet";
            }
            else
            {
                // Applet mode: top nodes come from the business objects listed for the applet's
                // page. The page extensions then add the child components configured for the
                // parent page.
                compId = (string)GetStateValue(m_APPLET_MONIKER);
                result = LoadTreeForApplet(tree, compId, pageName, bind, parentsBind); //tree only has applet node or component nodes from applet command line, so we need this line.

                tree.RootNode.DisplayText = compId;
                AgencyPageExtensionColl coll = null;
                // Code 44031 means the page or its component list was not found. Page extensions
                // can still provide components in that case, so loading goes on. The lookup's own
                // result does not replace the page's.
                if (result.IsSuccess || result.Code == 44031)
                {
                    string parentPageName = (string)GetStateValue(m_PARENT_PAGE_NAME);
                    ServerApplication.GetPageExtensionCollection(Moniker.GetFamilyName(compId), Moniker.GetCompName(compId), parentPageName, ref coll);
                    if (coll != null && coll.List.Count > 0)
                    {
                        // Any extension resets an earlier failure to success. Each child moniker
                        // gets its own top node, and the child whose component name matches the
                        // parents bind's first segment is opened at the bind's target. The first
                        // failing child stops the loop, and its result is returned.
                        result = Result.Success;
                        foreach (AgencyPageExtension apx in coll)
                        {
                            if (actualCompId != null && (actualCompId.ToUpper() == Moniker.GetCompName(apx.ChildMoniker).ToUpper()))
                            {
                                result = LoadTreeForParentsBind(tree, apx.ChildMoniker, Moniker.GetCompName(apx.ChildMoniker), parentsBind, bind);
                            }
                            else
                            {
                                result = LoadTreeForComponent(tree, apx.ChildMoniker, Moniker.GetCompName(apx.ChildMoniker), bind, apx.ChildMoniker);
                            }
                            if (!result.IsSuccess)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the applet's page and adds a top node for each business object, where the business
        /// objects map a component id to a moniker. With a parents bind, only the object whose id
        /// matches the bind's first segment, compared without case, is loaded. Every miss returns
        /// code 44031, which LoadBindTree lets page extensions recover from.
        /// </summary>
        private Result LoadTreeForApplet(Tree tree, string appletMoniker, string pageName, string bind, string parentsBind)
        {
            Result result = Result.Success;
            IList<BusObjPageItem> pageItems;
            result = GetBusinessPageItem(appletMoniker, pageName, out pageItems);
            if (result.IsSuccess && pageItems.Count > 0)
            {
                string actualCompId = GetParentComponent(parentsBind);
                if (actualCompId != null)
                {
                    bool found = false;
                    foreach (KeyValuePair<string, string> comp in pageItems[0].BusinessObjects)
                    {
                        if (comp.Key.ToUpper() == (actualCompId.ToUpper()))
                        {
                            found = true;
                            result = LoadTreeForParentsBind(tree, comp.Value, comp.Key, parentsBind, bind);
                        }
                    }
                    if (!found)
                    {
                        result = new Result(44031, ResultSeverity.Error, string.Format("The {0} component list id does not exist in the configuration file.", actualCompId));
                    }
                }
                else if (pageItems[0].BusinessObjects.Count > 0)
                {
                    result = LoadTreeForComponents(tree, pageItems[0].BusinessObjects, bind);
                }
                else
                {
                    result = new Result(44031, ResultSeverity.Error, "No business object definition was found in the content management file for this page");
                }
            }
            else
            {
                result = new Result(44031, ResultSeverity.Error, "Unable to locate the applet's page for correct binding information.");
            }
            return result;
        }

        /// <summary>
        /// Collects the applet's page whose name equals pageName, ignoring case, and stops at the
        /// first match. For a name ending in ASCX, pages whose user container or tab container uses
        /// that control are collected too and the search goes on, so several pages, or one page
        /// twice, can be listed. Callers use only the first. An empty list with success means no
        /// page matched.
        /// </summary>
        private Result GetBusinessPageItem(string appletMoniker, string pageName, out IList<BusObjPageItem> pageItems)
        {
            pageItems = new List<BusObjPageItem>();
            Result result = Result.Success;
            BusObjPageCollection pages = null;
            result = PageFinder.ReturnPagesForMoniker(base.VContext.Page, appletMoniker, out pages);
            if (result.IsSuccess && pages != null)
            {
                foreach (BusObjPageItem busObj in pages)
                {
                    if (busObj.PageName != null && (busObj.PageName.ToUpper() == pageName.ToUpper()))
                    {
                        pageItems.Add(busObj);
                        break;
                    }
                    else if (pageName.ToUpper().EndsWith("ASCX"))
                    {
                        foreach (UserContainerPageItem container in busObj.UserContainerItems)
                        {
                            if (container.UserControlName != null && (container.UserControlName.ToUpper() == pageName.ToUpper()))
                            {
                                pageItems.Add(busObj);
                                break;
                            }
                        }
                        foreach (TabContainerPageItem tabContainer in busObj.TabContainers)
                        {
                            if (tabContainer.UserControlName != null && (tabContainer.UserControlName.ToUpper() == pageName.ToUpper()))
                            {
                                pageItems.Add(busObj);
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        private Result LoadTreeForComponents(Tree tree, Dictionary<string, string> comps, string bind)
        {
            Result result = Result.Success;
            foreach (KeyValuePair<string, string> comp in comps)
            {
                // Each business object gets its own top node, keyed by its id and built from its
                // moniker. The first failure stops the loop and becomes the result.
                result = LoadTreeForComponent(tree, comp.Value, comp.Key, bind, comp.Value);
                if (result.HasFailed)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Property names never shown in the tree, matched by name alone whatever type declares
        /// them, plus any member that HasFormulaInvisible hides.
        /// </summary>
        private bool CanIgnore(PropertyInfo pi)
        {
            string[] arr =
              {
          "TableName"
          , "HasBeenDeleted"
          , "CheckForDuplicate"
          , "IsDirtyAndNotDeleted"
          , "Count"
          , "SystemLicense"
          , "SystemFlags"
          , "MonikerName"
          , "ModuleName"
          , "AssemblyName"
          , "ClassName"
          , "ComponentName"
          , "IsLoaded"
          , "IsDirty"
          , "AutoLoad"
          , "Children"
          , "PrimaryTableName"
          , "Row"
          , "IsCheckedOut"
          , "PrimaryKey"
          , "ProcessCollectionsRecursively"
          , "Undefined"
          , "Password"
          , "Item"
          , "Data"
          , "BatchFlags"
          , "GetHashCode"
          , "GetSchema"
          , "GetSchemaTable"
          , "GetTypeCode"
          , "IDColumns"
          , "IsEffective"
          , "IsNull"
          , "IsSynchronized"
          , "KeyColumns"
          , "Parent"
          , "PrettyName"
          , "SyncRoot"
          , "UnderlyingDataStore"
          , "IsNull"
          , "IsNullRec"
          , "IsNullRecOrEmpty"
          , "StateManager"
          };
            return arr.Contains(pi.Name) || this.HasFormulaInvisible(pi);
        }

        /// <summary>
        /// Method names never offered as binds, matched by name alone, plus any member that
        /// HasFormulaInvisible hides. PopulateType applies further filters on parameters and return
        /// types.
        /// </summary>
        private bool CanIgnore(MethodInfo method)
        {
            string[] arr =
              {
                                                    "Add"
                              , "BeginTransaction"
                              , "CheckAllRequired"
                              , "CheckBeforeAdd"
                              , "CheckBeforeUpdate"
                              , "CheckChildrenInDatabase"
                              , "CheckIn"
                              , "CheckInDatabase"
                              , "CheckOut"
                              , "CheckRequiredIDs"
                              , "Clear"
                              , "ClearComponentData"
                              , "CommitTransaction"
                              , "Delete"
                              , "GetIDValues"
                              , "GetKeyParameters"
                              , "GetProvider"
                              , "InitComponent"
                              , "Inquire"
                              , "Load"
                              , "LoadByID"
                              , "LoadByKey"
                              , "RollBackTransaction"
                              , "UndoCheckOut"
                              , "Update"
                              , "UpdateTransaction"
                              , "AddTransaction"
                              , "DeleteTransaction"
                              , "Logout"
                              , "NewChild"
                              , "GetEnumerator"
                              , "GetType"
                              , "ToString"
                            };
            return arr.Contains(method.Name) || this.HasFormulaInvisible(method);
        }

        /// <summary>
        /// True when the member or type carries a ClientVisibility attribute with the Invisible
        /// option, or when a property or method has one of the names below. Types are judged by the
        /// attribute alone.
        /// </summary>
        private bool HasFormulaInvisible(ICustomAttributeProvider provider)
        {
            bool retVal = false;

            string[] arrMethodFields =
              {
                 "GetSchema"
              ,  "GetHashCode"
              ,  "GetSchemaTable"
              ,  "GetTheSchemaTable"
              ,  "IsNull"
              ,  "IsDirty"
              ,  "UnderlyingDataSore"
              ,  "ProviderName"
              ,  "MaxCollectionRecords"
            };

            ClientVisibility attr = MethodSet.GetTypeAttribute<ClientVisibility>(provider, true);
            if (attr != null && attr.IsOptionSet(ClientVisibility.VisibilityLevel.Invisible))
            {
                retVal = true;
            }

            if (provider is PropertyInfo)
            {
                PropertyInfo pi = provider as PropertyInfo;

                if (arrMethodFields.Contains(pi.Name))
                {
                    retVal = true;
                }
            }
            if (provider is MethodInfo)
            {
                MethodInfo mi = provider as MethodInfo;

                if (arrMethodFields.Contains(mi.Name))
                {
                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Adds one top node for a component moniker. The moniker's assembly is loaded and its
        /// class found. A hidden class adds nothing and still succeeds; only a class missing from
        /// the assembly is an error. The component instance is kept in _mainComponents under compId
        /// for GetInstance, and the first instance stored for an id stays.
        /// </summary>
        private Result LoadTreeForComponent(Tree tree, string compMon, string compId, string bind, string mon)
        {
            Result result = Result.Success;
            Moniker m = null;
            result = ServerApplication.GetMoniker(compMon, false, ref m);
            if (result.IsSuccess)
            {
                result = ServerApplication.LoadMonikerAssembly(m);
                if (result.IsSuccess)
                {
                    string className = m.Namespace + "." + m.ClassName;
                    Type baseNode = m.Assembly.GetType(className);
                    if (baseNode != null && !this.HasFormulaInvisible(baseNode))
                    {
                        var comp = ServerApplication.NewComponent(compMon, this.CurrentUser);
                        if (!_mainComponents.ContainsKey(compId))
                        {
                            _mainComponents.Add(compId, comp);
                        }
                        string pk = GetCompPK(m, null);
                        string colType = " ";
                        // When the editor asks for a collection, the top node is marked C whatever
                        // its type, so it passes DefaultSelectRule's letter check. Its bind slot
                        // is the component id and its column type is blank.
                        bool isCollection = GetStateValue<string>(m_OBJ_TYPE) == "C";
                        TreeNodeWeb tnw = new TreeNodeWeb(SetNodeId(baseNode, compId, mon, pk, m.MonikerName, colType, isCollection), compId);
                        tnw.IsSortedByText = true;  // could be done interface wide.
                        using (WelririxCXDReader cxdr = new WelririxCXDReader())
                        {
                            tnw.ToolTip = cxdr.GetDescForMember(baseNode, string.Empty);
                        }

                        // m_parents maps the component id to this node's own id. FindClosestMatch
                        // reads that value's moniker, while DefaultSelectRule's lookup by node id
                        // does not find top nodes. Hashtable.Add throws on a repeated key, so each
                        // component id can be loaded once per editor.
                        m_parents.Add(compId, tnw.NodeId);
                        if (typeof(IComponentCollection).IsAssignableFrom(baseNode))
                        {
                            tnw.IconUrl = "typecollection";
                        }
                        else
                        {
                            tnw.IconUrl = "page";
                        }

                        tree.RootNode.Children.Add(tnw);
                        // When the opening bind starts at this component, the node opens and its
                        // children are populated now. This continues down the bind's path through
                        // AddTreeTypeNode until the bound member is selected.
                        if (bind != null)
                        {
                            if (bind.StartsWith(compId + ".") || bind == compId)
                            {
                                tnw.IsInitiallyExpanded = true;
                                TreeSelectionState tss;
                                result = PopulateTypes(baseNode, bind, tnw.NodeId, out tss, mon);
                            }
                        }

                        if (result.IsSuccess)
                        {
                            // Assemblies met here are recorded so that GetObjectType can find the
                            // type names of later expansions.
                            if (!m_Assemblies.Contains(m.Assembly.FullName))
                            {
                                m_Assemblies.Add(m.Assembly.FullName, m.Assembly);
                            }
                        }
                    }
                    else
                    {
                        if (baseNode == null)
                        {
                            result = new Result("BindEditorApplet.LoadTreeForComponent", -1, ResultSeverity.Fatal, "Could not get the '" + className + "' component from assembly '" + m.Assembly.FullName + "' make sure component exists.");
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Like LoadTreeForComponent, but used after the tree exists. The node reaches the client
        /// as a command under parentNodeId, and nothing is stored in _mainComponents or m_parents.
        /// The type letter follows the type, and a hidden or missing class adds nothing and returns
        /// success.
        /// </summary>
        private Result AddComponentToTree(string compMon, string compId, string parentNodeId, string bind, string mon)
        {
            Result result = Result.Success;
            Moniker m = null;
            result = ServerApplication.GetMoniker(compMon, false, ref m);
            if (result.IsSuccess)
            {
                result = ServerApplication.LoadMonikerAssembly(m);
                if (result.IsSuccess)
                {
                    string className = m.Namespace + "." + m.ClassName;
                    Type baseNode = m.Assembly.GetType(className);
                    if (baseNode != null && !this.HasFormulaInvisible(baseNode))
                    {
                        string pk = GetCompPK(m, null);
                        TreeNodeWeb tnw = new TreeNodeWeb(SetNodeId(baseNode, compId, mon, pk, m.MonikerName, " ", false), compId);
                        tnw.IsSortedByText = true;
                        using (WelririxCXDReader cxdr = new WelririxCXDReader())
                        {
                            tnw.ToolTip = cxdr.GetDescForMember(baseNode, string.Empty);
                        }

                        if (typeof(IComponentCollection).IsAssignableFrom(baseNode))
                        {
                            tnw.IconUrl = "typecollection";
                        }
                        else
                        {
                            tnw.IconUrl = "page";
                        }

                        Page.AddCommand(new CmdAddTreeNode(m_TreeId, parentNodeId, tnw, true));
                        if (bind != null)
                        {
                            if (bind.StartsWith(compId + ".") || bind == compId)
                            {
                                tnw.IsInitiallyExpanded = true;
                                TreeSelectionState tss;
                                result = PopulateTypes(baseNode, bind, tnw.NodeId, out tss, this.GetMoniker(tnw.NodeId));
                            }
                        }
                        if (result.IsSuccess)
                        {
                            if (!m_Assemblies.Contains(m.Assembly.FullName))
                            {
                                m_Assemblies.Add(m.Assembly.FullName, m.Assembly);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Roots the tree at the component a parents bind leads to. The first segment's component
        /// is created from compMon, and each later segment is read as a property. compId always
        /// takes the segment name, but the component only moves on when the property is a
        /// component. Example: "Emp.Dept" with the child bind "Name" roots the tree at the Dept
        /// component under id "Dept".
        /// </summary>
        private Result LoadTreeForParentsBind(Tree tree, string compMon, string compId, string parentsBind, string childsBind)
        {
            Result result = Result.Success;
            string[] parents = parentsBind.Split(new char[] { '.' });
            var comp = ServerApplication.NewComponent(compMon, null, base.VContext.CurrentUser);
            // Collections are kept out of _mainComponents. Plain components are stored under the
            // first segment's id, which GetInstance uses to resolve dotted binds.
            if (!_mainComponents.ContainsKey(compId) && !(comp is IComponentCollection))
            {
                _mainComponents.Add(compId, comp);
            }
            if (parents.Length > 1)
            {
                for (int i = 1; i < parents.Length; i++)
                {
                    compId = parents[i];
                    if (comp.GetProperty(compId) is IComponent)
                    {
                        comp = (IComponent)comp.GetProperty(compId);
                    }
                }
            }
            string moniker = null;
            // For a collection, the tree shows its child component. The moniker comes from the
            // child list moniker of the two known collection bases, or from the collection's own
            // moniker otherwise.
            if (comp is IComponentCollection)
            {
                if (comp is ComponentCollection)
                {
                    moniker = ((ComponentCollection)comp).ChildListCompMoniker;
                }
                else if (comp is ComponentCodeCollection)
                {
                    moniker = ((ComponentCodeCollection)comp).ChildListCompMoniker;
                }
                else
                {
                    moniker = comp.MonikerName;
                }
            }
            else
            {
                moniker = comp.MonikerName;
            }
            if (childsBind != null && childsBind.Length > 0)
            {
                // The child bind is made relative to the new root: "Name" becomes "Dept.Name" when
                // the chain ended at Dept, so LoadTreeForComponent sees it as starting at this
                // component and pre-expands toward it.
                childsBind = compId + "." + childsBind;
            }
            result = LoadTreeForComponent(tree, moniker, compId, childsBind, moniker);
            return result;
        }


        private string GetCorrectMoniker(string oldMoniker, Type type)
        {
            string newMoniker = oldMoniker;
            // Code and employee components are rooted at the opening moniker rather than at their
            // own. When that moniker cannot be loaded, the parents bind's main component is used, or
            // their own moniker.
            if (typeof(IComponentCode).IsAssignableFrom(type) || typeof(IEmployee).IsAssignableFrom(type))
            {
                bool isCompMon = (bool)GetStateValue(m_IS_COMP_MONIKER);

                if (!isCompMon)
                {
                    newMoniker = (string)GetStateValue(m_APPLET_MONIKER);
                }
                else
                {
                    newMoniker = (string)GetStateValue(m_COMP_MONIKER);
                }
                Moniker mon = null;

                // The lookup's returned result is not consulted; only a null moniker leads to the
                // fallback below.
                ServerApplication.MonkConfig.LoadMoniker(newMoniker, true, ref mon);

                if (mon == null) //if applet monk cannot be retrieved do not change moniker.
                {
                    string parentsBind = this.GetStateValue<string>(m_PARENTS_BIND);
                    string baseComp = GetParentComponent(parentsBind);
                    if (baseComp != null && this._mainComponents.ContainsKey(baseComp))
                    {
                        newMoniker = this._mainComponents[baseComp].MonikerName;
                    }
                    else
                    {
                        newMoniker = oldMoniker;
                    }
                }
            }
            return newMoniker;
        }

        /// <summary>
        /// Adds one member node under the action node and, when the member lies on the opening
        /// bind's path, expands or selects it. nodeBind extends the action node's bind by the
        /// member name, so "Emp.Dept" and "Head" give "Emp.Dept.Head".
        /// </summary>
        private Result AddTreeTypeNode(TreeSelectionState tss, string text, Type nodeType, string bind, string mon, Type parentType, string colType)
        {
            Result result = Result.Success;

            // Missing flags default as in InitialLoad: non-database properties load and checkboxes
            // stay off. The base-component flag is cast directly and relies on
            // SaveVariablesInState having written it.
            bool ldNonDBProps = GetStateValue(m_LOAD_NONDB_PROPS) == null || (bool)GetStateValue(m_LOAD_NONDB_PROPS);
            bool showBaseCompForColl = (bool)GetStateValue(m_SHOW_BASECOMP_FORCOLL);
            bool showCheckbox = GetStateValue(m_SHOW_CHECKBOX) != null && (bool)GetStateValue(m_SHOW_CHECKBOX);
            string oType = (string)GetStateValue(m_OBJ_TYPE);
            string nodeOType = GetNodeOType(nodeType);
            bool selected = false;
            string nodeBind = string.Concat(this.GetNodeBind(tss.ActionNodeId), '.', text);
            string pk = string.Empty;
            string bindMoniker = string.Empty;

            if (typeof(IComponent).IsAssignableFrom(nodeType))
            {
                // With non-database properties excluded, a component member whose type has a
                // Parent property is dropped without error when the parent's table has no column
                // of that name. The member is kept only when the parent is a plain component that
                // reports a child collection table for it.
                if (!ldNonDBProps)
                {
                    var prop = nodeType.GetProperty("Parent");
                    SchemaTable st = null;
                    if (prop != null)
                    {
                        st = GetTheSchemaTable(parentType, tss);
                        if (st != null)
                        {
                            if (!st.Columns.ContainsCommonId(text))
                            {
                                if (!typeof(IComponentCollection).IsAssignableFrom(parentType))
                                {
                                    object answer = GetTableNameOfChildCollection(parentType, text, tss);
                                    if (answer == null)
                                    {
                                        return result;
                                    }
                                }
                                else
                                {
                                    return result;
                                }
                            }
                        }
                    }
                }

                // Component nodes carry their key and moniker in the id. Code and employee
                // components get the opening moniker as their top moniker through
                // GetCorrectMoniker.
                pk = GetCompPK(nodeType, tss);
                bindMoniker = Moniker.GetMonikerName(nodeType);
                mon = this.GetCorrectMoniker(mon, nodeType);
                // With collections shown as their base component, the node takes the child type
                // found by the moniker minus "Collection". It then expands to the child's members
                // and gets the child's type letter.
                if (showBaseCompForColl && typeof(IComponentCollection).IsAssignableFrom(nodeType))
                {
                    bindMoniker = bindMoniker.Substring(0, bindMoniker.Length - "Collection".Length);
                    mon = bindMoniker;
                    result = ServerApplication.GetType(mon, ref nodeType);
                }
            }
            string nodeId = SetNodeId(nodeType, nodeBind, mon, pk, bindMoniker, colType);
            TreeNodeWeb tnw = new TreeNodeWeb(nodeId, text);
            using (WelririxCXDReader cxdr = new WelririxCXDReader())
            {
                tnw.ToolTip = cxdr.GetDescForMember(parentType, text);
            }
            // A checkbox is offered only on nodes whose letter equals the required type letter.
            // Primitive and string nodes are leaves.
            tnw.HasCheckBox = showCheckbox && oType.Equals(nodeOType);
            tnw.MightHaveChildren = !TypeIsPrimitive(nodeType);
            m_parents.Add(tnw.NodeId, tss.ActionNodeId); //add new node and its parent to the list of parents so that we may know the parent's moniker later on when needed.
            tnw.IsSortedByText = true;
            switch (nodeType.FullName)
            {
                case ("System.String"):
                    tnw.IconUrl = "typestring";
                    break;
                case ("System.Boolean"):
                    tnw.IconUrl = "typebool";
                    break;
                case ("System.Int32"):
                case ("System.Int16"):
                case ("System.Int64"):
                case ("System.Decimal"):
                case ("System.Double"):
                case ("System.Single"):
                    tnw.IconUrl = "typenumber";
                    break;
                case ("System.DateTime"):
                    tnw.IconUrl = "typedate";
                    break;
                default:
                    if (typeof(IComponentCollection).IsAssignableFrom(nodeType))
                    {
                        tnw.IconUrl = "typecollection";
                    }
                    else
                    {
                        tnw.IconUrl = "page";
                    }
                    break;
            }
            // The node reaches the client as a command under the action node. Expansion and
            // selection below run only if that command was accepted.
            result = base.Page.AddCommand(new CmdAddTreeNode(m_TreeId, tss.ActionNodeId, tnw));

            if (result.IsSuccess)
            {
                if (bind != null)
                {
                    // A node whose bind equals the opening bind exactly is selected, and BIND_TEMP
                    // is cleared so later expansions do not select again. The focus command
                    // follows only in that case.
                    if (bind.EndsWith("." + text))
                    {
                        if (bind.Equals(this.GetNodeBind(tnw.NodeId)))
                        {
                            tss.SelectedNodeIds.Add(tnw.NodeId);
                            selected = true;
                            this.ClearStateValue(m_BIND_TEMP);
                        }
                    }
                    else
                    {
                        // A member named inside the bind's path is opened at once.
                        // _initialSectionLastIndex only grows, so each step must find its name
                        // further right. For "Emp.Dept.Head.Name", "Dept" is found at 3 and "Head"
                        // at 8, while a name matching an earlier position is not opened.
                        int lastIndex = bind.IndexOf("." + text + ".");
                        if (lastIndex > -1 && _initialSectionLastIndex < lastIndex)
                        {
                            _initialSectionLastIndex = lastIndex;
                            tnw.IsInitiallyExpanded = true;
                            result = PopulateTypes(nodeType, bind, tnw.NodeId, out tss, mon);
                        }
                    }
                }
                if (selected)
                {
                    if (result.IsSuccess)
                    {
                        result = base.Page.AddCommand(new CmdTreeSetFocusNode(m_TreeId, tnw.NodeId));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Adds a node that is always shown open, with no checkbox and no selection along the
        /// opening bind. PopulateTypes uses it for the SearchItem node of a collection.
        /// </summary>
        private Result AddTreeTypeNode(TreeSelectionState tss, string text, Type nodeType, string mon, Type parentType)
        {
            Result result = Result.Success;
            string nodeBind = this.GetNodeBind(tss.ActionNodeId) + "." + text;
            string compMoniker = string.Empty;
            string pk = string.Empty;
            if (nodeType != null)
            {
                if (typeof(IComponent).IsAssignableFrom(nodeType))
                {
                    pk = GetCompPK(nodeType, tss);
                    compMoniker = Moniker.GetMonikerName(nodeType);
                    mon = this.GetCorrectMoniker(mon, nodeType);
                }
            }
            // For SearchItem, the component slot takes the value passed as mon: the collection's
            // type name from PopulateTypes, or GetCorrectMoniker's moniker for code and employee
            // children. The top moniker becomes the action node's own.
            if (text == "SearchItem")
            {
                compMoniker = mon;
                mon = GetMoniker(tss.ActionNodeId);
            }
            TreeNodeWeb tnw = new TreeNodeWeb(SetNodeId(nodeType, nodeBind, mon, pk, compMoniker, " ", false), text);
            tnw.MightHaveChildren = !TypeIsPrimitive(nodeType);
            tnw.IsSortedByText = true;
            tnw.IsInitiallyExpanded = true;
            using (WelririxCXDReader cxdr = new WelririxCXDReader())
            {
                tnw.ToolTip = cxdr.GetDescForMember(parentType, text);
            }

            if (text == "SearchItem")
            {
                tnw.IconUrl = "typecollection";
            }
            else
            {
                switch (nodeType.FullName)
                {
                    case ("System.String"):
                        tnw.IconUrl = "typestring";
                        break;
                    case ("System.Boolean"):
                        tnw.IconUrl = "typebool";
                        break;
                    case ("System.Int32"):
                    case ("System.Int16"):
                    case ("System.Int64"):
                    case ("System.Decimal"):
                    case ("System.Double"):
                    case ("System.Single"):
                        tnw.IconUrl = "typenumber";
                        break;
                    case ("System.DateTime"):
                        tnw.IconUrl = "typedate";
                        break;
                    default:
                        if (typeof(IComponentCollection).IsAssignableFrom(nodeType))
                        {
                            tnw.IconUrl = "typecollection";
                        }
                        else
                        {
                            tnw.IconUrl = "page";
                        }
                        break;
                }
            }
            result += base.Page.AddCommand(new CmdAddTreeNode(m_TreeId, tss.ActionNodeId, tnw));
            return result;
        }

        /// <summary>
        /// Packs a node's data into its id, with parts joined by the "-_-" separator: type letter,
        /// type full name, top moniker, component moniker, top moniker plus key, bind plus key,
        /// column type, and the bind last. Example: letter O, type T, top moniker M, component
        /// moniker D, key Id, bind "Emp.Dept" and a blank column give
        /// "O-_-T-_-M-_-D-_-M.Id-_-Emp.Dept.Id-_- -_-Emp.Dept".
        /// </summary>
        private string SetNodeId(Type t, string bind, string topMon, string pk, string compMon, string columnType, bool isCollection = false)
        {
            string type = isCollection ? "C" : this.GetNodeOType(t);
            return string.Format("{1}{0}{2}{0}{3}{0}{6}{0}{3}.{5}{0}{4}.{5}{0}{7}{0}{4}", m_TypeDecorator, type, t.FullName, topMon, bind, pk, compMon, columnType);
        }

        /// <summary>
        /// P for value types and strings, C for component collections, O for anything else.
        /// DefaultSelectRule compares this letter with the required object type.
        /// </summary>
        private string GetNodeOType(Type nodeType)
        {
            string type = null;
            if (this.TypeIsPrimitive(nodeType))
            {
                type = "P";
            }
            else if (typeof(IComponentCollection).IsAssignableFrom(nodeType))
            {
                type = "C";
            }
            else
            {
                type = "O";
            }
            return type;
        }

        /// <summary>
        /// Returns the text between the first two separators, which is the type full name. An id
        /// without separators comes back whole, which is how the root id "Root" is recognised.
        /// </summary>
        private string GetNodeType(string id)
        {
            string retVal = id;
            if (retVal != null && retVal.Length > 0)
            {
                int index = retVal.IndexOf(m_TypeDecorator);
                if (index > -1)
                {
                    int nextIndex = retVal.IndexOf(m_TypeDecorator, index + 1);
                    if (nextIndex > -1)
                    {
                        retVal = retVal.Substring(index + m_TypeDecorator.Length, nextIndex - index - m_TypeDecorator.Length);
                    }
                    else
                    {
                        retVal = retVal.Substring(index + m_TypeDecorator.Length);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns the common id of the schema table's single primary key column. It also records
        /// the table as "family.tableName" mapped to "family.commonId" for FindClosestMatch; for
        /// example, family F, table T_EMP and common id Emp give F.T_EMP mapped to F.Emp. With no
        /// schema table the result is empty, and with zero or several key columns it is empty too
        /// and an entry is logged.
        /// </summary>
        private string GetCompPK(Type comp, TreeSelectionState tss)
        {
            string pk = string.Empty;
            SchemaTable st = GetTheSchemaTable(comp, tss);
            if (st != null)
            {
                if (st.PrimaryKeyColl.Count == 1)
                {
                    SchemaColumn col = st.Columns.GetByName((string)st.PrimaryKeyColl[0]);
                    pk = col.CommonID;
                    m_dbProdFamAndTable[st.ProductFamily + "." + st.Name] = st.ProductFamily + "." + st.CommonID;
                }
                else
                {
                    ServerApplication.LogEntry(ResultSeverity.Severe, "A component with two or more primary keys has been selected for the grid.  Grids don't support components with more than one primary key.  Selecting the first primary key");
                }
            }
            return pk;
        }

        /// <summary>
        /// Resolves the moniker's type, ignoring the lookup's result, and takes the key of that
        /// type.
        /// </summary>
        private string GetCompPK(Moniker m, TreeSelectionState tss)
        {
            Type baseNode = null;
            ServerApplication.GetType(m.MonikerName, ref baseNode);
            return this.GetCompPK(baseNode, tss);
        }

        /// <summary>
        /// Slot 5, the bind plus key, such as "Emp.Dept.Id". Null or empty ids are returned
        /// unchanged.
        /// </summary>
        private string GetPKBind(string id)
        {
            string retVal = id;
            if (retVal != null && retVal.Length > 0)
            {
                retVal = GetPartOfID(id, 5);
            }

            return retVal;
        }

        /// <summary>
        /// Splits on the separator and returns the part at index. A missing part is logged and
        /// gives empty, as does a null or empty id.
        /// </summary>
        private string GetPartOfID(string id, int index)
        {
            string retVal = string.Empty;
            if (id != null && id.Length > 0)
            {
                string[] arr = id.Split(new string[] { m_TypeDecorator }, StringSplitOptions.None);

                if (arr.Length > index)
                {
                    retVal = arr[index];
                }
                else
                {
                    ServerApplication.LogEntry("BindEditorApplet.GetPartOfID", ResultSeverity.Error, -1, "Trying to get part of node ID [" + id + "] with index [" + index + "] but could not.");
                }
            }
            return retVal;
        }

        /// <summary>
        /// Slot 4, the top moniker plus key.
        /// </summary>
        private string GetCompPK(string id)
        {
            string retVal = id;
            if (retVal != null && retVal.Length > 0)
            {
                retVal = GetPartOfID(id, 4);
            }
            return retVal;
        }

        /// <summary>
        /// The text after the last separator, which is the node's bind. An id without separators is
        /// returned whole.
        /// </summary>
        private string GetNodeBind(string id)
        {
            string retVal = id;
            if (retVal != null && retVal.Length > 0)
            {
                int index = retVal.LastIndexOf(m_TypeDecorator);
                if (index > -1)
                {
                    retVal = retVal.Substring(index + m_TypeDecorator.Length);
                }
            }
            return retVal;
        }

        /// <summary>
        /// The first character of the id, which is the type letter. For an id without separators,
        /// such as "Root", it is simply the first letter.
        /// </summary>
        private string GetNodeOType(string id)
        {
            string retVal = id;
            if (retVal != null && retVal.Length > 0)
            {
                retVal = retVal.Substring(0, 1);
            }
            return retVal;
        }

        /// <summary>
        /// Gets the bind of the selected node in the tree, made relative
        /// to the last component of the parents bind.
        /// </summary>
        /// <returns>The selected bind.</returns>
        private string GetSelectedBind(TreeSelectionState tss)
        {
            // Example: the parents bind "Emp.Dept" and the node bind "Dept.Name" give "Name". A
            // node bind without a dot is returned unchanged.
            string selectedBind = this.GetNodeBind(tss.SelectedNodeIds[0]);
            string parentsBind = (string)GetStateValue(m_PARENTS_BIND);
            if (parentsBind != null && parentsBind.Length > 0 && selectedBind != null && selectedBind.Length > 0 && selectedBind.IndexOf(".") != -1)
            {
                string actualCompId = parentsBind;
                if (parentsBind.IndexOf(".") > -1)
                {
                    actualCompId = parentsBind.Substring(parentsBind.LastIndexOf(".") + 1);
                }
                if (selectedBind.ToUpper().StartsWith(actualCompId.ToUpper()))
                {
                    selectedBind = selectedBind.Substring(selectedBind.IndexOf(".") + 1);
                }
            }
            return selectedBind;
        }

        /// <summary>
        /// Save the variables passed into the applet to ASP.Net state for use in later method calls.
        /// </summary>
        /// <param name="bind">Applet bind control expression</param>
        /// <param name="obType">Object type that the selected node must have</param>
        private void SaveVariablesInState(string bind, string moniker, bool isCompMon, string propName,
          string obType, string pageName, string parentPageName, string parentsBind, bool hideGroupBox, bool loadCompMethods, bool showTreeNodeCheckBox, bool loadNonDBProps, bool showBaseCompForColl, bool bindForGrid, bool hidePageLink, bool showSearchItemNode)
        {
            // The marker "No Bind" means there is no current bind, so nothing is pre-selected.
            if (bind == "No Bind")
            {
                bind = null;
            }
            // Only one of the two monikers is stored, and which one tells later methods the mode.
            // The hide-page-link value written for component monikers is replaced just below by
            // hidePageLink, and InitialLoad hides the link for component monikers anyway.
            if (!isCompMon)
            {
                SaveStateValue(m_APPLET_MONIKER, moniker);
            }
            else
            {
                SaveStateValue(m_HIDE_PAGELINK, true);
                SaveStateValue(m_COMP_MONIKER, moniker);
            }
            SaveStateValue(m_HIDE_GROUPBOX, hideGroupBox);
            SaveStateValue(m_HIDE_PAGELINK, hidePageLink);
            SaveStateValue(m_LOAD_COMP_METHODS, loadCompMethods);
            SaveStateValue(m_SHOW_CHECKBOX, showTreeNodeCheckBox);
            SaveStateValue(m_LOAD_NONDB_PROPS, loadNonDBProps);
            SaveStateValue(m_SHOW_BASECOMP_FORCOLL, showBaseCompForColl);
            SaveStateValue(m_BIND_TEMP, bind);
            // The source id of the control that opened the editor is stored, and DefaultSelectRule
            // passes it back so the parent knows which control the bind is for.
            SaveStateValue(m_SOURCE_CTRL, base.VContext.SourceID);
            SaveStateValue(m_PROP_NAME, propName);
            SaveStateValue(m_OBJ_TYPE, obType);
            SaveStateValue(m_IS_COMP_MONIKER, isCompMon);
            SaveStateValue(m_PAGE_NAME, pageName);
            SaveStateValue(m_PARENT_PAGE_NAME, parentPageName);
            SaveStateValue(m_PARENTS_BIND, parentsBind);
            // The field tables go into state here so that RetrieveStateSettings finds them on the
            // next request.
            SaveStateValue(m_PARENTS_LIST, m_parents);
            SaveStateValue(m_PRODFAMANDTABLE, m_dbProdFamAndTable);
            // Reset to empty on every opening. The overload that takes a delegate name writes it
            // afterwards.
            SaveStateValue(m_CHECK_RETURN_TYPE_DELEGATE_NAME, string.Empty);
            SaveStateValue(m_BIND_FOR_GRID, bindForGrid);
            SaveStateValue(m_SHOW_SEARCH_ITEM, showSearchItemNode);
        }

        /// <summary>
        /// Adds the children of a node of type baseNode as client commands under parentNode. A
        /// fresh selection state is returned so that AddTreeTypeNode can record the node it
        /// selects. A collection adds at most a SearchItem node, and other types list their own
        /// members. Then each interface of the type adds the members not yet in items, a name set
        /// shared by the whole call.
        /// </summary>
        private Result PopulateTypes(Type baseNode, string defaultBind, string parentNode, out TreeSelectionState tss, string mon)
        {
            Hashtable items = new Hashtable();
            tss = new TreeSelectionState();
            tss.ActionNodeId = parentNode;

            Result result = Result.Success;
            if (!this.HasFormulaInvisible(baseNode))
            {
                Type type = baseNode;
                if (typeof(IComponentCollection).IsAssignableFrom(baseNode))
                {
                    string text = "SearchItem";
                    // The SearchItem node needs the flag, a child type that is found and visible,
                    // and base-component display turned off.
                    if (this.GetStateValue<bool>(m_SHOW_SEARCH_ITEM))
                    {
                        string m = baseNode.FullName;
                        bool showBaseCompForColl = (bool)GetStateValue(m_SHOW_BASECOMP_FORCOLL);
                        type = this.NewChild(type, tss);
                        if (type != null && !this.HasFormulaInvisible(type) && !showBaseCompForColl)
                        {
                            result = AddTreeTypeNode(tss, text, type, m, baseNode);
                        }
                    }
                }
                else
                {
                    result = PopulateType(baseNode, tss, defaultBind, items, null);
                }
                // Interfaces are walked for collections too, so their interface members appear
                // next to the SearchItem node.
                result += PopulateFromInterfaces(baseNode, tss, defaultBind, items, baseNode);
            }
            return result;
        }

        /// <summary>
        /// Walks the interfaces depth first, adding each interface's members with baseNode as the
        /// fallback for the schema table. GetInterfaces already lists inherited interfaces, so the
        /// recursion can visit some twice, and the shared items set keeps each name to one node.
        /// Stops at the first failure.
        /// </summary>
        private Result PopulateFromInterfaces(Type type, TreeSelectionState tss, string defaultBind, Hashtable items, Type baseNode)
        {
            Result result = Result.Success;
            Type[] itypes = type.GetInterfaces();
            if (itypes != null)
            {
                foreach (Type iType in itypes)
                {
                    result = this.PopulateType(iType, tss, defaultBind, items, baseNode);
                    if (result.HasFailed)
                    {
                        break;
                    }
                    result += this.PopulateFromInterfaces(iType, tss, defaultBind, items, baseNode);
                    if (result.HasFailed)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a component without a data provider from the type's moniker name. A failure,
        /// including a MissingMethodException, falls back to the instance behind the action node's
        /// bind.
        /// </summary>
        private IComponent GetInstance(System.Type type, TreeSelectionState tss)
        {
            string monikerName = Moniker.GetMonikerName(type);
            IComponent rv = null;
            Result result = Result.Success;
            try
            {
                result = ServerApplication.NewProviderlessComponent(monikerName, ref rv);
            }
            catch (MissingMethodException mme)
            {
                result = new Result(-1, ResultSeverity.Error, mme);
            }
            if (result.HasFailed)
            {
                rv = this.GetInstance(this.GetNodeBind(tss.ActionNodeId));
            }
            return rv;
        }

        /// <summary>
        /// Asks the public static GetTableNameOfChildCollection of the type, or, when the type (an
        /// interface say) does not declare it, of the type of its instance. With no such method
        /// the answer is null.
        /// </summary>
        private object GetTableNameOfChildCollection(Type type, string memberName, TreeSelectionState tss)
        {
            MethodInfo mi = type.GetMethod("GetTableNameOfChildCollection", BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            if (mi == null)
            {
                IComponent comp = this.GetInstance(type, tss);
                if (comp != null)
                {
                    mi = comp.GetType().GetMethod("GetTableNameOfChildCollection", BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                }
            }
            return mi == null ? null : mi.Invoke(null, new object[] { memberName });
        }

        /// <summary>
        /// Looks for a public method named GetSchemaTable on the type and then on its base types,
        /// and invokes the first one found statically with a new SchemaTable. The table is read
        /// back from the argument array, which also covers a ref or out parameter. When the chain
        /// ends without one, as for interfaces whose BaseType is null, an instance's
        /// GetTheSchemaTable is used, and null comes back if no instance can be created.
        /// </summary>
        private SchemaTable GetTheSchemaTable(Type type, TreeSelectionState tss)
        {
            MethodInfo mi = null;
            MethodInfo[] infos = type.GetMethods();

            foreach (MethodInfo info in infos)
            {
                if (info.Name == "GetSchemaTable")
                {
                    mi = info;
                    break;
                }
            }

            if (mi == null)
            {
                if (type.BaseType != null)
                {
                    return this.GetTheSchemaTable(type.BaseType, tss);
                }
                else
                {
                    IComponent rv = this.GetInstance(type, tss);
                    if (rv != null)
                    {
                        return rv.GetTheSchemaTable();
                    }
                }
            }
            else
            {
                object[] args = new object[1];
                args[0] = new SchemaTable();
                mi.Invoke(null, args);
                return (SchemaTable)args[0];
            }
            return null;
        }

        /// <summary>
        /// Finds the component instance a bind leads to, starting from a main component, and caches
        /// it by bind, a null answer included. A bind without a dot gives null and is not cached.
        /// The first dot splits off the component id, so "Emp.Dept.Head" gives "Emp" and
        /// "Dept.Head".
        /// </summary>
        private IComponent GetInstance(string bind)
        {
            IComponent rv = null;
            if (!string.IsNullOrEmpty(bind))
            {
                if (this._componentInstances.ContainsKey(bind))
                {
                    return this._componentInstances[bind];
                }
                if (bind.Contains("."))
                {
                    Match match = Regex.Match(bind, @"(?<compId>[^\.]+)\.(?<property>.+)");
                    string compId = match.Groups["compId"].Value;
                    string prop = match.Groups["property"].Value;
                    // The component id must be one stored while loading the top nodes, because the
                    // dictionary indexer throws for an unknown key.
                    IComponent mainComp = this._mainComponents[compId];
                    // A bind through a collection's SearchItem resolves the text before its last
                    // ".SearchItem" first. "Emp.Orders.SearchItem" asks the Emp.Orders collection
                    // for a new child. "Emp.Orders.SearchItem.Product" resolves
                    // "Emp.Orders.SearchItem" recursively and then reads Product from it.
                    if (prop.Contains(".SearchItem"))
                    {
                        Match m2 = Regex.Match(bind, @"(?<parent>.+)\.SearchItem(\.(?<child>.+))?");
                        string parent = m2.Groups["parent"].Value;
                        string child = m2.Groups["child"].Value;
                        if (!string.IsNullOrEmpty(child))
                        {
                            parent += ".SearchItem";
                        }
                        IComponent parentInstance = this.GetInstance(parent);
                        if (string.IsNullOrEmpty(child))
                        {
                            rv = ((IComponentCollection)parentInstance).NewChild();
                        }
                        else
                        {
                            rv = parentInstance.GetProperty<IComponent>(child);
                        }
                    }
                    else
                    {
                        // A leading "SearchItem." (eleven characters) stands for an item of the
                        // main component itself. When the property is not a component and the main
                        // component is a collection, the property is read from a new child of that
                        // collection.
                        if (prop.StartsWith("SearchItem."))
                        {
                            prop = prop.Remove(0, 11);
                        }
                        var val = mainComp.GetProperty(prop);
                        if (!(val is IComponent) && mainComp is IComponentCollection)
                        {
                            rv = ((IComponentCollection)mainComp).NewChild().GetProperty<IComponent>(prop);
                        }
                        else
                        {
                            rv = val as IComponent;
                        }
                    }
                    this._componentInstances.Add(bind, rv);
                }
            }
            return rv;
        }

        /// <summary>
        /// Adds a node for each visible property of baseNode and, when enabled, for each
        /// parameterless method that returns a value. Names already in items are skipped, so the
        /// type's own members win over same-named interface members visited later.
        /// </summary>
        private Result PopulateType(Type baseNode, TreeSelectionState tss, string defaultBind, Hashtable items, Type parent)
        {
            Result result = Result.Success;
            bool ldNonDBProps = GetStateValue(m_LOAD_NONDB_PROPS) == null || (bool)GetStateValue(m_LOAD_NONDB_PROPS);

            IComponent mainComp;
            // The IAddress interface is replaced by the concrete type of a new Address component
            // so that the class's members are listed. If no component is created, the interface
            // itself is used.
            if (baseNode != null && baseNode.FullName.Equals("Welririx.Property.IAddress"))
            {
                mainComp = this.NewComponent("Welririx.Property.Address");
                if (mainComp != null)
                {
                    baseNode = mainComp.GetType();
                }
            }
            bool loadCompMethods = GetStateValue(m_LOAD_COMP_METHODS) == null || (bool)GetStateValue(m_LOAD_COMP_METHODS);
            if (!HasFormulaInvisible(baseNode))
            {
                PropertyInfo[] properties = baseNode.GetProperties();
                foreach (PropertyInfo pi in properties)
                {
                    if (!CanIgnore(pi))
                    {
                        if (!items.Contains(pi.Name))
                        {
                            items.Add(pi.Name, pi);

                            // The column type is the schema column's data type for a component
                            // member with a column, "V" when neither the type nor its parent has a
                            // schema table, and blank otherwise.
                            string colType = " ";
                            if (typeof(IComponent).IsAssignableFrom(baseNode))
                            {
                                SchemaTable st = GetTheSchemaTable(baseNode, tss); //if this is null then baseNode might not be a component.
                                if (st == null && parent != null) //if the schema table is null then this "propname"/"function" does not belong only to the "baseNode."
                                {
                                    st = GetTheSchemaTable(parent, tss); //look in the parent.
                                }
                                if (st != null)
                                {
                                    SchemaColumn col = st.Columns.GetByCommonId(pi.Name);
                                    if (col != null)
                                    {
                                        colType = col.DataType;
                                    }
                                    else
                                    {
                                        // With non-database properties excluded, a member without
                                        // a column is dropped unless the type is a plain component
                                        // that reports a child collection table for it. Removing
                                        // the name from items lets an interface visited later
                                        // offer the name again.
                                        if (!ldNonDBProps && col == null && st != null && !st.Columns.ContainsCommonId(pi.Name))
                                        {
                                            if (!typeof(IComponentCollection).IsAssignableFrom(baseNode))
                                            {
                                                object answer = GetTableNameOfChildCollection(baseNode, pi.Name, tss);
                                                if (answer == null)
                                                {
                                                    items.Remove(pi.Name);
                                                    continue;
                                                }
                                            }
                                            else
                                            {
                                                items.Remove(pi.Name);
                                                continue;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    colType = "V";
                                }
                            }
                            // The member's node gets the action node's top moniker. The member's
                            // own type decides its letter, icon and whether it can expand.
                            result = AddTreeTypeNode(tss, pi.Name, pi.PropertyType, defaultBind, this.GetMoniker(tss.ActionNodeId), baseNode, colType);

                            if (!m_Assemblies.Contains(pi.PropertyType.Assembly.FullName))
                            {
                                m_Assemblies.Add(pi.PropertyType.Assembly.FullName, pi.PropertyType.Assembly);
                            }
                            if (result.HasFailed)
                            {
                                break;
                            }
                        }
                    }
                }
                if (result.IsSuccess)
                {
                    if (loadCompMethods)
                    {
                        MethodInfo[] methods = baseNode.GetMethods();
                        foreach (MethodInfo method in methods)
                        {
                            if (!CanIgnore(method))
                            {
                                // Only parameterless methods returning a value other than Result
                                // are offered. Property accessors are left out because their
                                // properties are already listed.
                                if (method.GetParameters().Length == 0 && !method.Name.StartsWith("get_")
                                     && !method.Name.StartsWith("set_"))
                                {
                                    if (!items.Contains(method.Name))
                                    {
                                        if (method.ReturnType != typeof(Result) && method.ReturnType != typeof(void))
                                        {
                                            items.Add(method.Name, method);

                                            result = AddTreeTypeNode(tss, method.Name, method.ReturnType, defaultBind, this.GetMoniker(tss.ActionNodeId), baseNode, " ");

                                            if (!m_Assemblies.Contains(method.ReturnType.Assembly.FullName))
                                            {
                                                m_Assemblies.Add(method.ReturnType.Assembly.FullName, method.ReturnType.Assembly);
                                            }

                                            if (result.HasFailed)
                                            {
                                                break;
                                            }
                                        }

                                    }
                                }
                            }

                        }
                    }
                }
            }
            return result;
        }

        private string GetMoniker(string id)
        {
            string retVal = id;
            if (retVal != null && retVal.Length > 0)
            {
                retVal = GetPartOfID(id, 2);
            }
            return retVal;
        }

        /// <summary>
        /// Resolves a type name, first through Type.GetType and then through the recorded
        /// assemblies. When the type cannot be found, it returns code 44030 with a null t.
        /// </summary>
        private Result GetObjectType(string type, out Type t)
        {
            t = System.Type.GetType(type);
            if (t == null)
            {
                // Type.GetType doesn't find the types of all assemblies,
                // so check in as many assemblies as we need to
                IDictionaryEnumerator en = m_Assemblies.GetEnumerator();
                Assembly coreAssembly = null;
                while (en.MoveNext())
                {
                    t = ((Assembly)en.Value).GetType(type);
                    if (t != null)
                    {
                        break;
                    }
                    // The assembly whose full name starts with "Core," is remembered for the
                    // interface fallback below, unless an earlier assembly already held the type.
                    if (((Assembly)en.Value).FullName.IndexOf("Core,") == 0)
                    {
                        coreAssembly = (Assembly)en.Value;
                    }
                }
                if (t == null && coreAssembly != null)
                {
                    // This builds the interface name by putting "I" before the last segment; for
                    // example "Welririx.Property.Address" becomes "Welririx.Property.IAddress". type
                    // must contain a dot.
                    string interfaceName = type.Substring(0, type.LastIndexOf(".")) + ".I" +
                      type.Substring(type.LastIndexOf(".") + 1,
                      type.Length - type.LastIndexOf(".") - 1);
                    t = coreAssembly.GetType(interfaceName);
                }
            }

            Result result = Result.Success;

            // If the t is still null, then problem may occur later
            // Need to at least let the user know there was a problem
            if (t != null)
            {
                result = Result.Success;
            }
            else
            {
                result = new Result(44030, ResultSeverity.Error, "Failed to find type " + type);
            }

            return result;
        }

        /// <summary>
        /// Value types, including enums, DateTime and decimal, and strings count as primitive. They
        /// are leaves and get the P letter.
        /// </summary>
        private bool TypeIsPrimitive(Type t)
        {
            return (t.IsValueType || t.FullName == "System.String");
        }



        #endregion private methods

        /// <summary>
        /// The deepest position in the opening bind expanded so far. AddTreeTypeNode only opens a
        /// member found further right, so pre-expansion moves forward along the bind's path. It
        /// starts at -1 for each applet object.
        /// </summary>
        private int _initialSectionLastIndex = -1;
        /// <summary>
        /// Read from state in RetrieveStateSettings. True when the editor was opened for a grid
        /// bind.
        /// </summary>
        private bool _bindForGrid;
        /// <summary>
        /// Main components by component id, filled while loading the top nodes and kept in state.
        /// GetInstance starts every dotted bind from one of these.
        /// </summary>
        private IDictionary<string, IComponent> _mainComponents = new Dictionary<string, IComponent>();
        /// <summary>
        /// A cache of GetInstance results by bind. It is not saved to state, so it lasts only as
        /// long as this applet object.
        /// </summary>
        private IDictionary<string, IComponent> _componentInstances = new Dictionary<string, IComponent>();
    }

}
