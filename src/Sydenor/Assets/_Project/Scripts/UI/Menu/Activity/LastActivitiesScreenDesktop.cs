/*
 * Adds directional focus navigation to the last-activities screen. The node graph is cleared and
 * rebuilt whenever the list's visible items change, the empty panel is toggled, or an activity
 * updates. The close button is always the top node and the default focus. Below it are two
 * columns, one of "upload again" buttons and one of delete buttons. When the list is inactive, the
 * close button links to the diary button instead.
 */
using Sydenor.Backend.Activity;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace Sydenor.UI.Menu.Activity {

  public class LastActivitiesScreenDesktop : LastActivitiesScreenBase {

    private UINavigation navigation;

    protected override void Initialize() {
      base.Initialize();
      activitiesListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
      navigation = this.AddComponent<UINavigation>();
      navigation.AnimateTransition = false;
      // Builds the first graph right away, because no list event may have fired yet.
      UpdateNavigation();
    }

    protected override TitleViewBase CreateTitleView() {
      return UIRect.Create<TitleViewDesktop>(transform);
    }

    protected override void ShowNoActivitiesView(bool show) {
      base.ShowNoActivitiesView(show);
      UpdateNavigation();
    }

    private void UpdateNavigation() {
      // The whole graph is rebuilt each time, so nodes of rows that scrolled away or left the
      // Error state disappear.
      navigation.Clear();

      var close = navigation.Add(titleView.CloseButton.ButtonComponent);

      if (activitiesListView.Active) {

        var uploadButtons = new List<Node>();
        var deleteButtons = new List<Node>();

        foreach (var item in activitiesListView.VisibleItems) {
          // Only rows with a visible upload button (Error state) get nodes. Each row adds its
          // upload and delete nodes together, which keeps the two lists index-aligned.
          if (item is ActivityView act && !act.UploadAgainButton.Hidden) {
            var uploadAgainButton = navigation.Add(act.UploadAgainButton.ButtonComponent);
            uploadButtons.Add(uploadAgainButton);
            var deleteButton = navigation.Add(act.DeleteButton.ButtonComponent);
            deleteButtons.Add(deleteButton);
          }
        }

        var firstUploadButton = uploadButtons.FirstOrDefault();
        // With no error rows, FirstOrDefault gives null and close has no downward neighbour.
        close.Down(firstUploadButton);

        for (var i = 0; i < uploadButtons.Count; i++) {
          // With three error rows, upload 0 goes up to close and down to upload 1, upload 2 goes
          // down to null, and each upload button goes right to the delete button in its row. The
          // delete column mirrors this, with each delete button going left back to its upload
          // button.
          var up = i > 0 ? uploadButtons[i - 1] : close;
          var down = i < uploadButtons.Count - 1 ? uploadButtons[i + 1] : null;
          uploadButtons[i].Up(up).Down(down).Right(deleteButtons[i]);

          up = i > 0 ? deleteButtons[i - 1] : close;
          down = i < deleteButtons.Count - 1 ? deleteButtons[i + 1] : null;
          deleteButtons[i].Up(up).Down(down).Left(uploadButtons[i]);
        }

      } else {
        SetDiaryNavigation(close);
      }

      navigation.Default = close;
      navigation.UpdateTopology();
    }

    /// <summary>
    /// Virtual so a variant can leave the diary button out of navigation.
    /// </summary>
    protected virtual void SetDiaryNavigation(Node close) {
      var trainingDiary = navigation.Add(trainingDiaryButton.ButtonComponent);
      close.Down(trainingDiary);
      trainingDiary.Up(close);
    }

    protected override void OnActivityUpdated(ActivityData activity) {
      base.OnActivityUpdated(activity);
      UpdateNavigation();
    }

  }

}
