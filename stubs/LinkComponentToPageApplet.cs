// Stand-in for the Welririx framework, which is not available: the applet that links a business
// component to an applet's page.
using System.Collections.Generic;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.ContentManager;

namespace Welririx.Core.AgencyUtils
{
	public class LinkComponentToPageApplet : ChildVisualApplet
	{
		private const string m_PageItems = "PageItems";

		public Result InitView(IList<BusObjPageItem> pageItems, string appletMoniker, bool flag)
		{
			SaveStateValue(m_PageItems, pageItems);
			return Result.Success;
		}

		/// <summary>
		/// Adds the posted component (compId, moniker) to the page items' business objects and
		/// hands (moniker, compId) back.
		/// </summary>
		public override Result DefaultSaveRule()
		{
			string compId = GetControlValue("compId") as string;
			string moniker = GetControlValue("moniker") as string;
			if (string.IsNullOrEmpty(compId) || string.IsNullOrEmpty(moniker))
				return new Result(44110, ResultSeverity.Error, "Both compId and moniker must be given.");
			foreach (BusObjPageItem item in GetStateValue<IList<BusObjPageItem>>(m_PageItems))
				item.BusinessObjects[compId] = moniker;
			return CloseView(moniker, compId);
		}
	}
}
