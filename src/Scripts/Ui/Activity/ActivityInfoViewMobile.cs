using System;
using Sydenor.Backend.Activity;
using PeldaRia.UI;

namespace Sydenor.UI.Activity
{
    /// <summary>
    /// The figures of the ride with the upload state below them (the mobile screen has no room for a separate view).
    /// </summary>
    public class ActivityInfoViewMobile : ActivityInfoViewBase
    {
        private ActivityImportStateViewCompact importStateView;

        protected override float ViewWidth => 340;

        protected override void Initialize()
        {
            base.Initialize();
            importStateView = UIRect.Create<ActivityImportStateViewCompact>(transform);
        }

        public void SetImportState(ActivityImportState state, int activityId, Action<int> showTrainingDiaryAction, Action reuploadAction)
        {
            importStateView.Set(state, activityId, showTrainingDiaryAction, reuploadAction);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            importStateView.Layout(0.5f, 1, 0.5f, 0, 0, 0, 0, -10);
        }
    }
}
