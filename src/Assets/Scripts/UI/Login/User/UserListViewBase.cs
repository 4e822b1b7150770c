/*
 * A page view of remembered users, one UserListViewItem per user. On Initialize it attaches a
 * UserListViewController whose LoadData calls back into SetUsers with the stored users. Removing a
 * user drops the remembered entry and the matching page, then raises LastItemRemoved when no pages
 * remain and UserRemoved afterwards.
 */
using System;
using System.Collections.Generic;

using PeldaRia.UI;
using PeldaRia.UI.PageView;

using Sydenor.Backend.User;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using Sydenor.Utils;

namespace Sydenor.UI.Login.User
{
    public class UserListViewBase : UIPageView
    {
        public Action<int> UserSelected;
        public Action<int> UserRemoved;
        public Action LastItemRemoved;

        protected UserListViewController controller;

        protected override void Initialize()
        {
            base.Initialize();
            // The controller field is set before LoadData, which matters because LoadData calls
            // the virtual SetUsers, and the mobile override reads controller.
            controller = gameObject.AddComponent<UserListViewController>();
            controller.LoadData();
        }

        public virtual void SetUsers(IReadOnlyList<UserData> users)
        {
            RemoveAllPages();

            foreach (UserData user in users)
            {
                AddPage(CreateUserView(user));
            }
        }

        protected UserListViewItem CreateUserView(UserData user)
        {
            UserListViewItem item = UIRect.Create<UserListViewItem>(transform);
            // The user's jersey colour, parsed from hex, becomes the avatar's border and
            // background colour.
            item.Set(user.Id, user.Username, user.AvatarUrl, ColorUtils.FromHex(user.JerseyColor), OnRemoveButtonClicked);
            item.OnClick.AddListener(() => UserSelected?.Invoke(user.Id));
            return item;
        }

        /// <summary>
        /// Removes only the first page whose UserId matches. The cast assumes every page is a
        /// UserListViewItem.
        /// </summary>
        private void OnRemoveButtonClicked(int userId)
        {
            controller.RemoveRememberMe(userId);

            for (int i = 0; i < PageCount; i++)
            {
                if (((UserListViewItem)GetPage(i)).UserId == userId)
                {
                    RemovePage(i);
                    break;
                }
            }

            // When the last page goes, LastItemRemoved fires before UserRemoved.
            if (PageCount == 0)
            {
                LastItemRemoved?.Invoke();
            }

            UserRemoved?.Invoke(userId);
        }
    }
}
