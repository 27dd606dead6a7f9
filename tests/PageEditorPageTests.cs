/*
 * Renders PageEditor directly into a StringWriter through a hand-built HttpContext, without the
 * host, and checks how the query string becomes client script variables and the page title.
 */
using System.IO;
using System.Web;
using Welririx.Content.Editor;
using Xunit;

namespace Welririx.Content.Editor.Tests
{
	public class PageEditorPageTests
	{
		private static string Render(string query, out PageEditor page)
		{
			StringWriter writer = new StringWriter();
			page = new PageEditor();
			// HttpRequest takes the file name, the full URL and the query string separately, so
			// the query is given twice.
			page.ProcessRequest(new HttpContext(new HttpRequest("pageEditor.aspx", "http://localhost/pageEditor.aspx?" + query, query), new HttpResponse(writer)));
			return writer.ToString();
		}

		[Fact]
		public void QueryStringBecomesClientVariablesAndTitle()
		{
			PageEditor page;
			string html = Render("title=Orders&moniker=Sample.Orders&page=Orders.aspx&parentPage=Main.aspx&lite=true", out page);
			Assert.Contains("_pageAppletMoniker='Sample.Orders';", html);
			Assert.Contains("_pageName='Orders.aspx';", html);
			Assert.Contains("_parentPageName='Main.aspx';", html);
			Assert.Contains("_liteMode = true;", html);
			Assert.DoesNotContain("_bindComponent", html);
			Assert.Equal("Orders", page.Title);
		}

		[Fact]
		public void ComponentMonikerWinsAndPageIsItsOwnParent()
		{
			PageEditor page;
			// When both extComp and moniker are present, extComp wins. _isCompMon is set and no
			// _pageAppletMoniker is written. With no parentPage, the page names itself as its own
			// parent, and without lite there is no _liteMode line.
			string html = Render("extComp=Sample.Order&moniker=Sample.Orders&page=Card.ascx", out page);
			Assert.Contains("_bindComponent='Sample.Order';", html);
			Assert.Contains("_isCompMon=true;", html);
			Assert.DoesNotContain("_pageAppletMoniker", html);
			Assert.Contains("_parentPageName='Card.ascx';", html);
			Assert.DoesNotContain("_liteMode", html);
		}
	}
}
