using PeldaRia.UI.Animations;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Events;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// Represents UI rectangle object.
    /// </summary>
    public class UIRect : UIBehaviourWithLog
    {
        #region Fields
        /// <summary>
        /// This value marks a view that has not been placed. Both position helpers below treat a
        /// view or ancestor at this value as unresolvable.
        /// </summary>
        public static readonly Vector2 InactivePosition = new Vector2(int.MaxValue, int.MaxValue);
        /// <summary>
        /// Equal to InactivePosition, so a freshly created view counts as inactive for
        /// TryGetPositionInParent and TryGetPositionOnScreen until it is positioned.
        /// </summary>
        public static readonly Vector2 DefaultPosition = new Vector2(int.MaxValue, int.MaxValue);

        /// <summary>
        /// Keyed by the reflected property each animation drives, so there is at most one animation
        /// per property. It stays null whenever no animation is running, which is what IsAnimating
        /// tests.
        /// </summary>
        protected Dictionary<PropertyInfo, BaseAnimation> animations;

        /// <summary>
        /// Mirrors gameObject.activeSelf. It is captured in Initialize and updated only through the
        /// Active setter.
        /// </summary>
        private bool isActive;
        #endregion

        #region Properties
        public RectTransform RectTransform { get; private set; }

        public CanvasGroup CanvasGroupComponent { get; private set; }

        public float Width
        {
            get { return RectTransform.sizeDelta.x; }

            set
            {
                RectTransform.sizeDelta = new Vector2(value, Height);
            }
        }

        public float Height
        {
            get { return RectTransform.sizeDelta.y; }

            set
            {
                RectTransform.sizeDelta = new Vector2(Width, value);
            }
        }

        public Vector2 Size
        {
            get
            {
                return RectTransform.sizeDelta;
            }

            set
            {
                RectTransform.sizeDelta = value;
            }
        }

        public Vector2 Position
        {
            // Flips y so that positive values move down from the parent's top edge. For example,
            // anchoredPosition (10, -20) reads as Position (10, 20).
            get
            {
                return RectTransform.anchoredPosition * new Vector2(1, -1);
            }

            set
            {
                // Vector2 * Vector2 multiplies per component, so the flip is its own inverse.
                RectTransform.anchoredPosition = value * new Vector2(1, -1);
            }
        }

        public Vector3 Scale
        {
            get
            {
                return RectTransform.localScale;
            }

            set
            {
                RectTransform.localScale = value;
            }
        }

        public float Alpha
        {
            get
            {
                // Reading alpha never adds a CanvasGroup. A view without one reports full opacity.
                if (CanvasGroupComponent == null)
                {
                    return 1;
                }

                return CanvasGroupComponent.alpha;
            }

            set
            {
                // The first write adds the CanvasGroup, so setting alpha has a side effect on the
                // GameObject.
                if (CanvasGroupComponent == null)
                {
                    CanvasGroupComponent = AddComponent<CanvasGroup>();
                }

                CanvasGroupComponent.alpha = value;
            }
        }

        public float Top
        {
            get
            {
                return Position.y;
            }

            set
            {
                // Position returns a copy, so the edited struct must be assigned back for the
                // change to take effect.
                var temp = Position;
                temp.y = value;
                Position = temp;
            }
        }

        public float Left
        {
            get
            {
                return Position.x;
            }

            set
            {
                var temp = Position;
                temp.x = value;
                Position = temp;
            }
        }

        public float Bottom
        {
            get
            {
                return Top + Height;
            }
            set
            {
                // Keeps Height and moves the view. For example, setting Bottom 50 with Height 30
                // gives Top 20.
                Top = value - Height;
            }
        }

        public float Right
        {
            get
            {
                return Left + Width;
            }
            set
            {
                // Keeps Width and moves the view rather than resizing it.
                Left = value - Width;
            }
        }

        public Vector2 Center
        {
            get
            {
                // Uses the unscaled size. For example, Position (10, 20) with Size (100, 40) gives
                // Center (60, 40).
                return Position + 0.5f * Size;
            }
            set
            {
                Position = value - 0.5f * Size;
            }
        }

        public float CenterX
        {
            get
            {
                return Center.x;
            }
            set
            {
                Vector2 c = Center;
                c.x = value;
                Center = c;
            }
        }

        public float CenterY
        {
            get
            {
                return Center.y;
            }
            set
            {
                Vector2 c = Center;
                c.y = value;
                Center = c;
            }
        }

        public float Z
        {
            get
            {
                return RectTransform.localPosition.z;
            }
            set
            {
                // localPosition is a struct copy, so it is edited and reassigned to change only
                // the depth.
                var temp = RectTransform.localPosition;
                temp.z = value;
                RectTransform.localPosition = temp;
            }
        }

        public Vector2 ParentSize
        {
            get
            {
                UIRect parentRect = ParentRect;
                if (parentRect == null)
                {
                    return Vector2.zero;
                }

                return parentRect.Size;
            }
        }

        public UIRect ParentRect
        {
            get
            {
                if (Parent != null)
                {
                    // Null when the parent GameObject carries no UIRect. In that case ParentSize
                    // falls back to zero.
                    return Parent.GetComponent<UIRect>();
                }

                return null;
            }
        }

        public Transform Parent
        {
            get
            {
                return transform.parent;
            }

            set
            {
                // SetParent keeps the world transform, so local scale and depth can change. Both
                // are reset afterwards, while the anchored position is left as it was.
                transform.SetParent(value);
                transform.localScale = Vector3.one;
                Z = 0;
            }
        }
        #endregion

        #region Position methods
        /// <summary>
        /// Sets the target position for the view with default duration.
        /// </summary>
        /// <param name="position">Target position.</param>
        /// <param name="completed">Completion block.</param>
        /// <param name="duration">Duration.</param>
        public void SetPositionAnimated(Vector2 position, float duration = 0.3f, Action completed = null)
        {
            SetPositionAnimated(position, duration, null, completed);
        }

        /// <summary>
        /// Sets the target position for the view with custom duration and intepolation function.
        /// </summary>
        /// <param name="position">Target position.</param>
        /// <param name="completed">Completion block.</param>
        /// <param name="duration">Duration.</param>
        /// <param name="curve">Interpolation function.</param>
        public void SetPositionAnimated(Vector2 position, float duration, BaseAnimation.Interpolate curve, Action completed = null)
        {
            // The animation starts from the current value. Adding it replaces any running Position
            // animation, and the replaced animation's completion block is never called.
            var animation = new Vector2Animation(Position, position, duration, completed, curve);
            AddAnimation("Position", animation);
        }

        /// <summary>
        /// Stops position animation.
        /// </summary>
        /// <returns>True if stopped.</returns>
        public bool StopPositionAnimation()
        {
            return StopAnimation("Position");
        }
        #endregion

        #region Size methods
        /// <summary>
        /// Sets the target size for the view with default duration.
        /// </summary>
        /// <param name="size">Target size.</param>
        /// <param name="completed">Completion block.</param>
        /// <param name="duration">Duration.</param>
        public void SetSizeAnimated(Vector2 size, float duration = 0.3f, Action completed = null)
        {
            var animation = new Vector2Animation(Size, size, duration, completed);
            AddAnimation("Size", animation);
        }

        /// <summary>
        /// Stops size animation.
        /// </summary>
        /// <returns>True if stopped.</returns>
        public bool StopSizeAnimation()
        {
            return StopAnimation("Size");
        }
        #endregion

        #region Alpha methods
        /// <summary>
        /// Sets the target alpha for the view with default duration.
        /// </summary>
        /// <param name="alpha">Target alpha.</param>
        /// <param name="completed">Completion block.</param>
        /// <param name="duration">Duration.</param>
        public void SetAlphaAnimated(float alpha, float duration = 0.3f, Action completed = null)
        {
            var animation = new FloatAnimation(Alpha, alpha, duration, completed);
            AddAnimation("Alpha", animation);
        }

        /// <summary>
        /// Stops alpha animation.
        /// </summary>
        /// <returns>True if stopped.</returns>
        public bool StopAlphaAnimation()
        {
            return StopAnimation("Alpha");
        }
        #endregion

        #region Scale methods
        /// <summary>
        /// Sets the target scale for the view with default duration.
        /// </summary>
        /// <param name="scale">Target scale.</param>
        /// <param name="completed">Completion block.</param>
        /// <param name="duration">Duration.</param>
        public void SetScaleAnimated(Vector3 scale, float duration = 0.3f, Action completed = null)
        {
            var animation = new Vector3Animation(Scale, scale, duration, completed);
            AddAnimation("Scale", animation);
        }

        /// <summary>
        /// Stops scale animation.
        /// </summary>
        /// <returns>True if stopped.</returns>
        public bool StopScaleAnimation()
        {
            return StopAnimation("Scale");
        }
        #endregion

        #region Attributes
        /// <summary>
        /// Converts current position to parent-releative position.
        /// </summary>
        /// <param name="parent">Target parent.</param>
        /// <param name="position">Parent-relative position.</param>
        /// <returns>True, if success.</returns>
        public bool TryGetPositionInParent(UIRect parent, out Vector2 position)
        {
            if (parent == null || Position == InactivePosition)
            {
                position = InactivePosition;
                return false;
            }

            // Sums each ancestor's Position up to, but not including, the target. For example,
            // self (5, 5) under A (10, 0) under the target gives (15, 5).
            if (ParentRect != null)
            {
                position = Position;
                UIRect current = ParentRect;
                while (current != null)
                {
                    if (current == parent)
                    {
                        return true;
                    }

                    // An unplaced ancestor makes the sum meaningless, so the search stops and
                    // reports failure.
                    if (current.Position == InactivePosition)
                    {
                        break;
                    }

                    position += current.Position;
                    current = current.ParentRect;
                }
            }

            // Also reached when the target is not an ancestor at all.
            position = InactivePosition;
            return false;
        }

        /// <summary>
        /// Converts current position to parent-releative position on the root wrapper.
        /// </summary>
        /// <param name="position">Parent-relative position.</param>
        /// <param name="screen">Screen on the parent-relative position.</param>
        /// <returns>True, if success.</returns>
        public bool TryGetPositionOnScreen(out Vector2 position, out UIScreen screen)
        {
            // Walks up to the nearest UIScreen ancestor. The screen's own position is not added,
            // so the result is relative to that screen.
            if (Position == InactivePosition)
            {
                position = InactivePosition;
                screen = null;
                return false;
            }

            position = Position;
            var parent = ParentRect;
            while (parent != null)
            {
                if (parent is UIScreen parentScreen)
                {
                    screen = parentScreen;
                    return true;
                }

                if (parent.Position == InactivePosition)
                {
                    break;
                }

                position += parent.Position;
                parent = parent.ParentRect;
            }

            position = InactivePosition;
            screen = null;
            return false;
        }

        /// <summary>
        /// Sets the scale with X, Y and Z axes.
        /// </summary>
        /// <param name="scale">Target scale.</param>
        public void SetScale(float scale)
        {
            Scale = scale * Vector3.one;
        }

        /// <summary>
        /// Sets the scale with X and Y axes.
        /// </summary>
        /// <param name="scale">Target scale.</param>
        public void SetScaleXY(float scale)
        {
            // Keeps depth scale untouched, unlike SetScale.
            var z = Scale.z;
            Scale = new Vector3(scale, scale, z);
        }

        /// <summary>
        /// Sets the one of the first siblings.
        /// </summary>
        public void SetAsFirstSibling()
        {
            transform.SetAsFirstSibling();
        }

        /// <summary>
        /// Sets the last one of the siblings.
        /// </summary>
        public void SetAsLastSibling()
        {
            transform.SetAsLastSibling();
        }

        /// <summary>
        /// Gets or setst if hidden.
        /// </summary>
        public bool Hidden
        {
            get
            {
                return !Active;
            }

            set
            {
                Active = !value;
            }
        }

        /// <summary>
        /// Gets or sets if active.
        /// </summary>
        public bool Active
        {
            get
            {
                return isActive;
            }

            set
            {
                // SetActive is called only when the cached flag differs. Activation changes made
                // directly on the GameObject are not seen by this property.
                if (value != isActive)
                {
                    gameObject.SetActive(value);
                    isActive = value;
                }
            }
        }

        /// <summary>
        /// Gets if active in hierarchy.
        /// </summary>
        public bool ActiveInHierarchy
        {
            get
            {
                return gameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// Gets if hidden in hierarchy.
        /// </summary>
        public bool HiddenInHierarchy
        {
            get
            {
                return !gameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// Adds the component.
        /// </summary>
        /// <typeparam name="T">Component type.</typeparam>
        /// <returns>The component.</returns>
        public T AddComponent<T>() where T : Component
        {
            return gameObject.AddComponent<T>();
        }

        /// <summary>
        /// Needs to update layout on the next frame.
        /// </summary>
        public bool NeedsLayoutChildren
        {
            get;
            set;
        }

        /// <summary>
        /// Creates the view.
        /// </summary>
        /// <typeparam name="T">View type.</typeparam>
        /// <param name="name">View name.</param>
        public static T Create<T>(string name = null) where T : UIRect
        {
            if (string.IsNullOrEmpty(name))
            {
                // A null or empty name becomes the type name.
                name = typeof(T).Name;
            }

            var result = new GameObject(name).AddComponent<T>();
            // Runs after AddComponent returns, so Awake and OnEnable have already run before
            // RectTransform and the other Initialize state exist.
            result.Initialize();
            return result;
        }

        public static T Create<T,U>(string name = null) where T : UIRect where U : ViewController
        {
            if (string.IsNullOrEmpty(name))
            {
                name = typeof(T).Name;
            }

            var go1 = new GameObject(name);
            var result = go1.AddComponent<T>();
            // The controller is added before Initialize, so Initialize and its overrides can
            // already find it.
            go1.AddComponent<U>();
            result.Initialize();
            return result;
        }

        public static T Create<T>(Transform parent, string name = null) where T : UIRect
        {
            var view = Create<T>(name);
            // Goes through the Parent setter, which also resets scale to one and Z to zero.
            view.Parent = parent;
            return view;
        }

        public static T Create<T, U>(Transform parent, string name = null) where T : UIRect where U : ViewController
        {
            var view = Create<T, U>(name);
            view.Parent = parent;
            return view;
        }

        /// <summary>
        /// Override to provide custom initialization of the screen.
        /// </summary>
        protected virtual void Initialize()
        {
            // Adding a RectTransform replaces the GameObject's plain Transform.
            RectTransform = AddComponent<RectTransform>();
            RectTransform.anchoredPosition = new Vector2(0, 0);
            // Anchors and pivot at the top-left corner make anchoredPosition the offset of this
            // view's top-left from the parent's top-left. Position, Layout and the ancestor sums
            // all rely on this.
            RectTransform.anchorMin = new Vector2(0, 1);
            RectTransform.anchorMax = new Vector2(0, 1);
            RectTransform.pivot = new Vector2(0, 1);
            RectTransform.sizeDelta = new Vector2(0, 0);

            // Parks the view at the unplaced marker until a caller or Layout positions it.
            Position = DefaultPosition;
            gameObject.layer = LayerMask.NameToLayer("UI");
            isActive = gameObject.activeSelf;

            // Any subclass implementing IEscapeHandler gets escape input wired automatically.
            if (this is IEscapeHandler)
            {
                AddComponent<EscapeInput>();
            }
        }

        /// <summary>
        /// Override to provide custom layout to children.
        /// </summary>
        protected virtual void LayoutChildren()
        {
            // Overrides must call the base method. Otherwise the flag stays set and layout repeats
            // every frame.
            NeedsLayoutChildren = false;
        }

        /// <summary>
        /// If layout is needed, updates the layout of children.
        /// </summary>
        public virtual void LayoutChildrenIfNeeded()
        {
            if (NeedsLayoutChildren)
            {
                LayoutChildren();
            }
        }

        /// <summary>
        /// Lays out the view with insets.
        /// </summary>
        /// <param name="layoutParams">Layout params.</param>
        public void Layout(LayoutParams layoutParams)
        {
            if (layoutParams == null)
            {
                // A null parameter set leaves the position unchanged.
                return;
            }

            Layout(
                layoutParams.anchorX, 
                layoutParams.anchorY, 
                layoutParams.pivotX, 
                layoutParams.pivotY, 
                layoutParams.leftInset, 
                layoutParams.topInset, 
                layoutParams.rightInset, 
                layoutParams.bottomInset);
        }

        /// <summary>
        /// Lays out the view with insets.
        /// </summary>
        /// <param name="left">Anchor X, inset inclusive.</param>
        /// <param name="top">Anchor Y, inset inclusive.</param>
        /// <param name="right">Pivot X, relative to the Size and Scale.</param>
        /// <param name="bottom">Pivot Y, relative to the Size and Scale.</param>
        /// <param name="leftInset">Left inset.</param>
        /// <param name="topInset">Top inset.</param>
        /// <param name="rightInset">Right inset.</param>
        /// <param name="bottomInset">Bottom inset.</param>
        public void Layout(float left = 0, float top = 0, float right = 0, float bottom = 0, float leftInset = 0, float topInset = 0, float rightInset = 0, float bottomInset = 0)
        {
            // left and top are anchor fractions of the area inside the insets. right and bottom
            // are pivot fractions of the scaled size.
            float width = ParentSize.x - (leftInset + rightInset);
            float height = ParentSize.y - (bottomInset + topInset);

            float x = leftInset + left * width - right * Size.x * Scale.x;
            // Example: parent height 600, no insets, top 1, bottom 1, Height 20, scale 1 gives y =
            // 580, flush with the bottom. With no UIRect parent the area is zero.
            float y = topInset + top * height - bottom * Size.y * Scale.y;

            Position = new Vector2(x, y);
        }

        /// <summary>
        /// Called from MonoBehaviour.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            LayoutChildrenIfNeeded();
        }

        /// <summary>
        /// Called from MonoBehaviour.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            LayoutChildrenIfNeeded();
        }

        /// <summary>
        /// Called from MonoBehaviour.
        /// </summary>
        protected virtual void Update()
        {
            // Layout runs before animations each frame, so animated values are applied on top of
            // the fresh layout.
            LayoutChildrenIfNeeded();
            UpdateAnimations();
        }

        /// <summary>
        /// Adds new animation.
        /// </summary>
        /// <param name="name">Property name.</param>
        /// <param name="animation">Animation.</param>
        protected void AddAnimation(string name, BaseAnimation animation)
        {
            if (animations == null)
            {
                animations = new Dictionary<PropertyInfo, BaseAnimation>();
            }

            // Resolved on the runtime type, so name must be a public property of this instance's
            // type. GetProperty returns null for a mismatch, and a null dictionary key throws.
            var property = GetType().GetProperty(name);
            // Replaces an existing animation of the same property without calling its completion
            // block.
            animations[property] = animation;
        }

        /// <summary>
        /// Stops animation of the provided property.
        /// </summary>
        /// <param name="name">Property name.</param>
        protected bool StopAnimation(string name)
        {
            if (animations == null)
            {
                return false;
            }

            var property = GetType().GetProperty(name);
            return animations.Remove(property);
        }

        /// <summary>
        /// Updates all animations.
        /// </summary>
        protected void UpdateAnimations()
        {
            if (animations == null)
            {
                return;
            }

            // Finished entries are gathered first because the dictionary cannot be modified while
            // it is being enumerated.
            var removed = new List<KeyValuePair<PropertyInfo, BaseAnimation>>();
            foreach (var pair in animations)
            {
                var property = pair.Key;
                var animation = pair.Value;
                // The final interpolated value is written on the frame the animation finishes,
                // before the entry is removed.
                property.SetValue(this, animation.GetValue(), null);

                if (animation.IsFinished)
                {
                    removed.Add(pair);
                }
            }

            foreach (var pair in removed)
            {
                animations.Remove(pair.Key);
            }

            // Cleared before callbacks run, so IsAnimating is already false inside a completion
            // block.
            if (animations.Count == 0)
            {
                animations = null;
            }

            // Callbacks run only after removal. A callback can therefore start a new animation,
            // even of the same property, without it being removed in this pass.
            foreach (var pair in removed)
            {
                var animation = pair.Value;

                if (animation.Completed != null)
                {
                    animation.Completed();
                }
            }
        }

        public void StopAllAnimations()
        {
            if (animations != null)
            {
                // Stops everything without calling any completion block.
                animations.Clear();
                animations = null;
            }
        }

        public bool IsAnimating => animations != null;

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            // Only marks layout as stale. The relayout happens on the next Update, Start or
            // OnEnable.
            NeedsLayoutChildren = true;
        }
        #endregion
    }
}
