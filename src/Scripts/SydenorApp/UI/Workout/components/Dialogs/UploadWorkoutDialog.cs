/*
 * Builds a fixed 429 by 624 dialog for uploading a workout, with editable title and description
 * fields and a small profile plot, each under its own label. Initialize creates every child, Set
 * fills the fields from a WorkoutData, and LayoutChildren places the children at fixed offsets.
 * Set dereferences the inputs and the plot, so it needs Initialize to have run first. WorkoutTitle
 * and WorkoutDescription read the current input text back and give null before the inputs exist.
 * The layout indexes the first two entries of the base class's buttons, so the dialog needs at
 * least two buttons.
 */
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Chart;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Dialogs
{
  public class UploadWorkoutDialog : BaseDialog
  {
    private const int DialogWidth = 429;
    private const int DialogHeight = 624;

    private UILabel workoutTitleLabel;
    private UILabel workoutDescriptionLabel;
    private UILabel workoutProfileLabel;
    private UIInputField workoutTitleInput;
    private UIInputField workoutDescriptionInput;
    private UIView workoutProfileView;
    private WorkoutPlotSmall workoutProfile;
    
    public string WorkoutTitle => workoutTitleInput == null ? null : workoutTitleInput.Text;
    public string WorkoutDescription => workoutDescriptionInput == null ? null : workoutDescriptionInput.Text;

    protected override void Initialize()
    {
      base.Initialize();

      CreateTitleLabel();
      titleLabel.Text = I18n.Workout.Get("uploadWorkout").ToUpper();
      titleLabel.TrimSize(MaxWidth - (Insets.leftRight));
      
      workoutTitleLabel = LabelFactory.Create(transform, 16, Fonts.Workouts.Roboto400);
      workoutTitleLabel.name = nameof(workoutTitleLabel);
      workoutTitleLabel.Color = Colors.Workouts.Light;
      workoutTitleLabel.Alignment = TextAnchor.MiddleLeft;
      workoutTitleLabel.Text = I18n.Workout.Get("workoutTitle");
      workoutTitleLabel.TrimSize(MaxWidth - (Insets.leftRight));
      
      workoutTitleInput = InputFieldFactory.Workouts.Create(transform);
      workoutTitleInput.name = nameof(workoutTitleInput);
      // The inputs span the dialog width minus the horizontal insets; the title input is a single
      // 56-unit line.
      workoutTitleInput.Size = new Vector2(DialogWidth - (Insets.leftRight), 56);
      
      workoutDescriptionLabel = LabelFactory.Create(transform, 16, Fonts.Workouts.Roboto400);
      workoutDescriptionLabel.name = nameof(workoutDescriptionLabel);
      workoutDescriptionLabel.Color = Colors.Workouts.Light;
      workoutDescriptionLabel.Alignment = TextAnchor.MiddleLeft;
      workoutDescriptionLabel.Text = I18n.Workout.Get("workoutDescription");
      workoutDescriptionLabel.TrimSize(MaxWidth - (Insets.leftRight));
      
      workoutDescriptionInput = InputFieldFactory.Workouts.Create(transform);
      workoutDescriptionInput.name = nameof(workoutDescriptionInput);
      // The description field is multi-line: aligned top-left, wrapped horizontally, truncated
      // vertically, and Enter inserts a newline, in a 160-unit box.
      workoutDescriptionInput.Label.Alignment = TextAnchor.UpperLeft;
      workoutDescriptionInput.Placeholder.Alignment = TextAnchor.UpperLeft;
      workoutDescriptionInput.Label.VerticalOverflow = VerticalWrapMode.Truncate;
      workoutDescriptionInput.Label.HorizontalOverflow = HorizontalWrapMode.Wrap;
      workoutDescriptionInput.InputFieldComponent.lineType = UnityEngine.UI.InputField.LineType.MultiLineNewline;
      workoutDescriptionInput.Size = new Vector2(DialogWidth - Insets.leftRight, 160);
      
      workoutProfileLabel = LabelFactory.Create(transform, 16, Fonts.Workouts.Roboto400);
      workoutProfileLabel.name = nameof(workoutProfileLabel);
      workoutProfileLabel.Color = Colors.Workouts.Light;
      workoutProfileLabel.Alignment = TextAnchor.MiddleLeft;
      workoutProfileLabel.Text = I18n.Workout.Get("workoutProfile");
      workoutProfileLabel.TrimSize(MaxWidth - (Insets.leftRight));
      
      workoutProfileView = UIRect.Create<UIView>(transform);
      workoutProfileView.name = nameof(workoutProfileView);
      workoutProfileView.SetCornerRadius(8f);
      workoutProfileView.BackgroundColor = Colors.Workouts.Surface;
      workoutProfileView.BorderColor = Colors.Workouts.White8;
      workoutProfileView.BorderWidth = 1;
      workoutProfileView.Size = new Vector2(DialogWidth - Insets.leftRight, 88);

      // The 317 by 40 plot sits inside the 88-unit framed view and is centred there by
      // LayoutChildren.
      workoutProfile = UIRect.Create<WorkoutPlotSmall>(workoutProfileView.transform, nameof(workoutProfile));
      workoutProfile.Size = new Vector2(317, 40);
    }

    public void Set(Backend.Workout.WorkoutData workout)
    { 
      workoutTitleInput.Text = workout.Name;
      workoutDescriptionInput.Text = workout.Description;
      // The plot is generated at its own current size cast to int, 317 by 40 unless it was
      // resized.
      workoutProfile.Generate(workout, (int)workoutProfile.Width, (int)workoutProfile.Height);
    }

    public override void SetPreferredSize()
    {
      Size = new Vector2(DialogWidth, DialogHeight);
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      // Each label sits 24 units after the end of the field before it: the title input spans 128
      // to 184, the description label is at 208, the description input spans 232 to 392, the
      // profile label is at 416, and the frame spans 440 to 528 of the 624 height.
      workoutTitleLabel.Position = new Vector2(Insets.left, 104);
      workoutTitleInput.Position = new Vector2(Insets.left, 128);
      workoutDescriptionLabel.Position = new Vector2(Insets.left, 208);
      workoutDescriptionInput.Position = new Vector2(Insets.left, 232);
      
      workoutProfileLabel.Position = new Vector2(Insets.left, 416);
      workoutProfileView.Position = new Vector2(Insets.left, 440);
      // Equal 0.5 anchors centre the plot within its frame.
      workoutProfile.Layout(0.5f, 0.5f, 0.5f, 0.5f);
      
      // The first button is offset by the left and bottom insets, and the second by the right and
      // bottom insets.
      buttons[0].Layout(0, 1, 0, 1, Insets.left, 0, 0, Insets.bottom);
      buttons[1].Layout(1, 1, 1, 1, 0, 0, Insets.right, Insets.bottom);
    }
  }
}
