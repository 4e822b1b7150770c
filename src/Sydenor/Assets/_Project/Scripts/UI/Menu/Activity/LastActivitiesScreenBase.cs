/*
 * Shared screen that lists recent activities. Awake attaches the controller, and Initialize builds
 * the title, the activities list and an "all uploaded" panel with a training-diary button.
 * Initialize wires that button to the controller, so the controller must already exist from Awake.
 * The list reports changes through ActivitiesUpdated and ActivityUpdated. The base class uses them
 * to switch between the list and the panel. Subclasses supply the title view and may override
 * these hooks.
 */
using Sydenor.Backend.Activity;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using System.Collections.Generic;

namespace Sydenor.UI.Menu.Activity {
  public abstract class LastActivitiesScreenBase : ScreenWithBackground {

    protected TitleViewBase titleView;
    protected ActivitiesListView activitiesListView;
    protected UIView noActivitiesView;
    protected UILabel noActivitiesLabel;
    protected UIButton trainingDiaryButton;

    private LastActivitiesScreenController controller;

    /// <summary>
    /// Called once during Initialize, before the title text and close action are set. Each subclass
    /// returns its platform's title view.
    /// </summary>
    protected abstract TitleViewBase CreateTitleView();

    protected override void Awake() {
      base.Awake();
      controller = this.AddComponent<LastActivitiesScreenController>();
    }

    protected override void Initialize() {
      base.Initialize();

      CloseOnEscape = true;

      // Allocate title view
      titleView = CreateTitleView();
      titleView.SetTitle(I18n.Other.Get("lastActivitiesTitle"));
      titleView.CloseButtonAction = Close;

      // Allocate list view
      activitiesListView = UIRect.Create<ActivitiesListView>(transform);
      // Leaves a 100-pixel horizontal margin and a 150-pixel vertical margin, so a 1280×720 screen
      // gives a 1180×570 list. LayoutChildren recomputes this size so the list follows screen
      // resizes.
      activitiesListView.Size = new UnityEngine.Vector2(Width - 100, Height - 150);
      activitiesListView.SetCornerRadius(16);
      activitiesListView.MaskChildren = true;
      activitiesListView.BackgroundColor = Colors.White25;
      activitiesListView.ActivitiesUpdated = OnActivitiesUpdated;
      activitiesListView.ActivityUpdated = OnActivityUpdated;
      
      // Allocate 'All is uploaded' label.
      noActivitiesView = UIRect.Create<UIView>(transform);
      noActivitiesView.Size = new UnityEngine.Vector2(368, 125);
      noActivitiesView.SetCornerRadius(16);
      noActivitiesView.BackgroundColor = Colors.White25;
      noActivitiesLabel = LabelFactory.Create(noActivitiesView.transform, 16, Fonts.WorkSansBlack);
      noActivitiesLabel.Size = new UnityEngine.Vector2(336, 63);
      noActivitiesLabel.Color = Colors.White;
      noActivitiesLabel.Text = I18n.Other.Get("lastActivitiesAllUploadedLabel");

      // Allocate Open training diary button 
      trainingDiaryButton = ButtonFactory.CreateBlue(noActivitiesView.transform, I18n.Other.Get("lastActivitiesOpenDiaryButton"));
      trainingDiaryButton.OnClick.AddListener(controller.ShowTrainingDiary);
    }

    protected override void LayoutChildren() {
      base.LayoutChildren();
      titleView.Width = Width;
      titleView.Layout(0.5f, 0, 0.5f, 0);
      activitiesListView.Size = new UnityEngine.Vector2(Width - 100, Height - 150);
      // The list is anchored to the top and pushed down by the title's height so the two do not
      // overlap.
      activitiesListView.Layout(0.5f, 0, 0.5f, 0, 0, titleView.GetHeight(), 0, 0);
      noActivitiesView.Layout(0.5f, 0.5f, 0.5f, 0.5f);
      noActivitiesLabel.Layout(0.5f, 0, 0.5f, 0);
      trainingDiaryButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 10);
    }

    /// <summary>
    /// The list and the panel are mutually exclusive: exactly one of them is active.
    /// </summary>
    protected virtual void ShowNoActivitiesView(bool show) {
      activitiesListView.Active = !show;
      noActivitiesView.Active = show;
    }

    protected virtual void OnActivitiesUpdated(IList<ActivityData> activities) {
      // A null list and an empty list both show the panel. For example, zero activities makes the
      // list inactive and the panel active.
      var hide = activities == null || activities.Count == 0;
      ShowNoActivitiesView(hide);
    }

    /// <summary>
    /// Empty hook. The desktop screen overrides it to rebuild navigation when a single row changes.
    /// </summary>
    protected virtual void OnActivityUpdated(ActivityData activity) { }
  }

}
