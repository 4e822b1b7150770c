/*
 * Keyboard, Tab and joystick navigation for a UI screen, with an animated highlight container that
 * follows the selected element. Selectables are registered in the insertion-ordered Map, keyed by
 * UIRect. UpdateTopology converts the nodes' neighbour links into explicit navigation on the
 * parent UIScreen and rebuilds the Tab order, so it must run after nodes are added and linked.
 * Each frame, Update reads the EventSystem selection and switches navigation on or off according
 * to mouse and key input. It then records the selected node in a history list, scrolls lists and
 * scroll views to it, and moves and resizes the node's cached container. Selected is read from
 * that history, falling back to Default when no recorded node is still alive and active.
 */
#define NLOG_ALL

using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using PeldaRia.UI.ListView;
using PeldaRia.UI.Util;
using Sydenor.UI.Sounds;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using AiUnity.NLog.Core;
using AiUnity.Common.Extensions;

namespace Sydenor.UI.Common.Navigation
{
    /// <summary>
    /// UINavigation class.
    /// Containers can be moved and scaled in a animated or static way.
    /// </summary>
    public class UINavigation : UIBehaviour
    {
        private enum NavigationMode
        {
            Always,
            KeysOnly,
            Never,
        }

        public static readonly Color DefaultBaseColor = Colors.Blue;
        private static readonly Vector2 DefaultScrollViewNavigationLeftUpOverScroll = new Vector2(-1f, -1f);
        private static readonly Vector2 DefaultScrollViewNavigationRightDownOverScroll = new Vector2(1f, 1f);
        
        // LOGGER
        private static readonly NLogger log = SydenorLogger.GetLogger();

        // ACTIONS
        public Action FocusChanged;

        /// <summary>
        /// Invoked from FocusChange just before the highlight container is moved, and only when the
        /// container's own BeforeContainerMove check returns true.
        /// </summary>
        public Action BeforeContainerMove;

        // var declaration
        public bool AnimateTransition = true;

        public float AnimationDuration = 0.13f;

        /// <summary>
        /// Moves longer than this distance jump straight to the target instead of animating.
        /// </summary>
        public int MaxAnimatedDistance = 500;

        /// <summary>
        /// Margins added around a selected item in a scroll view so the scroll leaves a small
        /// border.
        /// </summary>
        public Vector2 ListLeftUpOverScroll = DefaultScrollViewNavigationLeftUpOverScroll;

        public Vector2 ListRightDownOverScroll = DefaultScrollViewNavigationRightDownOverScroll;

        private readonly UINavigationContainerCache containerCache = new UINavigationContainerCache();
        
        /// <summary>
        /// Maps each UIRect to its Node. Insertion order defines each node's Index and therefore
        /// the Tab order.
        /// </summary>
        public readonly OrderedDictionary Map = new OrderedDictionary();

        /// <summary>
        /// Tab-enabled nodes sorted by Index; rebuilt only by UpdateTopology.
        /// </summary>
        private List<Node> tabMap = new List<Node>();
        
        private UINavigationContainer currentContainer;

        private GameObject selectedGameObject;

        /// <summary>
        /// Static, so it is shared by all instances; a change of top screen is detected across
        /// navigations.
        /// </summary>
        private static UIScreen currentScreen;

        private bool isNavigationEnabled = true;

        /// <summary>
        /// Selection history holding each node at most once, with the most recent at the end.
        /// </summary>
        private readonly List<Node> history = new List<Node>();

        private Vector2 lastPosition;
        
        public float PositionZ = 0f;

        private SoundsController soundsController;

        public Node Selected
        {
            get => HistoryLast();
            private set => HistoryPush(value);
        }
        
        public Node Default { get; set; }

        public int Count => Map.Count;

        private NavigationMode mode
        {
            get
            {
                // Mobile never uses key navigation, tvOS always does, and desktop or any other
                // platform turns it on only after navigation keys are pressed.
                switch (UIScreenUtil.Platform())
                {
                    case PlatformType.Mobile:
                        return NavigationMode.Never;
                    case PlatformType.TvOS:
                        return NavigationMode.Always;
                    case PlatformType.Desktop:
                    default:
                        return NavigationMode.KeysOnly;
                }
            }
        }
        
        // Keyboard/joystick input
        private bool NavigationEnabled
        {
            // Setting the same value skips touching the nodes, but the current container is still
            // shown or hidden to match.
            get => isNavigationEnabled;
            set
            {
                // Enable or disable all nodes internal navigation
                if (isNavigationEnabled != value)
                {
                    isNavigationEnabled = value;
                    
                    foreach (DictionaryEntry entry in Map)
                    {
                        var node = (Node)entry.Value;
                        node.Enable = value;
                    }
                }

                // if navigation enabled we need to toggle the container
                ToggleCurrentContainer(value);
            }
        }

        public Node Add(UnityEngine.UI.Selectable selectable, string type = null, bool tabNavigation = true, Color? baseColor = null)
        {
            // Nodes are deduplicated by UIRect, so adding the same selectable again returns the
            // existing node and ignores the other arguments.
            var rect = selectable.GetComponent<UIRect>();
            if (Map.Contains(rect))
                return (Node) Map[rect];
            
            var node = new Node(this, selectable, type, tabNavigation, baseColor);

            Map.Add(rect, node);

            // Each new node gets its container from the cache; the container stays hidden until
            // focus reaches the node.
            var container = GetContainer(node);
            container.Active = false;
            container.InitSubItems(node);

            return node;
        }

        public void Clear()
        {
            // Only Map is emptied; tabMap and history keep their old nodes until the next
            // UpdateTopology or selection.
            Map.Clear();
        }

        protected override void Awake()
        {
            base.Awake();
            
            soundsController = FindObjectOfType<SoundsController>();
        }

        protected override void Start()
        {
            base.Start();

            // In Always mode nothing changes here, so navigation starts enabled.
            switch (mode)
            {
                case NavigationMode.KeysOnly:
                    // Initial state should be disabled, until we use mouse/keyboard keys
                    NavigationEnabled = false;
                    break;
                
                case NavigationMode.Never:
                    // Disabling the component stops Update, so on mobile navigation never turns
                    // back on by itself.
                    enabled = false;
                    NavigationEnabled = false;
                    break;
            }
        }

        public void UpdateTopology()
        {
            var nodes = new List<Node>();
            foreach (DictionaryEntry entry in Map)
            {
                var node = (Node) entry.Value;
                nodes.Add(node);
            }

            var selectables = nodes.Select(o => o.Selectable).ToList();
            // Keys are node indices and values their neighbour indices, so two entries with the
            // same Index would make ToDictionary throw.
            var nodesMapping = nodes.ToDictionary(node => node.Index, node => node.Connections);
            
            tabMap = nodes.Where(node => node.TabNavigation).ToList();
            // Sorted by Map position so that Tab steps through nodes in registration order.
            tabMap.Sort((a, b) => a.Index.CompareTo(b.Index));
            
            GetComponentInParent<UIScreen>().SetExplicitNavigation(selectables, nodesMapping);

            // Without a selected or default node there is nothing to focus, so navigation is
            // switched off.
            if (Selected)
            {
                var container = GetContainer(Selected);
                container.UpdateCornerRadius(Selected.Rect as UIView);
            }
            else
            {
                log.Warn("Navigation: no default node set");
                NavigationEnabled = false;
            }
        }

        private Node GetNextTabItem()
        {
            // Without Tab nodes, Tab does nothing.
            if (tabMap.Count == 0)
                return null;

            // if we are a dropdown menu, we are still active, so it is ok to prevent loop
            if (Selected.Rect is UIDropdownItem item && item.ActiveInHierarchy)
                return Selected;
            
            // Wraps at the end: with three Tab nodes and the selection at position 2, (2 + 1) % 3
            // = 0 picks the first. A selection outside tabMap gives IndexOf -1 and therefore
            // position 0.
            var index = (tabMap.IndexOf(Selected) + 1) % tabMap.Count;
            return tabMap[index];
        }
        
        private UINavigationContainer GetContainer(Node node)
        {
            // Destroyed nodes get no container; callers test the result before using it.
            if (node.IsDestroyed())
                return null;

            return containerCache.GetContainer(node, transform);
        }

        private void ToggleCurrentContainer(bool active)
        {
            var container = Selected ? GetContainer(Selected) : null;

            if (container)
                container.Active = active;
        }

        public Node GetNode(UIRect rect)
        {
            // Unknown rects are registered on demand, so a selection the EventSystem made outside
            // registered nodes still gets a node.
            if (!Map.Contains(rect))
                Add(rect.GetComponent<UnityEngine.UI.Selectable>());
            
            return (Node) Map[rect];
        }
        
        public void Deselect()
        {
            // Emptying the history makes Selected fall back to Default.
            history.Clear();
            NavigationEnabled = false;
            EventSystem.current.SetSelectedGameObject(null);
        }

        protected void Update()
        {
            // Nothing happens until some node, or Default, is available.
            if (!Selected)
                return;

            var eventSystem = EventSystem.current;
            if (eventSystem == null)
                return;

            var screen = GetComponentInParent<UIScreen>();

            // If not the top screen in stack do nothing
            if (!screen.IsOnTop)
            {
                // Hides the highlight while another screen covers this one.
                ToggleCurrentContainer(false);
                return;
            }

            // Order matters: screen changes restore the selection first, Tab and mouse or key
            // input then decide whether navigation is enabled, and only then is the current
            // selection read.
            HandleScreenChanged(screen);
            HandleTabInput(eventSystem);
            HandleNavigationActivation(eventSystem);

            var currentSelectedGameObject = GetSelectedFromEventSystem(eventSystem);

            // true → mouse is enabled
            // false/disabled → we are in keys mode
            // if keys mode and no object selected → most likely mouse is enabled
            if (HandleDeselect(eventSystem, ref currentSelectedGameObject) || currentSelectedGameObject == null)
                return;

            // Elements without a position inside the screen are not tracked.
            if (!TryGetSelectedPosition(currentSelectedGameObject, screen, out var position))
                return;

            HandleSelectedChanged(currentSelectedGameObject, position);
        }
        
        private void HandleScreenChanged(UIScreen screen)
        {
            if (screen != currentScreen)
            {
                // Only reacts when the top screen differs from the one seen last frame.
                currentScreen = screen;
                ScreenChanged();
            }
        }
        
        private void ScreenChanged()
        {
            if (Selected != null && !Selected.IsDestroyed())
            {
               // Restores this screen's last selection in the EventSystem when the screen becomes
               // current.
               EventSystem.current.SetSelectedGameObject(Selected.Selectable.gameObject);
            
                if (mode == NavigationMode.Always)
                    GetContainer(Selected).Active = true;
            }
        }
        
        private void HandleTabInput(EventSystem eventSystem)
        {
            if (!Input.GetKeyDown(KeyCode.Tab))
                return;

            var nextNode = GetNextTabItem();

            if (nextNode == null)
                return;

            // Tab switches navigation on before moving the selection, so the container shows
            // immediately.
            NavigationEnabled = true;

            eventSystem.SetSelectedGameObject(nextNode.Rect.gameObject);
        }

        private void HandleNavigationActivation(EventSystem eventSystem)
        {
            if (mode != NavigationMode.KeysOnly)
                return;

            // Mouse clicks or scrolling switch to mouse mode and adopt whatever the mouse selected
            // as the new Selected. A navigation key switches back to key mode.
            if (Input.GetMouseButton(0) || Input.mouseScrollDelta.x != 0 || Input.mouseScrollDelta.y != 0)
            {
                NavigationEnabled = false;

                if (eventSystem.currentSelectedGameObject != null)
                    Selected = GetNode(eventSystem.currentSelectedGameObject.GetComponent<UIRect>());
            }
            else if (IsNavigationKeyPressed())
            {
                NavigationEnabled = true;
            }
        }
        
        private GameObject GetSelectedFromEventSystem(EventSystem eventSystem)
        {
            var current = eventSystem.currentSelectedGameObject;

            // A missing or inactive selection is replaced by Selected, so the EventSystem focus is
            // not lost when a selected element is hidden.
            if (current == null || !current.activeInHierarchy)
            {
                if (Selected != null)
                {
                    eventSystem.SetSelectedGameObject(Selected.Selectable.gameObject);
                    current = eventSystem.currentSelectedGameObject;
                }
            }

            return current;
        }
        
        // Handle enable/disable key handling
        private bool HandleDeselect(EventSystem eventSystem, ref GameObject currentSelectedGameObject)
        {
            // Returns false to continue processing and true to stop for this frame. Processing
            // continues only when navigation is already on with a selection, or when it is
            // re-enabled here.
            if (NavigationEnabled && (currentSelectedGameObject != null || currentSelectedGameObject is { }))
                return false;
         
            // Always mode, or a navigation key press, restores the selection via ReEnable; the
            // selection is then read again because ReEnable changed it.
            if (mode == NavigationMode.Always || IsNavigationKeyPressed())
            {
                ReEnable();
                currentSelectedGameObject = eventSystem.currentSelectedGameObject;
                return false;
            }

            return true;
        }
        
        private bool TryGetSelectedPosition(GameObject selected, UIScreen screen, out Vector2 position)
        {
            // Only animate visible items
            if (selected.GetComponent<UIRect>() is { } rect && rect.TryGetPositionInParent(screen, out position))
            {
                // A selection with a valid position turns navigation on.
                NavigationEnabled = true;
                return true;
            }

            position = UIRect.InactivePosition;
            return false;
        }
        
        private void HandleSelectedChanged(GameObject selected, Vector2 position)
        {
            // The click sound plays only when switching from one tracked object to another, not
            // for the first selection.
            if (selectedGameObject != null && selected != selectedGameObject)
                soundsController.PlayClick();
            
            // A moved position also triggers a refresh, for example when the selected element has
            // been scrolled, so the container follows it.
            if (selected != selectedGameObject || position != lastPosition)
            {
                lastPosition = position;
                selectedGameObject = selected;
                Selected = GetNode(selected.GetComponent<UIRect>());
                HackScrollView();
                FocusChanged?.Invoke();
                FocusChange();
            }
        }
        
        private void HackScrollView()
        {
            // The scroll target is widened by the overscroll margins. With the defaults, an item
            // at (100, 200) of size (50, 20) becomes a rect at (99, 199) of size (52, 22).
            var rect = Selected.Rect;
            if (rect == null)
                return;
            
            // if selected button inside scroll view
            if (rect.GetComponentInParent<UIScrollView>() is { } scrollView)
            {
                // Fixes ListView navigation, since the items are disabled to safe performance
                UIListViewItem listViewItem = rect.GetComponentInParent<UIListViewItem>();
                // Inside a list view, the whole list item is scrolled to rather than the inner
                // button.
                if (null != listViewItem)
                    rect = listViewItem;

                if (rect.TryGetPositionInParent(scrollView.Content, out Vector2 pos))
                {
                    Vector2 size = rect.Size;
                    Rect itemRect = new Rect(pos + ListLeftUpOverScroll, size - ListLeftUpOverScroll + ListRightDownOverScroll);
                    scrollView.ScrollTo(itemRect, false);
                }
            }
        }

        private void ReEnable()
        {
            // Default must be set here because its Rect is read before Selected is checked.
            var current = Default.Rect.gameObject;
            
            if (Selected != null && Selected.Rect.gameObject != null)
                current = Selected.Rect.gameObject;

            EventSystem.current?.SetSelectedGameObject(current);

            NavigationEnabled = true;

            // Negative infinity never equals a real position, so the next HandleSelectedChanged
            // always refreshes the container.
            lastPosition = Vector2.negativeInfinity;
        }
        
        // Checks if any navigation keys are pressed
        private bool IsNavigationKeyPressed()
        {
            // Space and joystick button 14 count as navigation keys alongside Tab and the arrows.
            return Input.GetKeyDown(KeyCode.Tab) ||
                   Input.GetKeyDown(KeyCode.Space) ||
                   Input.GetKeyDown(KeyCode.RightArrow) ||
                   Input.GetKeyDown(KeyCode.UpArrow) ||
                   Input.GetKeyDown(KeyCode.LeftArrow) ||
                   Input.GetKeyDown(KeyCode.DownArrow) ||
                   Input.GetKeyDown(KeyCode.JoystickButton14);
        }

        // FocusChange function where all magic happens
        protected virtual void FocusChange()
        {
            // Every cached container is hidden first so that only the one for the new selection is
            // shown.
            containerCache.HideCachedContainers();
            
            if (selectedGameObject)
            {
                var container = GetContainer(Selected);

                if (!container)
                    return;
                
                // The container is visible only while key navigation is enabled, but it is still
                // positioned while hidden.
                container.Active = NavigationEnabled;
                container.NeedsLayoutChildren = true;
                
                // move container to the same place as selected node
                var itemRoot = GetItemRoot(Selected.Rect.transform);
                if (itemRoot)
                {
                    // Higher sibling indices draw later in Unity UI. If the item's root comes
                    // after the container, the container is moved behind it in sibling order so it
                    // draws over the item. For example, item 4 and container 2 leads to
                    // SetSiblingIndex(5).
                    var itemIndex = itemRoot.GetSiblingIndex();
                    var containerIndex = container.transform.GetSiblingIndex();
                    if (itemIndex > containerIndex)
                    {
                        // put container in front of sibling
                        container.transform.SetSiblingIndex(itemIndex + 1);
                    }
                }
                
                if (container.BeforeContainerMove(Selected))
                {
                    // Scrolling runs before the move so the container is placed at the item's
                    // scrolled-to position.
                    ScrollInScrollableView();
                    BeforeContainerMove?.Invoke();
                    UpdatePositionAndSize(container);
                }
                
                // Remembered so the next focus change can start its animation from this container.
                currentContainer = container;
                return;
            }

            // Without a selected object the last container is hidden.
            if (currentContainer)
                currentContainer.Active = false;
        }

        private void ScrollInScrollableView()
        {
            if (Selected.Rect == null)
                return;

            // List items are handled by the list view; only non-list elements fall through to a
            // plain scroll view.
            if (TryUpdateListView())
                return;

            TryUpdateScrollView();
        }
        
        /// <summary>
        /// Scrolls a list item into view if its new (the given) selected one.
        /// </summary>
        /// <returns>
        /// TRUE if list was updated, even if update failed, otherwise FALSE
        /// </returns>
        private bool TryUpdateListView() {
            // The selection must be a list item inside a UIListView; otherwise the plain scroll
            // view path is used.
            var item = Selected.Rect as UIListViewItem;
            if (null == item)
                return false;
            
            var list = Selected.Rect.GetComponentInParent<UIListView>();
            if (null == list)
                return false;
            
            if (list.VisibleItems.Contains(item)) {
                return true;
            }

            var targetPath = list.GetPath(item);
            // An item without a valid path is not scrolled, but true is still returned so the
            // scroll view path is skipped.
            if (targetPath != ListViewPath.MinValue) {
                list.ScrollToPath(targetPath, 0.5f, false);
            }

            return true;
        }

        private void TryUpdateScrollView()
        {
            var scrollView = Selected.Rect.GetComponentInParent<UIScrollView>();

            if (scrollView != null)
            {
                // Only inactive elements are scrolled to here; active ones keep the current
                // scroll.
                if (Selected.Rect.ActiveInHierarchy)
                    return;

                if (Selected.Rect.TryGetPositionInParent(scrollView.Content, out Vector2 pos))
                    scrollView.ScrollTo(new Rect(pos, Selected.Rect.Size), false);
            }
        }
        
        private void UpdatePositionAndSize(UINavigationContainer container)
        {
            var target = container.TargetUIItem();
            var scale = target.Scale;
            // The container covers the scaled size, for example size (100, 40) at scale (1.5, 1)
            // gives (150, 40).
            var size = new Vector2(target.Size.x * scale.x, target.Size.y * scale.y);
            
            // Position relative to all other containers
            target.TryGetPositionInParent(GetComponentInParent<UIScreen>(), out var position);
            // Relative position to previous container
            if (currentContainer && currentContainer != container)
            {
                // Switching containers starts the new one at the old one's position and size, so
                // the animation slides from the previous highlight.
                container.Position = currentContainer.Position;
                container.Size = currentContainer.Size;
            }

            // Animation runs only when it is enabled globally and for this container, a previous
            // container exists, the jump is shorter than MaxAnimatedDistance and no animation is
            // running; otherwise the container snaps into place.
            if (AnimateTransition 
                && container.Animate 
                && currentContainer 
                && Vector2.Distance(position, container.Position) < MaxAnimatedDistance
                && !container.IsAnimating
            )
            {
                container.SetPositionAnimated(position, AnimationDuration);
                container.SetSizeAnimated(size, AnimationDuration);
            }
            else
            {
                container.StopAllAnimations();
                container.Position = position;
                container.Size = size;
            }

            container.NeedsLayoutChildren = true;
            container.LayoutChildrenIfNeeded();

            // Zero leaves the container's depth unchanged; any other value overrides its local z.
            if (PositionZ != 0f)
            {
                var localPosition = container.transform.localPosition;
                localPosition.z = PositionZ;
                container.transform.localPosition = localPosition;
            }
        }
        
        private static Transform GetItemRoot(Transform item)
        {
            var root = item;
            // Climbs to the ancestor that is a direct child of the UIScreen, giving up after ten
            // steps up or when the chain ends.
            for (var maxLookups = 10; root?.parent?.GetComponent<UIScreen>() == null; root = root.parent)
            {
                if (maxLookups-- <= 0 || root == null)
                {
                    log.Warn("navigation: no root item found");
                    return null;
                }
            }

            return root;
        }
        
        protected override void OnEnable()
        {
            base.OnEnable();
            
            // Re-enables the container of the current selection when the navigation component
            // comes back.
            if (Selected)
            {
                var container = GetContainer(Selected);
                if (container)
                    container.enabled = true;
            }
        }
        
        // Deactivate all containers on disable event
        protected override void OnDisable()
        {
            base.OnDisable();

            if (Selected)
            {
                var container = GetContainer(Selected);
                if (container)
                    container.enabled = false;
            }
        }

        private void HistoryPush(Node node)
        {
            // Removing first keeps each node in the history only once, at the newest position.
            history.Remove(node);
            history.Add(node);
        }
        
        private Node HistoryLast()
        {
            // Destroyed, null or inactive entries are removed for good. Selected therefore returns
            // the newest usable node, or Default once none is left.
            while (history.Any())
            {
                var selected = history.Last();
                if (selected != null && !selected.IsDestroyed() && selected.Rect.gameObject.activeInHierarchy)
                    return selected;
                
                history.RemoveAt(history.Count - 1);
            }

            return Default;
        }

        /// <summary>
        /// Returns the history item before the last one, 0 will return the current selected item, 1 will return before that.
        /// If there is no valid recent history, the default is returned.
        /// </summary>
        /// <param name="nthLast">Must be greater than or equal to zero (0)</param>
        /// <param name="activeOnly">Will skip selected items until an active item is returned</param>
        /// <returns>Item or Default</returns>
        public Node GetNthLastHistoryNode(int nthLast = 0, bool activeOnly = true)
        {
            // Unlike HistoryLast, this scan removes nothing. For history [A, B, C] and nthLast 1
            // it starts at B. If B is destroyed or inactive and activeOnly is true, A is returned.
            if (nthLast < 0 || nthLast >= history.Count)
                return Default;

            for (var i = history.Count - 1 - nthLast; i >= 0; i--)
            {
                if (activeOnly && (history[i].IsDestroyed() || !history[i].Rect.IsActive()))
                    continue;

                return history[i];
            }

            return Default;
        }
    }
}
