/*
 * List row that hosts one CategoryView tile, keeps it as tall as the row and centred across its
 * width, and exposes the tile's button as the row's selectable.
 */
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine.UI;

namespace Sydenor.UI.ChangeRoute.Categories
{
    public class CategoryListViewItem : UIListViewItem
    {
        public CategoryView CategoryView { get; private set; }
        
        public override Selectable SelectableComponent
        {
            get
            {
                return CategoryView.ButtonComponent;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            CategoryView = UIRect.Create<CategoryView>(transform);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            CategoryView.Height = Height;
            CategoryView.CenterX = Width * 0.5f;
        }
    }
}
