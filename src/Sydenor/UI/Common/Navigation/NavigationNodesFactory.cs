/*
 * Builds the directional links between navigation nodes for common layouts: vertical and
 * horizontal lists, stacked dialogs and a rating row. Each builder first registers selectables
 * with a UINavigation through Add, which returns the existing node when a UIRect is already in its
 * map. The builders then set each node's Left, Right, Up and Down neighbours in place. Nodes at
 * the ends of a sequence fall back to caller-supplied outer nodes. The builders only record links;
 * they take effect once the navigation rebuilds its topology.
 */
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Extensions;
using PeldaRia.UI.ListView;
using Sydenor.UI.Common.Rating;
using Sydenor.UI.Dialog;
using Sydenor.UI.Training.Dialog.Results;

namespace Sydenor.UI.Common.Navigation
{
    public static class NavigationNodesFactory
    {
        /// <summary>
        /// Registers the selectable of every visible list item, in visible order. First and last
        /// come back null for an empty list, so callers can still pass them as outer neighbours.
        /// </summary>
        public static (List<Node>, Node, Node) GetListNodes(this UINavigation navigation, IListView list)
        {
            var nodes = list.VisibleItems.Select(item => navigation.Add(item.SelectableComponent)).ToList();
    
            Node first = nodes.Count > 0 ? nodes[0] : null;
            Node last = nodes.Count > 0 ? nodes[nodes.Count - 1] : null;
    
            return (nodes, first, last);
        }
        
        public static void CreateListNavigation(List<Node> nodes, Node left = null, Node right = null, Node down = null, Node up = null)
        {
            // A null or empty list leaves every node untouched.
            if (nodes.IsNullOrEmpty())
                return;
            
            // Builds a vertical chain where every node shares the same left and right targets.
            // With three nodes, node 0 gets up = the outer up node and down = node 1, node 1 sits
            // between 0 and 2, and node 2 gets down = the outer down node.
            for (var i = 0; i < nodes.Count; i++)
                nodes[i].Left(left)
                        .Right(right)
                        .Down(i < nodes.Count - 1 ? nodes[i + 1] : down)
                        .Up(i > 0 ? nodes[i - 1] : up);
        }
        
        public static void CreateHorizontalListNavigation(List<Node> nodes, Node down = null, Node up = null, Node left = null, Node right = null)
        {
            // As with the vertical list, null or empty input does nothing.
            if (nodes.IsNullOrEmpty())
                return;
            
            // Mirror of the vertical chain: neighbours run left to right, only the ends use the
            // outer left and right nodes, and all nodes share up and down.
            for (var i = 0; i < nodes.Count; i++)
                nodes[i].Left(i > 0 ? nodes[i - 1] : left)
                        .Right(i < nodes.Count - 1 ? nodes[i + 1] : right)
                        .Down(down)
                        .Up(up);
        }

        public static void CreateDialogsNavigation(this UINavigation navigation, DialogsView view, Node firstDialogMainButton, Node lastDialogMainButton, Node down = null, Node up = null)
        {
            // Each dialog gets its own main and right buttons linked sideways to each other.
            // Vertical links go to the nearest non-null, non-ResultsDialog dialog above and below.
            for (var i = 0; i < view.GetDialogsCount(); i++)
            {
                var dialog = view.GetDialog(i);
                // Resolving the button nodes calls Add, so this also registers the dialog's
                // buttons before the skip checks below.
                var (mainDialogNode, rightDialogNode) = GetDialogButtonNodes(navigation, dialog);
                
                // ResultsDialog entries get no links and are also passed over when searching for
                // neighbours.
                if (dialog is ResultsDialog)
                    continue;
                
                if (mainDialogNode == null && rightDialogNode == null)
                    continue;
                
                BaseDialog nextDialog = null;
                // Scans forward for the next usable dialog; if none is found, nextDialog holds the
                // last checked value, which yields null nodes.
                for (var j = i + 1; j < view.GetDialogsCount(); j++)
                {
                    nextDialog = view.GetDialog(j);
                    if (nextDialog == null || nextDialog is ResultsDialog)
                        continue;
                    
                    break;
                }

                var (nextDialogMainNode, nextDialogRightNode) = GetDialogButtonNodes(navigation, nextDialog);

                BaseDialog prevDialog = null;
                // Same scan backwards for the previous usable dialog.
                for (var j = i - 1; j >= 0; j--)
                {
                    prevDialog = view.GetDialog(j);
                    if (prevDialog == null || prevDialog is ResultsDialog)
                        continue;
                    
                    break;
                }
                
                var (prevDialogMainNode, prevDialogRightNode) = GetDialogButtonNodes(navigation, prevDialog);

                // With only one button the main node links sideways to null. Vertically, the
                // same-side button of the neighbour is preferred and the other button is the
                // fallback. The outer down or up node is used only when this main button is the
                // given last or first one.
                if (mainDialogNode != null)
                    mainDialogNode
                        .Left(rightDialogNode)
                        .Right(rightDialogNode)
                        .Down(lastDialogMainButton != mainDialogNode ? nextDialogMainNode ?? nextDialogRightNode : down)
                        .Up(firstDialogMainButton != mainDialogNode ? prevDialogMainNode ?? prevDialogRightNode : up);

                // The right button is checked against mainDialogNode too, so both buttons of the
                // first or last dialog leave through the same outer up or down node.
                if (rightDialogNode != null)
                    rightDialogNode
                        .Left(mainDialogNode)
                        .Right(mainDialogNode)
                        .Down(lastDialogMainButton != mainDialogNode ? nextDialogRightNode ?? nextDialogMainNode : down)
                        .Up(firstDialogMainButton != mainDialogNode ? prevDialogRightNode ?? prevDialogMainNode : up);
            }
            
            (Node mainButtonNode, Node rightButtonNode) GetDialogButtonNodes(UINavigation uiNavigation, BaseDialog dialog)
            {
                // A null dialog, a ResultsDialog or a missing button yields null for that slot. A
                // right button exists only on a TwoButtonDialog.
                if (dialog == null || dialog is ResultsDialog)
                    return (null, null);

                var mainButton = dialog.MainButton != null ? uiNavigation.Add(dialog.MainButton.ButtonComponent) : null;
                var rightButton = dialog is TwoButtonDialog twoButtonDialog && twoButtonDialog.RightButton != null ? uiNavigation.Add(twoButtonDialog.RightButton.ButtonComponent) : null;

                return (mainButton, rightButton);
            }
        }
        
        /// <summary>
        /// The last button becomes the submit node and the first five buttons become the rating
        /// nodes. Buttons must therefore hold at least five entries.
        /// </summary>
        public static (List<Node> nodes, Node submitButtonNode) GetRatingViewNodes(UINavigation navigation, InteractiveRatingView interactiveRatingView)
        {
            // The submit button is added before the rating buttons, so it comes earlier in the
            // map's insertion order than they do.
            var submitButtonNode = navigation.Add(interactiveRatingView.Buttons.Last());
            var nodes = new List<Node>();
            
            for (var i = 0; i < 5; ++i)
                nodes.Add(navigation.Add(interactiveRatingView.Buttons[i]));
            
            return (nodes, submitButtonNode);
        }

        public static void CreateRatingViewNavigation(List<Node> nodes, Node left, Node right, Node down, Node up)
        {
            // Null or empty input leaves the nodes unlinked.
            if (nodes.IsNullOrEmpty())
                return;

            // A horizontal row that wraps when no outer node is given. With five nodes and left
            // null, node 0's left is node 4. With right null, node 4's right is node 0.
            for (var i = 0; i < nodes.Count; i++)
                nodes[i]
                    .Left(i > 0 ? nodes[i - 1] : left ?? nodes[nodes.Count - 1])
                    .Right(i < nodes.Count - 1 ? nodes[i + 1] : right ?? nodes[0])
                    .Down(down)
                    .Up(up);
        }
    }
}
