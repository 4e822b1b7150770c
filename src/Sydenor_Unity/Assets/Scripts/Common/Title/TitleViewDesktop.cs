/*
 * Desktop title bar that adds nothing to TitleViewBase.
 */
namespace Sydenor.UI.Common.Title {
	public class TitleViewDesktop : TitleViewBase {
	}
}
