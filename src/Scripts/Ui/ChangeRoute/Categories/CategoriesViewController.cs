/*
 * Controller for the category strip. It gets the route manager from the IoC container, loads the
 * cached categories on Start, and reloads whenever a category refresh message is handled. Each
 * load tries to keep the current selection by category id, and it reports -1 through
 * CategorySelected when that id is gone.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Category;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Messages;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.ChangeRoute.Categories
{
    public class CategoriesViewController : ViewController, IHandle<RouteCategoriesRefreshedMessage>
    {
        private RouteManager routeManager;
        private CategoriesView view;
        /// <summary>
        /// The list the view's indexes refer to; SelectedCategoryId uses it to turn an index into
        /// an id.
        /// </summary>
        private IReadOnlyList<CategoryData> categories;

        protected override void Awake()
        {
            base.Awake();
            routeManager = IoC.Get<RouteManager>();
        }

        protected override void Start()
        {
            base.Start();
            view = GetComponent<CategoriesView>();
            LoadCategories();
        }

        public int SelectedCategoryId
        {
            get
            {
                var index = view.SelectedIndex;
                if (index != -1)
                {
                    return categories[index].Id;
                }

                return -1;
            }
        }

        public void SelectFirstCategory()
        {
            if (categories != null && categories.Count > 0)
            {
                view.SelectedIndex = 0;
            }
        }
        
        private void LoadCategories()
        {
            view.ShowWaitingIndicator(true);
            // When the cache is empty, the waiting indicator stays visible until Handle receives
            // refreshed categories.
            var cachedCategories = routeManager.GetCategories(out var isCacheExpired);
            if (cachedCategories.Count > 0)
            {
                LoadCategories(cachedCategories);
                view.ShowWaitingIndicator(false);
            }
        }

        private void LoadCategories(IReadOnlyList<CategoryData> categories)
        {
            // The old selected id has to be read before the list is replaced, because the view's
            // index still refers to the old list.
            var selectedCategoryId = SelectedCategoryId;
            this.categories = categories;

            var count = categories?.Count ?? 0;
            var selectedCategoryIndex = -1;
            for (int i = 0; i < count; i++)
            {
                if (categories[i].Id == selectedCategoryId)
                {
                    selectedCategoryIndex = i;
                    break;
                }
            }
        
            view.UpdateView(categories);
            view.SelectedIndex = selectedCategoryIndex;
        
            if (selectedCategoryIndex == -1)
            {
                // The previously selected category is missing from the new list, so listeners are
                // told that nothing is selected.
                view.CategorySelected?.Invoke(-1);
            }
        }

        public void Handle(RouteCategoriesRefreshedMessage message)
        {
            LoadCategories(message.Categories);
            view.ShowWaitingIndicator(false);
        }
    }
}
