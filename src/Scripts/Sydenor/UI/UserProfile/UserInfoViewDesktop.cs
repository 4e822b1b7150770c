/*
 * Desktop variant of the info view: after the base layout it moves username and email 10 units
 * left and gives them and the avatar fixed tops. It then lays out the input rows from
 * InputFieldsTop (188) and recomputes the height.
 */
namespace Sydenor.UI.UserProfile
{
	public class UserInfoViewDesktop : UserInfoViewBase
	{
		protected override float InputFieldsTop { get { return 188; } }

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

            UsernameLabel.Left -= 10;
            UsernameLabel.Top = -10;

			EmailLabel.Left -= 10;
			EmailLabel.Top = 27;

            // Moving the avatar after the base layout changes its top, so UpdateHeight must run
            // again at the end.
            Avatar.Top = -10;

            //used for weight, height, and ftp vertical location data
            WeightInput.Layout(1f, 0, 1f, 0, 0, InputFieldsTop, 0, 0);
            WeightLabel.Layout(0f, 0, 0f, 0, 0, WeightInput.Top + InputFieldsVerticalSpace, 0, 0);

            HeightInput.Layout(1f, 0, 1f, 0, 0, WeightInput.Top + 64, 0, 0);
            HeightLabel.Layout(0f, 0, 0f, 0, 0, HeightInput.Top + InputFieldsVerticalSpace, 0, 0);

            FtpInput.Layout(1f, 0, 1f, 0, 0, HeightInput.Top + 64, 0, 0);
            FtpLabel.Layout(0f, 0, 0f, 0, 0, FtpInput.Top + InputFieldsVerticalSpace, 0, 0);

            UpdateHeight();
        }
	}
}
