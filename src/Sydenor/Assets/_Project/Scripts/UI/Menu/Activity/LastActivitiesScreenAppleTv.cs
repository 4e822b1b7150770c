/*
 * Desktop variant for the TV platform: the empty-state panel is shrunk to 368×95, the
 * training-diary button is hidden, and the label is centred in the panel.
 */
using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.Menu.Activity {
  public class LastActivitiesScreenAppleTv : LastActivitiesScreenDesktop {

    protected override void Initialize() {
      base.Initialize();
      noActivitiesView.Size = new UnityEngine.Vector2(368, 95);
      trainingDiaryButton.Hidden = true;
    }

    protected override void LayoutChildren() {
      base.LayoutChildren();
      noActivitiesLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
    }

    /// <summary>
    /// The diary button is hidden here, so it gets no navigation node and the close button keeps no
    /// downward neighbour.
    /// </summary>
    protected override void SetDiaryNavigation(Node close) {
      // Do nothing
    }

  }

}
