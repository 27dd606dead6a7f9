/*
 * Runs the page, search form and collection editor applets through host command lines. The tests
 * check which window opens, which file is resolved and loaded, how saves write a working copy or
 * the page itself, and what comes back on close. They also check how edited collection XML turns
 * into client script calls. All tests share one copied web folder, so any test that writes a file
 * deletes or restores it in a finally block. UpdateScriptTests instead calls BuildUpdateScript
 * directly through a small subclass, without the host.
 */
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using Xunit;

namespace Welririx.Content.Editor.Tests
{
	[Collection("host")]
	public class PageEditorJobTests
	{
		private readonly HostFixture m_Host;

		public PageEditorJobTests(HostFixture host) { m_Host = host; }

		/// <summary>
		/// The arguments are the page, the window title, an empty third value and the applet
		/// moniker.
		/// </summary>
		private const string OpenOrders = "call PageEditorApplet InitView \"Orders.aspx\" \"Orders\" \"\" \"Sample.Orders\"";

		[Fact]
		public void PageOfAnAppletLoadsIntoTheEditorBoxWithItsPageExtensions()
		{
			string output = m_Host.Run(OpenOrders);
			Assert.Contains("opened window: /pageEditor.aspx?title=Orders&moniker=Sample.Orders&page=Orders.aspx", output);
			// The legend names the virtual path of the file that was loaded, and the pre block
			// holds its contents HTML-encoded, which is why the next check looks for &quot;.
			Assert.Contains("<legend>~/content/Orders.aspx</legend><pre>", output);
			Assert.Contains("id=&quot;txtReference&quot;", output);
			Assert.Contains("Page extension Sample.Shipment (parent Sample.Order)", output);
			Assert.Contains("loaded: Success", output);
		}

		/// <summary>
		/// Each case gives a different argument shape. A control with a container id and a parent
		/// page resolves to a folder for that container ("ucDetails" to orders/details, "tabNotes"
		/// to orders/notes), while a page alone resolves to its own folder.
		/// </summary>
		[Theory]
		[InlineData("call PageEditorApplet InitView \"ucDetails\" \"OrderDetails.ascx\" \"Orders.aspx\" \"Details\" \"\" \"Sample.Orders\"", "~/content/orders/details/OrderDetails.ascx")]
		[InlineData("call PageEditorApplet InitView \"tabNotes\" \"OrderNotes.ascx\" \"Orders.aspx\" \"Notes\" \"\" \"Sample.Orders\"", "~/content/orders/notes/OrderNotes.ascx")]
		[InlineData("call PageEditorApplet InitView \"Customers.aspx\" \"Customers\" \"\" \"Sample.Orders\"", "~/content/customers/Customers.aspx")]
		public void RootPathIsTheContainersThenThePagesThenTheDefault(string open, string file)
		{
			string output = m_Host.Run(open);
			Assert.Contains("<legend>" + file + "</legend><pre>", output);
			Assert.Contains("loaded: Success", output);
			// Only pages list page extensions; user control files never do.
			if (file.EndsWith(".ascx"))
				Assert.DoesNotContain("Page extension", output);
		}

		[Fact]
		public void ComponentPageLoadsFromTheAgencySourcePath()
		{
			// A leading false opens in component mode, so the moniker travels as extComp instead
			// of moniker and the file comes from ~/agency.
			string output = m_Host.Run("call PageEditorApplet InitView false \"OrderCard.ascx\" \"Card\" \"\" \"Sample.Order\"");
			Assert.Contains("opened window: /pageEditor.aspx?title=Card&extComp=Sample.Order&page=OrderCard.ascx", output);
			Assert.Contains("<legend>~/agency/OrderCard.ascx</legend><pre>", output);
			Assert.Contains("_bindComponent='Sample.Order';", output);
		}

		/// <summary>
		/// In all three argument shapes the control file name comes from the class name with dots
		/// turned into underscores plus "Control.ascx", so "Sample.Agency.Invoice" gives
		/// "Sample_Agency_InvoiceControl.ascx". Only the second shape, with a second false, opens a
		/// non-modal window.
		/// </summary>
		[Theory]
		[InlineData("call PageEditorApplet InitView false \"Sample.Agency.Invoice\" \"Invoice\" \"\"", "opened modal window \"Invoice\"")]
		[InlineData("call PageEditorApplet InitView false false \"Sample.Agency.Invoice\" \"Invoice\" \"\"", "opened window")]
		[InlineData("call PageEditorApplet InitView false \"Sample.Orders\" \"Orders.aspx\" \"Sample.Agency.Invoice\" \"Invoice\" \"\"", "opened modal window \"Invoice\"")]
		public void AgencyClassLoadsItsControlFile(string open, string window)
		{
			string output = m_Host.Run(open);
			Assert.Contains(window + ": /pageEditor.aspx?title=Invoice&extComp=Sample.Order&page=Sample_Agency_InvoiceControl.ascx", output);
			Assert.Contains("<legend>~/agency/invoices/Sample_Agency_InvoiceControl.ascx</legend><pre>", output);
		}

		/// <summary>
		/// Some failures are reported as soon as the view opens, others only on the "loaded:" line
		/// once the window's load runs.
		/// </summary>
		[Theory]
		[InlineData("call PageEditorApplet InitView false \"Sample.Agency.Draft\" \"Draft\" \"\"", "Error 44091: No child component moniker")]
		[InlineData("call PageEditorApplet InitView false \"Sample.Agency.Nothing\" \"Nothing\" \"\"", "Error 44092: Unable to find the agency class for namespace Sample.Agency and class name Nothing")]
		[InlineData("call PageEditorApplet InitView \"Missing.aspx\" \"Missing\" \"\" \"Sample.Orders\"", "loaded: Error 44133")]
		[InlineData("call PageEditorApplet InitView true \"Card.ascx\" \"Card\" \"\" null", "loaded: Error 44132")]
		public void PagesThatCannotBeFoundFail(string open, string error)
		{
			Assert.Contains(error, m_Host.Run(open));
		}

		[Fact]
		public void SaveWritesTheWorkingCopyThatTheNextLoadReadsAndCloseHandsBackTheFile()
		{
			// The working copy has to be deleted afterwards, because, as the reopen check shows,
			// any later load of Orders.aspx would read it instead of the page.
			try
			{
				string output = m_Host.Run(OpenOrders, "set properties <controls><control id=\"txtReference\" Bind=\"Order.Id\" Width=\"200\"/></controls>",
					"call PageEditorApplet OnClickSaveAndClose");
				// The first two returned values are the page name and the moniker; the rest are
				// null, except for the False.
				Assert.Contains("returned: \"Orders.aspx\", \"Sample.Orders\", null, False, null, null, null", output);
				Assert.Contains("<w:EditBox id=\"txtReference\" runat=\"server\" Bind=\"Order.Id\" Width=\"200\" />", m_Host.File("content/Orders.aspx.tmp"));
				// The save went only to the .tmp file, and the page itself still has no Width.
				Assert.DoesNotContain("Width", m_Host.File("content/Orders.aspx"));
				Assert.Contains("Width=&quot;200&quot;", m_Host.Run(OpenOrders));
			}
			finally
			{
				File.Delete(Path.Combine(m_Host.WebFolder, "content/Orders.aspx.tmp"));
			}
		}

		[Fact]
		public void SaveWithoutTemporaryFilesWritesThePage()
		{
			// The page is kept here so that the finally block can put it back for the other tests
			// that share the folder.
			string page = m_Host.File("content/customers/Customers.aspx");
			try
			{
				// The trailing false turns off temporary files, so DefaultSaveRule writes into
				// Customers.aspx directly.
				m_Host.Run("call PageEditorApplet InitView \"Customers.aspx\" \"Customers\" \"\" \"Sample.Orders\" false",
					"set properties <controls><control id=\"txtName\" Bind=\"Customer.Id\"/></controls>", "call PageEditorApplet DefaultSaveRule");
				Assert.Contains("id=\"txtName\" runat=\"server\" Bind=\"Customer.Id\"", m_Host.File("content/customers/Customers.aspx"));
			}
			finally
			{
				File.WriteAllText(Path.Combine(m_Host.WebFolder, "content/customers/Customers.aspx"), page);
			}
		}

		[Fact]
		public void FailedMergeLeavesTheFileAndTheEditorOpen()
		{
			// txtUnknown does not exist in Orders.aspx, so the merge fails. The applet stays open
			// and no working copy is written.
			string output = m_Host.Run(OpenOrders, "set properties <controls><control id=\"txtUnknown\" Width=\"1\"/></controls>", "call PageEditorApplet OnClickSaveAndClose");
			Assert.Contains("result: Error 44103", output);
			Assert.DoesNotContain("closed", output);
			Assert.False(File.Exists(Path.Combine(m_Host.WebFolder, "content/Orders.aspx.tmp")));
		}

		[Fact]
		public void CloseWithoutASaveHandsBackNothing()
		{
			// Appending "\n" lets "returned: " followed by nothing match even when it is the very
			// end of the output.
			Assert.Contains("returned: \n", m_Host.Run(OpenOrders, "call PageEditorApplet CloseApplet") + "\n");
		}

		[Fact]
		public void EditedCollectionComesBackAsInsertUpdateAndDeleteCalls()
		{
			// collectionValues supplies the current list markup, which the collection editor
			// window shows as it opens.
			string output = m_Host.Run(OpenOrders, "set collectionValues <ul><li id=\"l1\">One</li></ul>",
				"call PageEditorApplet EditCollection \"lnk1\" \"Links\" \"Link\" \"LinkProxy\" \"l1\" \"Orders.aspx\" \"Sample.Orders\" false \"\" \"Orders.aspx\"");
			Assert.Contains("opened modal window \"Link Collection\": /CollectionEditor.aspx?title=Links", output);
			Assert.Contains("<ul><li id=\"l1\">One</li></ul>", output);
			output = m_Host.Run("set properties <COLLECTION><PROPERTIES id=\"l2\" oldId=\"\" Text=\"x_lt_un&lt;y\"/><PROPERTIES id=\"l1\" oldId=\"l1\" Text=\"Uno\"/>"
				+ "<PROPERTIES id=\"l3\" oldId=\"l3\" deleted=\"1\"/><PROPERTIES id=\"l4\" oldId=\"\" deleted=\"1\"/></COLLECTION>", "call CollectionEditorApplet DefaultSaveRule");
			Assert.Contains("doc.insertCollectionItem(\"lnk1\",\"Links\",\"l2\");"
				+ "doc.updateCollectionItemProperty(\"lnk1\",\"Links\",\"l2\",\"Text\",\"x_lt_un\\u003cy\",\"True\");"
				+ "doc.updateCollectionItemProperty(\"lnk1\",\"Links\",\"l1\",\"Text\",\"Uno\",\"False\");"
				+ "doc.deleteCollectionItem(\"lnk1\",\"Links\",\"l3\", \"False\");"
				+ "doc.updateCollectionItemsCount( \"lnk1\" , \"Links\" , 2 );", output);
			Assert.DoesNotContain("\"l4\"", output);
		}

		[Fact]
		public void CollectionCountQuotesItsNames()
		{
			m_Host.Run(OpenOrders, "call PageEditorApplet EditCollection \"ln'k\\\\1\" \"Links\" \"Link\" \"LinkProxy\" \"\" \"Orders.aspx\" \"Sample.Orders\" false \"\" \"Orders.aspx\"");
			string output = m_Host.Run("set properties <COLLECTION><PROPERTIES id=\"l1\" oldId=\"\"/></COLLECTION>", "call CollectionEditorApplet DefaultSaveRule");
			Assert.Contains("doc.updateCollectionItemsCount( \"ln\\u0027k\\\\1\" , \"Links\" , 1 );", output);
		}

		/// <summary>
		/// Every way of opening a window must URL-encode the title, giving "Orders+%26+Returns",
		/// while the rendered title element keeps "&amp;" as it is.
		/// </summary>
		[Theory]
		[InlineData("call PageEditorApplet InitView \"Orders.aspx\" \"Orders & Returns\" \"\" \"Sample.Orders\"", "/pageEditor.aspx?title=Orders+%26+Returns&moniker=Sample.Orders&page=Orders.aspx")]
		[InlineData("call PageEditorApplet InitView \"ucDetails\" \"OrderDetails.ascx\" \"Orders.aspx\" \"Orders & Returns\" \"\" \"Sample.Orders\"", "/pageEditor.aspx?title=Orders+%26+Returns&moniker=Sample.Orders&page=OrderDetails.ascx&parentPage=Orders.aspx")]
		[InlineData("call PageEditorApplet InitView false \"OrderCard.ascx\" \"Orders & Returns\" \"\" \"Sample.Order\"", "/pageEditor.aspx?title=Orders+%26+Returns&extComp=Sample.Order&page=OrderCard.ascx")]
		[InlineData("call PageEditorApplet InitView false \"Sample.Agency.Invoice\" \"Orders & Returns\" \"\"", "/pageEditor.aspx?title=Orders+%26+Returns&extComp=Sample.Order&page=Sample_Agency_InvoiceControl.ascx")]
		[InlineData("call PageEditorApplet InitView false false \"Sample.Agency.Invoice\" \"Orders & Returns\" \"\"", "/pageEditor.aspx?title=Orders+%26+Returns&extComp=Sample.Order&page=Sample_Agency_InvoiceControl.ascx")]
		[InlineData("call SearchFormEditorApplet InitView \"content/search/OrderSearch.aspx\" \"OrderSearch.aspx\" \"Orders & Returns\"", "/pageEditor.aspx?title=Orders+%26+Returns&page=OrderSearch.aspx&lite=true")]
		public void WindowUrlsEncodeTheirValues(string open, string url)
		{
			string output = m_Host.Run(open);
			// The trailing "\n" makes sure nothing follows the URL on its output line.
			Assert.Contains(": " + url + "\n", output);
			// Carriage returns are removed so the check does not depend on the line endings in the
			// rendered page.
			Assert.Contains("<title>\n\tOrders & Returns\n</title>", output.Replace("\r", ""));
		}

		[Fact]
		public void CollectionEditorUrlEncodesItsTitle()
		{
			string output = m_Host.Run("call CollectionEditorApplet InitView \"lnk1\" \"Links & Tags\" \"Link\" \"\" \"LinkProxy\" \"\" \"Orders.aspx\" \"Sample.Orders\" false \"\" \"Orders.aspx\"");
			Assert.Contains(": /CollectionEditor.aspx?title=Links+%26+Tags\n", output);
			Assert.Contains("document.title=\"Links & Tags\";", output);
		}

		[Fact]
		public void SearchFormThatCannotBeLoadedFails()
		{
			string output = m_Host.Run("call SearchFormEditorApplet InitView \"content/search/Missing.aspx\" \"Missing.aspx\" \"Search\"");
			// A failed load also makes the later save fail with the same code, instead of writing
			// an empty form.
			Assert.Contains("loaded: Error 44101", output);
			Assert.Contains("result: Error 44101", m_Host.Run("set properties <controls/>", "call SearchFormEditorApplet DefaultSaveRule"));
		}

		[Fact]
		public void SearchFormKeepsItsSevenCommandsAndSaves()
		{
			string page = m_Host.File("content/search/OrderSearch.aspx");
			try
			{
				string output = m_Host.Run("call SearchFormEditorApplet InitView \"content/search/OrderSearch.aspx\" \"OrderSearch.aspx\" \"Search\"");
				// Search forms render in lite mode, which offers exactly the seven new-control
				// commands below and none for grids or tab containers.
				Assert.Contains("_liteMode = true;", output);
				foreach (string command in new[] { "newEditBox", "newLabel", "newHtmlArea", "newCheckBox", "newDropDownBox", "newSearchRange", "newAddress" })
					Assert.Contains("<menu id=\"" + command + "\">", output);
				Assert.DoesNotContain("<menu id=\"newGrid\">", output);
				Assert.DoesNotContain("<menu id=\"newTabContainer\">", output);
				m_Host.Run("set properties <controls><control id=\"txtSearchReference\" Bind=\"Order.Id\"/></controls>", "call SearchFormEditorApplet DefaultSaveRule");
				Assert.Contains("Bind=\"Order.Id\"", m_Host.File("content/search/OrderSearch.aspx"));
				Assert.Contains("closed", m_Host.Run("call SearchFormEditorApplet CloseApplet"));
			}
			finally
			{
				File.WriteAllText(Path.Combine(m_Host.WebFolder, "content/search/OrderSearch.aspx"), page);
			}
		}
	}

	/// <summary>
	/// A page editor that builds the nested-property update script, as subclasses do.
	/// </summary>
	public class NestedPropertyEditor : PageEditorBase
	{
		/// <summary>
		/// Parses the XML and passes its root to BuildUpdateScript with the control id "ctl" and an
		/// empty stack; the stack holds the ids of the enclosing elements.
		/// </summary>
		public string Script(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			StringBuilder script = new StringBuilder();
			BuildUpdateScript("ctl", doc.DocumentElement, new Stack(), script);
			return script.ToString();
		}
	}

	public class UpdateScriptTests
	{
		[Fact]
		public void NestedIdsAreListedInnermostFirst()
		{
			// Worked through: Text sits on r, inside q "b", inside p "a", so its path is ['b',
			// 'a'] with the innermost first and r's own id "c" left out. Width sits on q "d"
			// itself, so only ['a'] is listed. The root c has no id and never appears.
			Assert.Equal("doc.updateDeepProperty('ctl', 'Text', \"x\", ['b', 'a']);\ndoc.updateDeepProperty('ctl', 'Width', \"2\", ['a']);\n",
				new NestedPropertyEditor().Script("<c><p id=\"a\"><q id=\"b\"><r id=\"c\" Text=\"x\"/></q><q id=\"d\" Width=\"2\"/></p></c>"));
		}
	}
}
