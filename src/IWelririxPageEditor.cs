/*
 * Lets a page editor build a PageManager, returned through an out parameter alongside a Result.
 */
using System.Web.UI;
using Welririx.Core;
using Welririx.UI.Web.ContentManager;

namespace Welririx.Content.Editor
{
	public interface IWelririxPageEditor
	{
		Result CreatePageManager( out PageManager manager );
	}
}
