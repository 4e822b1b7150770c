/*
 * Mobile user list that builds the same pages as the base class. It also opens the page of the
 * user whose Id equals the controller's LastLoggedUserId, if any matches.
 */
using System.Collections.Generic;

using PeldaRia.UI.PageView;

using Sydenor.Backend.User;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using Sydenor.Utils;

namespace Sydenor.UI.Login.User
{
    public class UserListViewMobile : UserListViewBase
    {
        public override void SetUsers(IReadOnlyList<UserData> users)
        {
            RemoveAllPages();

            int lastIndex = -1;

            foreach (UserData user in users)
            {
                UserListViewItem item = CreateUserView(user);

                if (controller.LastLoggedUserId == user.Id)
                {
                    // PageCount is read before AddPage, so it is the index the new page gets. For
                    // users A, B, C with B matching, lastIndex is 1. If several users match, the
                    // last one wins.
                    lastIndex = PageCount;
                }

                AddPage(item);
            }

            // With no match lastIndex stays -1 and no page is explicitly shown.
            if (lastIndex >= 0)
            {
                ShowPage(lastIndex);
            }
        }
    }
}
