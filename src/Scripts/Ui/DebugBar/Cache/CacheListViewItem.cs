/*
 * List row with a white, left-aligned cache name label and an orange "Clear cache" button. A
 * button click is forwarded through the ClearButtonClicked callback, which the owning list assigns
 * to each row.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.DebugBar.Cache
{
    class CacheListViewItem : UIListViewItem
    {
        public Action ClearButtonClicked { get; set; }

        UILabel nameLabel;
        UIButton clearButton;

        protected override void Initialize()
        {
            base.Initialize();

            nameLabel = LabelFactory.Create(transform);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;
            // Overflow lets long names extend past the label bounds instead of wrapping onto extra
            // lines.
            nameLabel.HorizontalOverflow = UnityEngine.HorizontalWrapMode.Overflow;

            clearButton = ButtonFactory.CreateOrange(transform);
            clearButton.OnClick.AddListener(OnRightButtonClicked);
            clearButton.Text = "Clear cache";
        }

        public void SetName(string name)
        {
            nameLabel.Text = name;
            nameLabel.TrimSize();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            nameLabel.Layout(0f, 0.5f, 0f, 0.5f, 20, 0, 0, 0);
            clearButton.Layout(1f, 0.5f, 1f, 0.5f, 0, 0, 20, 0);
        }

        void OnRightButtonClicked()
        {
            // The null-conditional invoke means a click before any callback is assigned does
            // nothing.
            ClearButtonClicked?.Invoke();
        }
    }
}
