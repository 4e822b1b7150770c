/*
 * Mobile variant; it only supplies the mobile title view and adds no focus navigation.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;

namespace Sydenor.UI.Menu.Activity {

  public class LastActivitiesScreenMobile : LastActivitiesScreenBase {

    protected override TitleViewBase CreateTitleView() {
      return UIRect.Create<TitleViewMobile>(transform);
    }

  }

}
