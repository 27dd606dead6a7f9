/*
 * Drives the bind editor through one shared host and checks the text that host prints. Each test
 * opens a page editor on Orders.aspx and then the bind editor, with the page editor's id as its
 * parent. It then expands, selects or checks tree nodes, each step found by its id in the output
 * of the step before. The assertions match queued client scripts, rendered tree HTML and the
 * Applets log lines such as "closed", "message:" and "returned:".
 */
using Welririx.Core;
using Xunit;

namespace Welririx.Content.Editor.Tests
{
	/// <summary>
	/// A page editor whose check method refuses binds into an order's lines, named to the bind
	/// editor as its parent's check method.
	/// </summary>
	public class CheckingPageEditorApplet : PageEditorApplet
	{
		/// <summary>
		/// The eight string parameters matter: Applets.Invoke matches a method by its name, its
		/// number of arguments and whether each argument fits its parameter type.
		/// </summary>
		public Result CheckBind(string ctrlId, string propId, string bind, string moniker, string type, string reverseBind, string filterBind, string columnType)
		{
			// StartsWith also refuses deeper binds such as "Order.Lines.SearchItem".
			// "Order.Reference" passes, as the last test shows. The refusal test expects only the
			// text after "CheckBind:" in the message box, so that text keeps its leading space.
			return bind.StartsWith("Order.Lines") ? new Result(1, ResultSeverity.Error, "CheckBind: the lines cannot be bound here") : Result.Success;
		}
	}

	/// <summary>
	/// xUnit gives every class in the "host" collection the same HostFixture and runs them one at a
	/// time, so open applets and the output log carry over between tests.
	/// </summary>
	[Collection("host")]
	public class BindEditorJobTests
	{
		private readonly HostFixture m_Host;
		/// <summary>
		/// Set by Open, or directly by the UpdateBindAndType test, and passed to the bind editor as
		/// its parent's applet id.
		/// </summary>
		private int m_Parent;

		public BindEditorJobTests(HostFixture host) { m_Host = host; }

		/// <summary>Opens a page editor on Orders.aspx, then the bind editor for its txtCustomer with these InitView args.</summary>
		private string Open(string bind, string args, string parent = "PageEditorApplet", string obType = "any", bool isCompMon = false, string moniker = "Sample.Orders", string parentsBind = "")
		{
			string output;
			m_Parent = m_Host.Open("call " + parent + " InitView \"Orders.aspx\" \"Orders\" \"\" \"Sample.Orders\"", out output);
			// Args is appended raw after the last quoted argument, so it must start with a space.
			// For example, " 1" adds a trailing 1 and picks a longer InitView overload, while ""
			// keeps the base call.
			return m_Host.Run("source txtCustomer", string.Format("call BindEditorApplet InitView \"Bind\" \"{0}\" \"{1}\" \"{2}\" \"Welririx.Content.Editor.{3}\" \"{4}\" \"Orders.aspx\" {5} \"Bind\" \"{6}\" \"Orders.aspx\"{7}",
				moniker, bind, m_Parent, parent, obType, isCompMon ? "true" : "false", parentsBind, args));
		}

		/// <summary>Expands the nodes of these binds in turn, each found in what the one before printed.</summary>
		private string Expand(string output, params string[] binds)
		{
			// Order matters: "Order.Customer" only has a node id in the output after "Order" has
			// been expanded.
			foreach (string bind in binds)
				output = m_Host.Run("expand BindInfo " + HostFixture.Node(output, bind), "call BindEditorApplet OnExpandChild");
			return output;
		}

		private string Select(string output, string bind, string command = "select")
		{
			// Command is "check" in the checkbox test; the default selects the node.
			return m_Host.Run(command + " BindInfo " + HostFixture.Node(output, bind), "call BindEditorApplet DefaultSelectRule");
		}

		[Fact]
		public void OpenLoadsThePagesComponentsAndThePageExtensions()
		{
			string output = Open("No Bind", "");
			// OpenModalWindow reports the title in quotes, followed by the window url.
			Assert.Contains("opened modal window \"Bind\": /BindEdit.aspx", output);
			Assert.Contains("<li id=\"Root\" title=\"\">Sample.Orders<ul>", output);
			Assert.Contains("<li id=\"O-_-Sample.Order-_-Sample.Order-_-Sample.Order-_-Sample.Order.Id-_-Order.Id-_- -_-Order\" title=\"An order placed by a customer.\">Order</li>", output);
			Assert.Contains(">Customer</li>", output);
			Assert.Contains(">Shipment</li>", output);
			Assert.Contains("id=\"txtLink\"", output);
			Assert.DoesNotContain("id=\"gbSelect\"", output);
			// Attach reports this after the window's page load has run InitialLoad and, if that
			// succeeds, ToWindowObjects.
			Assert.Contains("loaded: Success", output);
		}

		[Fact]
		public void BindOpensTheTreeExpandedDownToItsSelectedNode()
		{
			string output = Open("Order.Customer.Name", "");
			string customer = HostFixture.Node(output, "Order.Customer");
			Assert.Contains("addTreeNode(\"BindInfo\", \"O-_-Sample.Order-_-Sample.Order-_-Sample.Order-_-Sample.Order.Id-_-Order.Id-_- -_-Order\", \"" + customer + "\", \"Customer\");", output);
			Assert.Contains("treeSetFocusNode(\"BindInfo\", \"P-_-System.String-_-Sample.Order-_--_-Sample.Order.-_-Order.Customer.Name.-_-varchar-_-Order.Customer.Name\");", output);
			// The tree is expanded down the path to the focused string node, but that node's own
			// members are not listed.
			Assert.DoesNotContain("Order.Customer.Name.Length", output);
		}

		[Fact]
		public void ComponentMonikerOrParentsBindRootsTheTree()
		{
			string output = Open("No Bind", "", isCompMon: true, moniker: "Sample.Order");
			Assert.Contains("<div id=\"BindInfo\" style=\"LEFT:0px;TOP:0px;\">", output);
			Assert.Contains("Component Bind Applet<ul><li id=\"O-_-Sample.Order-_-", output);
			Assert.DoesNotContain("id=\"txtLink\"", output);

			output = Open("Name", "", parentsBind: "Order.Customer");
			Assert.Contains("<li id=\"O-_-Sample.Customer-_-Sample.Customer-_-Sample.Customer-_-Sample.Customer.Id-_-Customer.Id-_- -_-Customer\"", output);
			Assert.DoesNotContain(">Order</li>", output);
			output = Select(output, "Customer.Name");
			// With a parent bind the tree is rooted at Customer, and the bind handed back is the
			// relative "Name", not "Customer.Name".
			Assert.Contains("updateBindProperty(\"txtCustomer\",\"Bind\",\"Name\", ", output);
		}

		[Fact]
		public void ExpandListsTheVisibleMembersOfTheNodesType()
		{
			string output = Expand(Open("No Bind", ""), "Order");
			foreach (string member in new[] { "Id", "Customer", "Lines", "Placed", "Shipped", "Reference", "LineCount" })
				Assert.Contains("-_-Order." + member + "\", \"" + member + "\");", output);
			foreach (string hidden in new[] { "InternalNote", "MonikerName", "GetTheSchemaTable", "GetHashCode", "ToString", "GetType" })
				Assert.DoesNotContain("\"" + hidden + "\"", output);
			output = Expand(output, "Order.Lines");
			Assert.Contains("\"O-_-Sample.OrderLine-_-Sample.Order-_-Sample.OrderLineCollection-_-Sample.Order.Id-_-Order.Lines.SearchItem.Id-_- -_-Order.Lines.SearchItem\", \"SearchItem\");", output);
			// Expanding a collection lists its SearchItem but not the collection's own Count.
			Assert.DoesNotContain("\"Count\"", output);
		}

		[Fact]
		public void SelectHandsTheBindItsTypeAndKeysToTheParent()
		{
			string output = Select(Expand(Open("No Bind", ""), "Order", "Order.Customer"), "Order.Customer.Name");
			Assert.Contains("closed", output);
			Assert.Contains("GetCurrentView().updateAcceptableTypes(\"txtCustomer\", \"Bind\", \"System.String\", \"varchar\");", output);
			Assert.Contains("GetCurrentView().updateBindProperty(\"txtCustomer\",\"Bind\",\"Order.Customer.Name\", \"Sample.Order\", \"Order.Customer.Id\", \"Order.Customer.Name.\");", output);
		}

		[Fact]
		public void UpdateBindAndTypeDropsSearchItemAndLimitsTypesOnlyForBinds()
		{
			string output;
			m_Parent = m_Host.Open("call PageEditorApplet InitView \"Orders.aspx\" \"Orders\" \"\" \"Sample.Orders\"", out output);
			foreach (string prop in new[] { "Bind", "FromBind", "Text" })
			{
				output = m_Host.Run("call " + m_Parent + " UpdateBindAndType \"txt\" \"" + prop + "\" \"Order.Lines.SearchItem.Product\" \"Sample.Order\" \"System.String\" \"\" \"\" \"varchar\"");
				Assert.Contains("updateBindProperty(\"txt\",\"" + prop + "\",\"Order.Lines.Product\", ", output);
				// SearchItem is dropped from the bind for every property. The acceptable types are
				// only updated for Bind and FromBind, so the check expects them present exactly
				// when the property is not Text.
				Assert.Equal(prop != "Text", output.Contains("updateAcceptableTypes(\"txt\", \"" + prop + "\", \"System.String\", \"varchar\");"));
			}
		}

		[Fact]
		public void CollectionShowsItsChildComponentWhenAsked()
		{
			Assert.Contains("\"O-_-Sample.OrderLine-_-Sample.OrderLine-_-Sample.OrderLine-_-Sample.OrderLine.-_-Order.Lines.-_- -_-Order.Lines\", \"Lines\");",
				Expand(Open("No Bind", " true false true true"), "Order"));
		}

		[Fact]
		public void DatabaseOnlyModeAsksAnInterfacesInstanceForItsChildCollections()
		{
			string output = Expand(Open("No Bind", " true false false false"), "Shipment", "Shipment.Order");
			Assert.Contains("-_-Shipment.Order.Lines\", \"Lines\");", output);
		}

		[Fact]
		public void NodeOfTheWrongTypeIsRefusedAndTheEditorStaysOpen()
		{
			string output = Select(Open("No Bind", "", obType: "P"), "Order");
			Assert.Contains("message: Target object of the bind must be a primitive (number, string, date, etc.)", output);
			Assert.DoesNotContain("closed", output);
		}

		[Fact]
		public void GridModeHandsBackTheForeignKeyFilterBind()
		{
			// " 1" selects grid mode, which hands back "Order.Id" as the filter bind; without it
			// the filter is "Order.Lines.SearchItem.Id".
			foreach (string mode in new[] { " 1", "" })
			{
				string output = Select(Expand(Open("No Bind", mode), "Order", "Order.Lines"), "Order.Lines.SearchItem");
				Assert.Contains("updateBindProperty(\"txtCustomer\",\"Bind\",\"Order.Lines\", \"Sample.Order\", \"Customer.Id\", \""
					+ (mode.Length > 0 ? "Order.Id" : "Order.Lines.SearchItem.Id") + "\");", output);
			}
		}

		[Fact]
		public void ParentsCheckMethodCanRefuseTheChoice()
		{
			string output = Expand(Open("No Bind", " \"CheckBind\"", parent: "CheckingPageEditorApplet"), "Order");
			string refused = Select(output, "Order.Lines");
			Assert.Contains("message:  the lines cannot be bound here", refused);
			// A refused choice ends with a message and no Applets.End, so the editor stays open
			// for the second selection below.
			Assert.DoesNotContain("closed", refused);
			Assert.Contains("updateBindProperty(\"txtCustomer\",\"Bind\",\"Order.Reference\", ", Select(output, "Order.Reference"));
		}

		[Fact]
		public void GroupBoxAndCheckBoxModesHandBackTheirSelection()
		{
			string output = Open("No Bind", " false true false");
			Assert.Contains("<fieldset id=\"gbSelect\">", output);
			string check = "check BindInfo " + HostFixture.Node(output, "Order");
			// With no checkbox ticked the editor only shows a message. Once chkOutput is set,
			// closing with no opener makes Applets.Close log "returned". Format quotes the string
			// "true" and prints the selection state by its type name.
			Assert.Contains("message: Select at least one checkbox for filter properties or output columns.", m_Host.Run(check, "call BindEditorApplet DefaultSelectRule"));
			output = m_Host.Run(check, "set chkOutput true", "call BindEditorApplet DefaultSelectRule");
			Assert.Contains("returned: null, \"true\", Welririx.UI.Web.Controls.TreeSelectionState", output);

			output = Open("No Bind", " true true true");
			output = Select(output, "Order", "check");
			Assert.Contains("returned: Welririx.UI.Web.Controls.TreeSelectionState", output);
		}

		[Fact]
		public void LinkingAComponentToThePageAddsItToTheTree()
		{
			Open("No Bind", "");
			// Applets.Open logs the opened applet's full class name in brackets, which shows that
			// the link click opened the link applet.
			Assert.Contains("(Welririx.Core.AgencyUtils.LinkComponentToPageApplet)", m_Host.Run("call BindEditorApplet OnLinkToPageClick"));
			string output = m_Host.Run("set compId Line", "set moniker Sample.OrderLine", "call LinkComponentToPageApplet DefaultSaveRule");
			Assert.Contains("addTreeNode(\"BindInfo\", \"Root\", \"O-_-Sample.OrderLine-_-Sample.OrderLine-_-Sample.OrderLine-_-Sample.OrderLine.Id-_-OrderLine.Id-_- -_-OrderLine\", \"OrderLine\");", output);
		}
	}
}
