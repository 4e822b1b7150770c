/*
 * Runs alongside the last-activities screen. On Awake it tags crash reports with the
 * "last_activities" screen name and resolves the user manager from the IoC container.
 * ShowTrainingDiary opens the current user's diary URL through Application.OpenURL.
 */
using Sydenor.Backend.Api;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Menu.Activity {

  public class LastActivitiesScreenController : BaseScreenController {

    private IUserManager userManager;

    protected override void Awake() {
      base.Awake();
      SetCrashHandlerScreenName("last_activities");
      userManager = Caliburn.Micro.IoC.Get<IUserManager>();
    }

    public void ShowTrainingDiary() {
      UnityEngine.Application.OpenURL(SydenorUris.GetUrlForTrainingDiary(userManager.GetUser().Username));
    }

  }

}
