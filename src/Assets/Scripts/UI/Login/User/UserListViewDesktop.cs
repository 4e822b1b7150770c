/*
 * Desktop user list with exactly the behaviour of UserListViewBase.
 */
using PeldaRia.UI.PageView;

using Sydenor.Backend.User;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using Sydenor.Utils;

namespace Sydenor.UI.Login.User
{
    public class UserListViewDesktop : UserListViewBase
    {
    }
}
