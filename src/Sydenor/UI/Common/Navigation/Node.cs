/*
 * Node wraps one UI Selectable registered in a UINavigation and stores its four directional
 * neighbours as other Node references. The fluent Left/Right/Up/Down setters return the node
 * itself so calls can be chained. Index is the node's position in the owning navigation's
 * insertion-ordered Map. Connections converts the neighbour references into those indices, which
 * the navigation hands to the screen when it rebuilds explicit navigation. Enable switches the
 * Selectable's built-in navigation mode on or off.
 */
#define NLOG_ALL

using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;
using AiUnity.NLog.Core;

namespace Sydenor.UI.Common.Navigation
{
    public class Node
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        private static bool Debug => log.IsDebugEnabled;
        
        private Node left;
        private Node right;
        private Node up;
        private Node down;
        public UnityEngine.UI.Selectable Selectable { get; private set; }

        private UINavigation navigation;
        /// <summary>
        /// Linear search that compares the value stored at each position with the value stored
        /// under this node's Rect. It returns the first matching position, so Index changes
        /// whenever Map entries are removed or reordered.
        /// </summary>
        public int Index
        {
            get
            {
                for (var i = 0; i < navigation.Map.Count; i++)
                {
                    if (navigation.Map[i] == navigation.Map[Rect])
                        return i;
                }

                if (Debug) log.Debug($"Node not found in map");

                return -1;
            }
        }
        
        /// <summary>
        /// Neighbour indices are passed in the order right, left, down, up, and an unset neighbour
        /// becomes -1. Indices are computed on each access, so they reflect the Map at that moment.
        /// </summary>
        public NavigationConnection Connections => new NavigationConnection(right?.Index ?? -1, left?.Index ?? -1, down?.Index ?? -1, up?.Index ?? -1);

        public bool TabNavigation { get; private set; }
        
        public Color BaseColor { get; private set; }
        
        public string Type { get; private set; }
        
        public UIRect Rect { get; private set; }
        
        public bool Enable
        {
            // Any mode other than None counts as enabled.
            get => Selectable.navigation.mode != UnityEngine.UI.Navigation.Mode.None;
            set
            {
                // Navigation is a struct, so it is copied, edited and assigned back; changing
                // Selectable.navigation.mode directly would not compile.
                var selectableNavigation = Selectable.navigation;
                selectableNavigation.mode = value ? UnityEngine.UI.Navigation.Mode.Explicit : UnityEngine.UI.Navigation.Mode.None;
                Selectable.navigation = selectableNavigation;
            }
        }

        public Node(UINavigation navigation, UnityEngine.UI.Selectable selectable, string type = null, bool tabNavigation = true, Color? baseColor = null)
        {
            Setup(navigation, selectable, type, tabNavigation, baseColor);
        }

        private void Setup(UINavigation navigation, UnityEngine.UI.Selectable selectable, string type = null, bool tabNavigation = true, Color? baseColor = null)
        {
            this.navigation = navigation;
            Selectable = selectable;
            Type = type;
            TabNavigation = tabNavigation;
            BaseColor = baseColor ?? UINavigation.DefaultBaseColor;
            // Rect is null when the selectable is missing or destroyed, because Unity objects
            // convert to false in that case.
            Rect = Selectable ? Selectable.GetComponent<UIRect>() : null;
        }
        
        public Node Left(Node node)
        {
            left = node;
            return this;
        }
        
        public Node Right(Node node)
        {
            right = node;
            return this;
        }
        
        public Node Up(Node node)
        {
            up = node;
            return this;
        }
        
        public Node Down(Node node)
        {
            down = node;
            return this;
        }

        public bool IsDestroyed()
        {
            // Unity's overloaded == reports a destroyed object as null while the C# reference is
            // still set, so this is true only for a Rect that existed and has been destroyed.
            return Rect == null && (object)Rect != null;
        }
        
        public static implicit operator bool(Node c)
        {
            // Reference check only, so `if (node)` is false just for a null Node, not for a node
            // whose UI objects were destroyed.
            return c != null;
        }

        public void PushToEnd()
        {
            // Removing and re-adding the key moves this node to the last Map position. Its Index
            // and tab order change at the next UpdateTopology.
            navigation.Map.Remove(Rect);
            navigation.Map.Add(Rect, this);
        }
    }
}
