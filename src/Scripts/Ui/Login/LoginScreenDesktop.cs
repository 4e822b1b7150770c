/*
 * Adds keyboard and controller focus navigation on top of the plain desktop login layout.
 * UpdateNavigation rebuilds the whole graph. GetNavigationNodes registers every focusable control,
 * and the remembered users form a row of remove buttons above a row of user buttons. The login box
 * is chained from top to bottom, with optional forgotten-password, Apple and Facebook nodes. The
 * rebuild runs at Start and after each user removal.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Login.User;
using PeldaRia.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Sydenor.UI.Login {

    public class LoginScreenDesktop : LoginScreenDesktopNoNavigation {

        private UINavigation navigation;

        protected override void Initialize() {
            base.Initialize();

            // The navigation component must exist before Start calls UpdateNavigation.
            navigation = AddComponent<UINavigation>();
        }

        protected override void Start() {
            base.Start();

            UpdateNavigation();
        }
        
        protected override void LayoutChildren() {
            base.LayoutChildren();
            // Runs after the base layout, so the user list top of 160 replaces the base value of
            // 192.
            sydenorLogo.Top = 80;
            userList.Top = 160;
        }

        protected override void OnUserRemoved(int userId) {
            base.OnUserRemoved(userId);

            // The user list changed, so the graph is rebuilt without the removed user's nodes.
            UpdateNavigation();
        }

        protected override UserListViewBase CreateUserList() {
            return UIRect.Create<UserListViewDesktop>(transform, nameof(userList));
        }

        protected override LoginBoxViewBase CreateLoginBox() {
            return UIRect.Create<LoginBoxViewDesktop>(transform, nameof(loginBox));
        }

        // Navigation

        private void UpdateNavigation() {
            // Clearing first keeps nodes from an earlier build from lingering in the graph.
            navigation.Clear();
            var viewDesktop = loginBox as LoginBoxViewDesktop;
            GetNavigationNodes(viewDesktop, out var language, out var name, out var pwd, out var remember, out var login, out var signup, out var forget, out var userListNodes, out var removeNodes, out var firstUserNode, out var apple, out var fb);
            CreateNavigationConnectionUserList(removeNodes, language, userListNodes, name);
            // With no remembered users, firstUserNode is null and focus moves from the language
            // dropdown straight to the name field.
            language.Down(firstUserNode ?? name).Right(firstUserNode ?? name);
            name.Down(pwd).Up(firstUserNode ?? language);
            pwd.Down(remember).Up(name);
            remember.Down(login).Up(pwd).Right(forget);
            forget?.Down(login).Up(pwd).Left(remember);
            login.Down(signup).Up(remember);
            // Apple is preferred below signup; Facebook is reached directly only when the Apple
            // button is absent.
            signup.Up(login).Down(apple ?? fb).Right(apple ?? fb);
            apple?.Up(signup).Left(signup).Right(fb);
            fb?.Up(signup).Left(apple ?? signup);
            // On iOS focus starts on the language dropdown; on other platforms it starts on the
            // name field.
            navigation.Default = PeldaRia.BuildConfig.IsIOs ? language : name;
            navigation.UpdateTopology();
        }

        private void GetNavigationNodes(LoginBoxViewDesktop viewDesktop, out Node language, out Node name, out Node pwd, out Node remember, out Node login, out Node signup, out Node forget, out List<Node> userListNodes, out List<Node> removeNodes, out Node firstUserNode, out Node apple, out Node fb) {
            language = navigation.Add(languageDropdown.ButtonComponent);
            (name, pwd, remember, login, signup)
                = GetBaseLoginNodes();
            // Only LoginBoxViewDesktop has a forgotten-password link, so any other login box
            // yields a null node.
            forget = viewDesktop != null ? navigation.Add(viewDesktop.forgottenPassword.ButtonComponent) : null;
            (userListNodes, removeNodes) = GetUserListNavigationNodes();
            firstUserNode = userListNodes.FirstOrDefault();
            apple = appleButton != null ? navigation.Add(appleButton.ButtonComponent) : null;
            fb = facebookButton != null ? navigation.Add(facebookButton.ButtonComponent) : null;
        }

        private (Node, Node, Node, Node, Node) GetBaseLoginNodes() {
            var name = navigation.Add(loginBox.NameInput.InputFieldComponent);
            var pwd = navigation.Add(loginBox.PasswordInput.InputFieldComponent);
            var remember = navigation.Add(loginBox.RememberCheckbox.ToggleComponent);
            var login = navigation.Add(loginBox.LoginButton.ButtonComponent);
            var signup = navigation.Add(loginBox.SignUpButton.ButtonComponent);
            return (name, pwd, remember, login, signup);
        }

        private (List<Node>, List<Node>) GetUserListNavigationNodes() {
            var userListNodes = new List<Node>();
            var removeNodes = new List<Node>();
            for (var i = 0; i < userList.PageCount; i++) {
                // Non-item pages are skipped for both lists, so the two lists stay the same length
                // and aligned by index.
                if (userList.GetPage(i) is not UserListViewItem item) continue;
                userListNodes.Add(navigation.Add(item.ButtonComponent));
                removeNodes.Add(navigation.Add(item.RemoveButton.ButtonComponent));
            }
            return (userListNodes, removeNodes);
        }

        private static void CreateNavigationConnectionUserList(
            List<Node> removeNodes, Node language, List<Node> userListNodes, Node name
        ) {
            // For example, with two users, remove[0] has language to its left and remove[1] to its
            // right, and remove[1] has nothing to its right. Each remove button leads down to its
            // user button, which leads down to the name field.
            for (var i = 0; i < removeNodes.Count; i++) {
                removeNodes[i]
                    .Left(i > 0 ? removeNodes[i-1] : language)
                    .Right(i < removeNodes.Count-1 ? removeNodes[i+1] : null)
                    .Down(userListNodes[i])
                    .Up(language);
                userListNodes[i]
                    .Left(i > 0 ? userListNodes[i-1] : language)
                    .Right(i < userListNodes.Count-1 ? userListNodes[i+1] : null)
                    .Down(name)
                    .Up(removeNodes[i]);
            }
        }
    }

}
