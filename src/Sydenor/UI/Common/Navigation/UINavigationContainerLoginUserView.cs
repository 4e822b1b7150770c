/*
 * Remembers, per page view, which user tile was last focused, so keyboard navigation that enters
 * the tile row from elsewhere lands on that tile again instead of on the default target. The page
 * view is found from the current selection and cached. BeforeContainerMove either redirects
 * selection to the remembered tile or records the tile being moved to. Tiles are identified by
 * their sibling index under a shared parent, and remove buttons are reached by child names.
 */
using System.Collections.Generic;
using Sydenor.UI.Login.User;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerLoginUserView : UINavigationContainerDefault
    {
        /// <summary>
        /// Static, so the remembered index outlives any one container instance; the key is the page
        /// view and the value is the UserView's sibling index.
        /// </summary>
        static Dictionary<UIPageView, int> pageViews = new Dictionary<UIPageView, int>();

        UIPageView pageView;

        public override bool Animate
        {
            get { return false; }
        }

        UIPageView GetPageView()
        {
            // Unity's object truthiness makes this true for both null and destroyed page views, so
            // a destroyed cache is looked up again.
            if (!pageView)
            {
                pageView = GetNavigation().Selected.Rect.GetComponentInParent<UIPageView>();
            }
            return pageView;
        }

        public override UIRect TargetUIItem()
        {
            // Focusing a user tile targets its avatar rather than the whole tile.
            if (GetNavigation().Selected?.Rect is UserView userView)
            {
                return userView.Avatar;
            }
            return base.TargetUIItem();
        }

        private void SetLast(Node node)
        {
            UIPageView pageView = GetPageView();

            if (pageView)
            {
                // Removing before adding overwrites any earlier entry, since Add alone throws on
                // an existing key.
                pageViews.Remove(pageView);
                pageViews.Add(pageView, GetIndex(node));
            }
        }

        private Node GetLast(Node currentNode)
        {
            UIPageView pageView = GetPageView();
            if (pageView && pageViews.ContainsKey(pageView))
            {
                return GetNode(currentNode, pageViews[pageView]);
            }
            return null;
        }

        public override bool BeforeContainerMove(Node node)
        {
            base.BeforeContainerMove(node);

            UIRect lastRect = GetNavigation().GetNthLastHistoryNode(1, true).Rect;
            // Only moves that come from outside the tiles and remove buttons are redirected; moves
            // between tiles just update the remembered index.
            if (!(lastRect is UserView) && lastRect.name != "AvatarRemoveButton")
            {
                Node lastNode = GetLast(node);
                if (lastNode && !lastNode.IsDestroyed())
                {
                    lastNode.Selectable.Select();
                    // Returns false after sending selection to the remembered node instead of
                    // node.
                    return false;
                }
            }

            SetLast(node);

            return true;
        }

        private int GetIndex(Node node)
        {
            // Index is the enclosing UserView's position among its siblings, so the third tile
            // gives 2.
            return node.Rect.GetComponentInParent<UserView>().transform.GetSiblingIndex();
        }

        private Node GetNode(Node currentNode, int index)
        {
            if (currentNode.Rect is UserView)
            {
                return GetNavigation().GetNode(currentNode.Rect.GetComponentInParent<UserView>().transform.parent.GetChild(index).GetComponent<UIRect>());
            }
            else if (currentNode.Rect.name == "AvatarRemoveButton")
            {
                // Keeps the same kind of control when restoring: a remove button maps to the
                // remove button in the tile at the remembered index.
                return GetNavigation().GetNode(currentNode.Rect.GetComponentInParent<UserView>().transform.parent.GetChild(index).Find("Avatar").Find("AvatarRemoveButton").GetComponent<UIRect>());
            }
            // Any other kind of node gets no remembered target, so no redirect happens.
            return null;
        }
    }
}
