/*
 * Builds the top bar's breadcrumb trail from the screens currently on the stack. CreateNavigation
 * destroys the previous items and rebuilds them in one of two ways. A topmost-mode screen gets a
 * single highlighted label. Otherwise each screen gets a label, with separators between them, and
 * each inactive screen's label becomes a button that asks the attached controller to pop back to
 * that screen. LayoutChildren sizes the labels to their text and lines all items up horizontally
 * with 24-unit gaps.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class BreadcrumbNavigationView: UIRect
    {
        private const int ItemsSpacing = 24;
        private const string ItemsSeparatorPath = "Images/Workouts/Icons/icon-breadcrumb-separator";
        
        private readonly List<UIRect> navigationItems = new List<UIRect>();
        private BreadcrumbNavigationViewController controller;

        protected override void Awake()
        {
            base.Awake();
            // The controller is added here and performs the first build in its Start.
            controller = this.AddComponent<BreadcrumbNavigationViewController>();
        }

        public void CreateNavigation(IEnumerable<BaseScreen> displayedScreens)
        {
            DestroyNavigationItems();
            // Destroy only removes the game objects, so the list must be cleared as well.
            navigationItems.Clear();

            // The first active screen in the sequence picks the mode. A screen that is not a
            // BaseWorkoutScreen casts to null and falls through to the full trail.
            var topMostActiveScreen = displayedScreens.FirstOrDefault(s => s.Active) as BaseWorkoutScreen;

            if (topMostActiveScreen != null && topMostActiveScreen.BreadCrumbNavigationMode == BreadCrumbNavigationMode.TopMost)
            {
                navigationItems.Add(CreateNavigationLabel(topMostActiveScreen.DisplayName, true));
                return;
            }

            foreach (var screen in displayedScreens)
            {
                // A separator goes before every label except the first.
                if (navigationItems.Count > 0)
                {
                    navigationItems.Add(CreateNavigationSeparator());
                }

                var item = CreateNavigationLabel(screen.DisplayName, screen.Active);

                if (!screen.Active)
                {
                    // Only inactive screens become clickable; the active screen's label is not a
                    // link.
                    var button = item.AddComponent<Button>();
                    button.onClick.AddListener(() => controller.NavigateTo(screen));
                    item.AddComponent<MouseOverPointer>();
                }

                navigationItems.Add(item);
            }
        }

        private void DestroyNavigationItems()
        {
            foreach (var item in navigationItems)
            {
                Destroy(item.gameObject);
            }
        }

        private UILabel CreateNavigationLabel(string screenName, bool active)
        {
            var label = LabelFactory.Create(transform, 40, Fonts.Workouts.BarlowCondensed400);
            label.Text = screenName.ToUpper();
            // Enabling raycasts on the text lets the added Button receive clicks.
            label.TextComponent.raycastTarget = true;
            label.Color = active ? Sydenor.UI.Colors.Workouts.Jonquil : Sydenor.UI.Colors.Workouts.White;
            return label;
        }

        private UIImage CreateNavigationSeparator()
        {
            var separator = Create<UIImage>(transform);
            separator.Sprite = Resources.Load<Sprite>(ItemsSeparatorPath);
            separator.Size = separator.NativeSize / 2;
            return separator;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            foreach (var item in navigationItems)
            {
                var label = item as UILabel;
                if (label != null)
                {
                    label.TrimSize();
                }
            }

            HorizontalLayout.LayoutGroup(navigationItems, new Rect(0, 0, Width, Height), ItemsSpacing);
        }
    }
}
