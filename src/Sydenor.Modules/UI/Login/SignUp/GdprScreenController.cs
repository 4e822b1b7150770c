/*
 * Holds the user data and refresh token handed over through Initialize, sends the GDPR decision,
 * then logs the user in and routes to the next screen. Awake resolves the login manager and user
 * DAO from the IoC container. Initialize must run before ApproveGdpr or
 * LoginAndShowSportProfileSelection, because both read userData. Failed requests are logged as
 * warnings and rethrown, so the screen can report them.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Api;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Login;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Login.SignUp
{
  public class GdprScreenController : BaseScreenController
  {
    private ILoginManager loginManager;
    private UserData userData;
    private UserDao userDao;
    private string refreshToken;

    //-----------------------------------------------------------------------------
    // Lifecycle
    //-----------------------------------------------------------------------------

    protected override void Awake()
    {
      base.Awake();

      loginManager = IoC.Get<ILoginManager>();
      userDao = IoC.Get<UserDao>();
    }

    public void Initialize(UserData userData, string refreshToken)
    {
      this.userData = userData;
      this.refreshToken = refreshToken;
    }

    public async Task ApproveGdpr(bool approval)
    {
      try
      {
        // Only userid and approval are sent here; Ip and UserAgent stay unset.
        await new ApiOperationApproveGdpr(userData.Id, approval).SendAsync();
      }
      catch (Exception ex)
      {
        log.Warn("ApproveGdpr fail: " + ex.Message);
        // A bare throw keeps the original exception and stack, so the screen's ApiErrorException
        // handler still matches.
        throw;
      }
    }

    //-----------------------------------------------------------------------------
    // Public API
    //-----------------------------------------------------------------------------

    public void LoginAndShowSportProfileSelection()
    {
      // Login comes first, so the settings below are loaded for the user id the login manager now
      // reports.
      this.loginManager.LoginUser(userData, refreshToken);
      // A stored Cycling profile leads to sport profile selection; any other profile goes straight
      // to the dashboard.
      if (userDao.LoadSettings(this.loginManager.LoggedUserId).SelectedSportProfile == SportProfile.Cycling)
      {
        var uiController = this.GetComponentInParent<UIController>();
        uiController.ShowSportProfileSelection();
        return;
      }

      var uiController1 = this.GetComponentInParent<UIController>();
      uiController1.ShowDashboard();
    }
  }
}
