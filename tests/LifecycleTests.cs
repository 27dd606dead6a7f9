/*
 * Drives the collection editor applet through the shared host in three steps: it opens the applet
 * with a command line, checks the page the window renders, then saves and closes it. Every test
 * opens its own applet and reads the new id from the output, because all tests in the "host"
 * collection share one HostFixture.
 */
using Xunit;

namespace Welririx.Content.Editor.Tests
{
	[Collection("host")]
	public class LifecycleTests
	{
		private readonly HostFixture m_Host;

		public LifecycleTests(HostFixture host) { m_Host = host; }

		/// <summary>
		/// The markup's quotes are written as backslash-escaped quotes in the command line so that
		/// the whole list markup stays one argument, yet it reaches the page unescaped.
		/// </summary>
		private const string OpenCollectionEditor = "call CollectionEditorApplet InitView \"lnk1\" \"Links\" \"Link\" \"<ul id=\\\"links\\\"></ul>\" \"LinkProxy\" \"a,b\" \"Orders.aspx\" \"Sample.Orders\" false \"Order\" \"Orders.aspx\"";

		[Fact]
		public void CollectionEditorPageTitle()
		{
			Assert.Contains("document.title=\"Links\";", m_Host.Run("get CollectionEditor.aspx?title=Links"));
			Assert.Contains("document.title=\"Content Manager\";", m_Host.Run("get CollectionEditor.aspx"));
		}

		[Fact]
		public void InitViewOpensTheWindowWhoseLoadRunsInitialLoad()
		{
			string output;
			int id = m_Host.Open(OpenCollectionEditor, out output);
			Assert.Contains("applet " + id + " opened modal window \"Link Collection\": /CollectionEditor.aspx?title=Links", output);
			// The markup must appear before the navigation bar; if it is missing, IndexOf gives -1
			// and the range check starting at 0 fails as well.
			int markup = output.IndexOf("<ul id=\"links\"></ul>");
			Assert.InRange(markup, 0, output.IndexOf("<span id=\"NavigationBar1\">"));
			Assert.Contains(">New Link</button>", output);
			Assert.Contains("onclick=\"GetCurrentView()._propertyEditor.addNewControl(&#39;LinkProxy&#39;);\"", output);
			Assert.Contains("if( initCollectionEditor ) initCollectionEditor( \"a,b\" );", output);
			Assert.Contains("_pageAppletMoniker='Sample.Orders';", output);
			Assert.Contains("window._parentsBind='Order';", output);
			Assert.Contains("applet " + id + " loaded: Success", output);

			// With no display name the button falls back to "New Item".
			m_Host.Open(OpenCollectionEditor.Replace("\"Link\"", "null"), out output);
			Assert.Contains(">New Item</button>", output);
		}

		[Fact]
		public void CloseModalViewWithAMethodHandsTheEscapedValuesBack()
		{
			string output;
			int id = m_Host.Open(OpenCollectionEditor, out output);
			// The expected result shows how the values come back: every "<" becomes "_lt" and
			// every "_" becomes "_un", so "l_1" turns into "l_un1". The "&lt;" entity inside Text
			// stays as it is, and the "_lt" markers are not themselves rewritten.
			output = m_Host.Run("set properties <COLLECTION><PROPERTIES id=\"l_1\" Text=\"a&lt;b\"/></COLLECTION>", "call " + id + " DefaultSaveRule");
			Assert.Contains("applet " + id + " closed", output);
			Assert.Contains("UpdateCollection: \"lnk1\", \"Links\", \"_ltCOLLECTION>_ltPROPERTIES id=\\\"l_un1\\\" Text=\\\"a&lt;b\\\"/>_lt/COLLECTION>\"", output);
		}
	}
}
